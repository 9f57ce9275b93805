/*
 * Drives the handbrake's info panel: it shows the firmware version the device reports beside the
 * version in a package the user picks, and puts an overlay over the window as the device status
 * changes. The constructor subscribes to the controller's three version-number streams, its status
 * stream and the updater's package-loaded event. The version and package getters reread the
 * controller or updater each time, so these notifications are what keeps the view current.
 * LoadFirmwareWindow opens a package, HandleOpenFirmwareDialogWindow starts update mode, and the
 * status handler shows a new wizard once the device reports BootedToBootloader.
 */
#region

using LibEvremex;
using LibEvremex.Enum;
using LibEvremex.Sim_Handbrake_V2;
using SmartControl.Controller_Handbrake_V2.ViewModels;
using SmartControl.FirmwareUpdate.Model;
using SmartControl.ViewModels;
using SmartControl.ViewModels.Enum;
using SmartControl.ViewModels.Framework;
using System.Linq;
using System.Windows.Input;

#endregion

namespace SmartControl.Controller_Handbrake_V2.ViewModels
{
  /// <summary>
  /// Content, IsControlsEnabled and the blur calls come from WarningDialogWindowLayerViewModel;
  /// this class only chooses their values for each device status.
  /// </summary>
  public class InfoViewModel : WarningDialogWindowLayerViewModel
  {
    #region Constructors and Destructors

    public InfoViewModel(SimHandbrakeV2Controller simHandbrakeV2Controller,
                         FirmwareUpdater firmwareUpdater)
    {
      _simHandbrakeV2Controller = simHandbrakeV2Controller;
      _firmwareUpdater = firmwareUpdater;

      // Each of the three number streams raises CurrentFirmwareVersion, since that string joins
      // all three; the pushed value is ignored because the getter rereads the controller.
      _simHandbrakeV2Controller.FirmwareVersionMajorNumberChanged.Subscribe(
                                i => RaisePropertyChangedEvent("CurrentFirmwareVersion"));
      _simHandbrakeV2Controller.FirmwareVersionMinorNumberChanged.Subscribe(
                                i => RaisePropertyChangedEvent("CurrentFirmwareVersion"));
      _simHandbrakeV2Controller.FirmwareVersionRevisionNumberChanged.Subscribe(
                                i => RaisePropertyChangedEvent("CurrentFirmwareVersion"));
      _firmwareUpdater.FirmwarePackageLoaded += OnChangeInSelectedFirmwarePackage;
      // The status value itself is dropped; HandleDeviceStatusChanged reads DeviceStatus from the
      // controller.
      _simHandbrakeV2Controller.DeviceStatusChanged.Subscribe(occureCount => HandleDeviceStatusChanged());
    }

    #endregion

    #region Public

    /// <summary>
    /// Builds a new wizard on every read, so each BootedToBootloader status assigns a freshly
    /// constructed wizard to Content.
    /// </summary>
    public FirmwareUpdateWizardViewModel ViewModelFirmwareUpdateWizard
    {
      get { return new FirmwareUpdateWizardViewModel(_firmwareUpdater, _simHandbrakeV2Controller); }
    }

    private void OnChangeInSelectedFirmwarePackage()
    {
      RaisePropertyChangedEvent("SelectedFirmwareVersion");
      RaisePropertyChangedEvent("SelectedFirmwareReleaseDate");
      RaisePropertyChangedEvent("SelectedFirmwareReleaseNotes");
    }

    /// <summary>
    /// Raised with an empty name, which WPF bindings treat as every property having changed; the
    /// equality check stops repeated sets from refreshing everything again.
    /// </summary>
    public bool IsFirmwarePackageSelected
    {
      get { return _isFirmwarePackageSelected; }
      private set
      {
        if (_isFirmwarePackageSelected == value)
          return;
        _isFirmwarePackageSelected = value;
        RaisePropertyChangedEvent("");
      }
    }

    /// <summary>
    /// Example: major 2, minor 0, revision 7 gives "2.0.7".
    /// </summary>
    public string CurrentFirmwareVersion
    {
      get
      {
        return string.Format("{0}.{1}.{2}", _simHandbrakeV2Controller.FirmwareVersionMajorNumber,
                             _simHandbrakeV2Controller.FirmwareVersionMinorNumber,
                             _simHandbrakeV2Controller.FirmwareVersionRevisionNumber);

      }
    }

    /// <summary>
    /// Reads the updater's LatestFirmware on every access, with nothing cached here; when it is
    /// null the version and date below show "-" and the notes an empty string.
    /// </summary>
    private FirmwareVersion SelectedFirmware
    {
      get { return _firmwareUpdater.LatestFirmware; }
    }

    public string SelectedFirmwareVersion
    {
      get
      {
        return SelectedFirmware != null
            ? string.Format("{0}.{1}.{2}", SelectedFirmware.MajorVersionNumber, SelectedFirmware.MinorVersionNumber,
                            SelectedFirmware.RevisionVersionNumber)
            : "-";
      }
    }

