/*
 * Drives the MagShift info panel: it shows the device's firmware version beside that of a package
 * the user picks, and overlays the firmware update wizard while the device sits in its bootloader.
 * The constructor subscribes to the controller's version and status streams and to the updater's
 * package-loaded event, and the getters reread the controller or updater on each access.
 * HandleOpenFirmwareDialogWindow asks the device to reboot into its bootloader and turns on update
 * mode; the status handler shows the wizard when BootedToBootloader arrives.
 */
#region

using LibEvremex;
using LibEvremex.Enum;
using LibEvremex.Sim_MagShift_Shared;
using SmartControl.Controller_MagShift_Shared.ViewModels;
using SmartControl.FirmwareUpdate.Model;
using SmartControl.ViewModels;
using SmartControl.ViewModels.Enum;
using SmartControl.ViewModels.Framework;
using System.Linq;
using System.Windows.Input;

#endregion

namespace SmartControl.Controller_MagShift_Shared.ViewModels
{
  public class InfoViewModel : WarningDialogWindowLayerViewModel
  {

    #region Constructors and Destructors

    public InfoViewModel(SimMagShiftControllerBase controller, FirmwareUpdater firmwareUpdater)
    {
      _controller = controller;
      _firmwareUpdater = firmwareUpdater;

      _controller.FirmwareVersionMajorNumberChanged.Subscribe(
                                  i => RaisePropertyChangedEvent("CurrentFirmwareVersion"));
      _controller.FirmwareVersionMinorNumberChanged.Subscribe(
                                  i => RaisePropertyChangedEvent("CurrentFirmwareVersion"));
      _controller.FirmwareVersionRevisionNumberChanged.Subscribe(
                                  i => RaisePropertyChangedEvent("CurrentFirmwareVersion"));
      _firmwareUpdater.FirmwarePackageLoaded += OnChangeInSelectedFirmwarePackage;
      // The pushed status is ignored; the handler reads DeviceStatus from the controller.
      _controller.DeviceStatusChanged.Subscribe(value => HandleDeviceStatusChanged());
    }

    #endregion

    #region Public

    /// <summary>
    /// Example: major 1, minor 3, revision 0 gives "1.3.0"; any of the three version-number changes
    /// raises this property.
    /// </summary>
    public string CurrentFirmwareVersion => $"{_controller.FirmwareVersionMajorNumber}.{_controller.FirmwareVersionMinorNumber}.{_controller.FirmwareVersionRevisionNumber}";

    /// <summary>
    /// A new wizard on every read, so each bootloader status gets a freshly constructed one.
    /// </summary>
    public FirmwareUpdateWizardViewModel ViewModelFirmwareUpdateWizard => new FirmwareUpdateWizardViewModel(_firmwareUpdater, _controller);

    private void OnChangeInSelectedFirmwarePackage()
    {
      RaisePropertyChangedEvent(nameof(SelectedFirmwareVersion));
      RaisePropertyChangedEvent(nameof(SelectedFirmwareReleaseDate));
      RaisePropertyChangedEvent(nameof(SelectedFirmwareReleaseNotes));
    }

    public bool IsFirmwarePackageSelected
    {
      get { return _isFirmwarePackageSelected; }
      private set
      {
        if (_isFirmwarePackageSelected == value)
          return;
        _isFirmwarePackageSelected = value;
        // An empty name, which WPF bindings read as all properties changed; the equality check
        // avoids repeating that on unchanged sets.
        RaisePropertyChangedEvent("");
      }
    }

    /// <summary>
    /// Not cached: each getter below rereads LatestFirmware, showing "-" or an empty string while
    /// it is null.
    /// </summary>
    private FirmwareVersion SelectedFirmware => _firmwareUpdater.LatestFirmware;

    public string SelectedFirmwareVersion => SelectedFirmware != null
                                                 ? $"{SelectedFirmware.MajorVersionNumber}.{SelectedFirmware.MinorVersionNumber}.{SelectedFirmware.RevisionVersionNumber}"
                                                 : "-";

    public string SelectedFirmwareReleaseDate => SelectedFirmware != null
                                                     ? $"{SelectedFirmware.ReleaseDateYear}/{SelectedFirmware.ReleaseDateMonth}/{SelectedFirmware.ReleaseDateDay}"
                                                     : "-";

    /// <summary>
    /// Notes joined with \r\n between them; an empty ReleaseNote makes the seedless Aggregate throw
    /// InvalidOperationException.
    /// </summary>
    public string SelectedFirmwareReleaseNotes => SelectedFirmware != null ? SelectedFirmware.ReleaseNote.Aggregate((releaseNotes, note) => releaseNotes + "\r\n" + note) : string.Empty;

    public ICommand OpenFirmwareFilePicker => new DelegateCommand(LoadFirmwareWindow);

    public ICommand OpenFirmwareDialogWindow => new DelegateCommand(HandleOpenFirmwareDialogWindow);

    #endregion

    #region Methods

    private void LoadFirmwareWindow()
    {
      // Reset firmware package if already opened
      _firmwareUpdater.CloseFirmwarePackage();
      IsFirmwarePackageSelected = false;

      // Read user inputted firmware package
      var firmwarePackageFilepath = FirmwarePackageUtil.AskUserForFirmwarePackageFilepath();
      // A null or empty path means the dialog was cancelled; the package stays closed and the flag
      // false.
      if (string.IsNullOrEmpty(firmwarePackageFilepath))
        return;

      // Check if firmware package is for this type of controller
      try
      {
        _firmwareUpdater.OpenFirmwarePackageFile(firmwarePackageFilepath);
        // Reached only if the open call returns; exceptions other than the one caught below
        // propagate out of the command.
        IsFirmwarePackageSelected = true;
      }
      catch (FirmwarePackageDoesNotContainFirmwareForDeviceException)
      {
        FirmwarePackageUtil.ShowFirmwareNotFoundInPackageErrorMessage(_controller);
      }
    }

    private void HandleOpenFirmwareDialogWindow()
    {
      // The reboot request comes before update mode is switched on; the flag is cleared so the
      // panel no longer counts a package as selected.
      _controller.RebootIntoBootloader();
      _controller.FirmwareUpdateModeOn();
      IsFirmwarePackageSelected = false;
    }

    private void HandleDeviceStatusChanged()
    {
      // Only BootedToBootloader shows an overlay with blur here; all other handled statuses clear
      // it.
      switch (_controller.DeviceStatus)
      {
        // The device is connected again, its firmware not yet checked.
        case ESimDeviceStatus.Detected:
          IsControlsEnabled = true;
          DisableWindowsBlur();
          Content = null;
          break;

        // The device has not been connected yet, or has gone.
        case ESimDeviceStatus.NotConnected:
        case ESimDeviceStatus.Disconnected:
          IsControlsEnabled = false;
          DisableWindowsBlur();
          Content = null;
          break;

        // Controller is calibrating.
        case ESimDeviceStatus.CalibrationInProgress:
          // No assignments at all: controls, blur and Content stay as the previous status left
          // them, and no calibration warning is shown.
          break;

        // The device runs only its bootloader, so a firmware update is all it can take; the
        // wizard is shown.
        case ESimDeviceStatus.BootedToBootloader:
          IsControlsEnabled = false;
          Content = ViewModelFirmwareUpdateWizard;
          EnableWindowBlur();
          break;

        // Normal controller behavior.
        default:
          // Also catches FirmwareUpdateInProgress, FirmwareUpdateDone and
          // UnsupportedFirmwareDetected, all of which enable the controls here.
          IsControlsEnabled = true;
          DisableWindowsBlur();
          Content = null;
          break;
      }
    }

    #endregion

    private bool _isFirmwarePackageSelected;
    private readonly SimMagShiftControllerBase _controller;
    /// <summary>
    /// Public and writable, unlike the readonly controller; the wizard getter and both package
    /// methods use it.
    /// </summary>
    public FirmwareUpdater _firmwareUpdater;
  }
}