    /// <summary>
    /// Year first, then month and day, joined by slashes with no padding added here.
    /// </summary>
    public string SelectedFirmwareReleaseDate
    {
      get
      {
        return SelectedFirmware != null
            ? string.Format("{0}/{1}/{2}", SelectedFirmware.ReleaseDateYear, SelectedFirmware.ReleaseDateMonth,
                            SelectedFirmware.ReleaseDateDay)
            : "-";
      }
    }

    public string SelectedFirmwareReleaseNotes
    {
      get
      {
        // Joins the notes with \r\n between them, so notes A and B give A, a line break, then B;
        // Aggregate without a seed throws InvalidOperationException if ReleaseNote is empty.
        return SelectedFirmware != null
            ? SelectedFirmware.ReleaseNote.Aggregate((releaseNotes, note) => releaseNotes + "\r\n" + note)
            : string.Empty;
      }
    }

    public ICommand OpenFirmwareFilePicker
    {
      get { return new DelegateCommand(LoadFirmwareWindow); }
    }

    public ICommand OpenFirmwareDialogWindow
    {
      get { return new DelegateCommand(HandleOpenFirmwareDialogWindow); }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Closes any open package and clears the flag before asking, so a cancelled dialog or a
    /// rejected package leaves nothing selected.
    /// </summary>
    private void LoadFirmwareWindow()
    {
      _firmwareUpdater.CloseFirmwarePackage();
      IsFirmwarePackageSelected = false;

      var firmwarePackageFilepath = FirmwarePackageUtil.AskUserForFirmwarePackageFilepath();
      if (string.IsNullOrEmpty(firmwarePackageFilepath))
        return;

      try
      {
        // The flag turns true only if the open call returns; a package without firmware for this
        // device lands in the catch and just shows an error, while other exceptions propagate.
        _firmwareUpdater.OpenFirmwarePackageFile(firmwarePackageFilepath);
        IsFirmwarePackageSelected = true;
      }
      catch (FirmwarePackageDoesNotContainFirmwareForDeviceException)
      {
        FirmwarePackageUtil.ShowFirmwareNotFoundInPackageErrorMessage(_simHandbrakeV2Controller);
      }
    }

    /// <summary>
    /// Switches the controller into update mode and clears the selection; the wizard appears only
    /// later, when the status handler sees BootedToBootloader.
    /// </summary>
    private void HandleOpenFirmwareDialogWindow()
    {
      _simHandbrakeV2Controller.FirmwareUpdateModeOn();
      IsFirmwarePackageSelected = false;
    }

    private void HandleDeviceStatusChanged()
    {
      // Only BootedToBootloader and CalibrationInProgress show an overlay with blur; every other
      // status clears both. Controls stay enabled while connecting, during and after an update and
      // in the default case.
      switch (_simHandbrakeV2Controller.DeviceStatus)
      {
        // The device is seen, but its settings have not come yet: SmartControl is connecting.
        case ESimDeviceStatus.Detected:
          IsControlsEnabled = true;
          DisableWindowsBlur();
          // Clearing Content removes any wizard or warning overlay left by an earlier status.
          Content = null;
          break;

        // No device.
        case ESimDeviceStatus.NotConnected:
        case ESimDeviceStatus.Disconnected:
          IsControlsEnabled = false;
          DisableWindowsBlur();
          Content = null;
          break;

        // The device runs only its bootloader, waiting for a firmware update.
        case ESimDeviceStatus.BootedToBootloader:
          IsControlsEnabled = false;
          Content = ViewModelFirmwareUpdateWizard;
          EnableWindowBlur();
          break;
        // Controller is calibrating.
        case ESimDeviceStatus.CalibrationInProgress:
          IsControlsEnabled = false;
          // The warning names the device by the controller's DEVICE_NAME constant.
          Content = new WarningDialogViewModel(EWarningDialogType.CalibrationInProgress,
                                               SimHandbrakeV2Controller.DEVICE_NAME);
          EnableWindowBlur();
          break;

        // Controls stay usable while an update runs and after it is done.
        case ESimDeviceStatus.FirmwareUpdateInProgress:
        case ESimDeviceStatus.FirmwareUpdateDone:
          IsControlsEnabled = true;
          DisableWindowsBlur();
          Content = null;
          break;

        // The firmware is not supported: controls are locked.
        case ESimDeviceStatus.UnsupportedFirmwareDetected:
          IsControlsEnabled = false;
          DisableWindowsBlur();
          Content = null;
          break;

        // Normal controller behavior.
        default:
          IsControlsEnabled = true;
          DisableWindowsBlur();
          Content = null;
          break;
      }
    }

    #endregion

    private bool _isFirmwarePackageSelected;
    private SimHandbrakeV2Controller _simHandbrakeV2Controller;
    private FirmwareUpdater _firmwareUpdater;
  }
}
