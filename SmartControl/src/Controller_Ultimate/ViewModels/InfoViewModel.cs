/*
 * Backs the Ultimate controller window. It shows the controller's current firmware version and the
 * version, release date and notes of the package loaded into the FirmwareUpdater. It offers
 * commands to pick a package file and to switch the controller into firmware update mode.
 * Version-number events from the controller and the updater's FirmwarePackageLoaded event re-raise
 * the matching display properties. Each DeviceStatusChanged event sets whether controls are
 * enabled, which overlay Content is shown and whether the window is blurred. A BootedToBootloader
 * status shows a newly built update wizard that shares this view model's controller and updater.
 */
using System;
using System.Linq;
using System.Windows.Input;

using LibEvremex.Sim_Pedals_Ultimate;
using SmartControl.FirmwareUpdate.Model;
using SmartControl.ViewModels;
using SmartControl.ViewModels.Enum;
using SmartControl.ViewModels.Framework;

namespace SmartControl.Controller_Ultimate.ViewModels
{
    /// <summary>
    /// Handles most of the Controller Ultimate window actions.
    /// </summary>
    public class InfoViewModel : WarningDialogWindowLayerViewModel
    {
        /// <summary>
        /// The same controller and updater instances are handed to every wizard that
        /// ViewModelFirmwareUpdateWizard builds.
        /// </summary>
        readonly SimPedalsUltimateController _simPedalsUltimateController;
        readonly FirmwareUpdater _firmwareUpdater;

        /// <summary>
        /// Backing field for IsFirmwarePackageSelected. It is set true only after a package opens
        /// without the device-mismatch exception.
        /// </summary>
        bool _isFirmwarePackageSelected;

        public InfoViewModel(SimPedalsUltimateController simPedalsUltimateController, FirmwareUpdater firmwareUpdater)
        {
            _simPedalsUltimateController = simPedalsUltimateController;
            _firmwareUpdater = firmwareUpdater;

            // Subscribe to events to update firmware properties
            _simPedalsUltimateController.FirmwareVersionMajorNumberChanged.Subscribe((int i) => RaisePropertyChangedEvent(nameof(CurrentFirmwareVersion)));
            // CurrentFirmwareVersion is built from all three numbers, so a change to any one of
            // them re-raises it.
            _simPedalsUltimateController.FirmwareVersionMinorNumberChanged.Subscribe((int i) => RaisePropertyChangedEvent(nameof(CurrentFirmwareVersion)));
            _simPedalsUltimateController.FirmwareVersionRevisionNumberChanged.Subscribe((int i) => RaisePropertyChangedEvent(nameof(CurrentFirmwareVersion)));
            // The updater raises this event at the end of a successful OpenFirmwarePackageFile,
            // after LatestFirmware is set, so the three Selected* getters then read the new
            // package.
            _firmwareUpdater.FirmwarePackageLoaded += OnChangeInSelectedFirmwarePackage;

            // Subscribe to base class events
            _simPedalsUltimateController.DeviceStatusChanged.Subscribe(value => HandleDeviceStatusChanged());
        }

        /// <summary>
        /// This is an expression-bodied property, so every read builds a new wizard. Each
        /// BootedToBootloader status therefore gets a fresh wizard state.
        /// </summary>
        public FirmwareUpdateWizardViewModel ViewModelFirmwareUpdateWizard => new FirmwareUpdateWizardViewModel(_firmwareUpdater, _simPedalsUltimateController);

        private void OnChangeInSelectedFirmwarePackage()
        {
            RaisePropertyChangedEvent(nameof(SelectedFirmwareVersion));
            RaisePropertyChangedEvent(nameof(SelectedFirmwareReleaseDate));
            RaisePropertyChangedEvent(nameof(SelectedFirmwareReleaseNotes));
        }

        public bool IsFirmwarePackageSelected
        {
            get => _isFirmwarePackageSelected;
            private set
            {
                // Skipping equal values avoids raising PropertyChanged when nothing changed.
                if (_isFirmwarePackageSelected == value) return;
                _isFirmwarePackageSelected = value;
                RaisePropertyChangedEvent();
            }
        }

        /// <summary>
        /// Joins the three numbers with dots. For example, major 1, minor 4 and revision 12 give
        /// "1.4.12".
        /// </summary>
        public string CurrentFirmwareVersion => $"{_simPedalsUltimateController.FirmwareVersionMajorNumber}.{_simPedalsUltimateController.FirmwareVersionMinorNumber}.{_simPedalsUltimateController.FirmwareVersionRevisionNumber}";

        /// <summary>
        /// Reads the updater's LatestFirmware. That value is null after CloseFirmwarePackage and
        /// can be replaced during UpdateFirmware.
        /// </summary>
        FirmwareVersion SelectedFirmware => _firmwareUpdater.LatestFirmware;
        /// <summary>
        /// Returns "-" while no package is loaded, or when the matched section has no firmware
        /// entries.
        /// </summary>
        public string SelectedFirmwareVersion => SelectedFirmware != null
            ? $"{SelectedFirmware.MajorVersionNumber}.{SelectedFirmware.MinorVersionNumber}.{SelectedFirmware.RevisionVersionNumber}"
            : "-";

        /// <summary>
        /// The numbers are not zero-padded, so month 3 and day 7 appear as "/3/7" rather than
        /// "/03/07".
        /// </summary>
        public string SelectedFirmwareReleaseDate => SelectedFirmware != null
            ? $"{SelectedFirmware.ReleaseDateYear}/{SelectedFirmware.ReleaseDateMonth}/{SelectedFirmware.ReleaseDateDay}"
            : "-";

        /// <summary>
        /// Each release-note entry becomes one line. With no firmware, this returns an empty string
        /// rather than the "-" used by the other two.
        /// </summary>
        public string SelectedFirmwareReleaseNotes => SelectedFirmware != null
            ? string.Join("\r\n", SelectedFirmware.ReleaseNote)
            : string.Empty;

        /// <summary>
        /// Like the wizard property, this builds a new DelegateCommand on every read.
        /// </summary>
        public ICommand OpenFirmwareFilePicker => new DelegateCommand(LoadFirmwareWindow);

        public ICommand OpenFirmwareDialogWindow => new DelegateCommand(HandleOpenFirmwareDialogWindow);

        /// <summary>
        /// Closes any open package and clears the flag before asking for a path. Cancelling the
        /// picker therefore leaves no package selected. Only the device-mismatch exception is
        /// caught and shown to the user. Any other failure from OpenFirmwarePackageFile propagates,
        /// and the flag stays false.
        /// </summary>
        void LoadFirmwareWindow()
        {
            _firmwareUpdater.CloseFirmwarePackage();
            IsFirmwarePackageSelected = false;

            string pathToFirmwarePackage = FirmwarePackageUtil.AskUserForFirmwarePackageFilepath();
            if (string.IsNullOrEmpty(pathToFirmwarePackage)) return;
            try
            {
                _firmwareUpdater.OpenFirmwarePackageFile(pathToFirmwarePackage);
                IsFirmwarePackageSelected = true;
            }
            catch (FirmwarePackageDoesNotContainFirmwareForDeviceException)
            {
                FirmwarePackageUtil.ShowFirmwareNotFoundInPackageErrorMessage(_simPedalsUltimateController);
            }
        }

        void HandleOpenFirmwareDialogWindow()
        {
            // Switches the controller into firmware update mode and clears the selection flag. The
            // loaded package in the updater is not closed here.
            _simPedalsUltimateController.FirmwareUpdateModeOn();
            IsFirmwarePackageSelected = false;
        }

        /// <summary>
        /// Maps each device status to three outputs: whether controls are enabled, what Content is
        /// shown and whether the window is blurred. For example, Disconnected disables the
        /// controls, clears the overlay and removes the blur.
        /// </summary>
        void HandleDeviceStatusChanged()
        {
            // Only CalibrationInProgress and BootedToBootloader show an overlay with blur. Every
            // other status clears the overlay and removes blur.
            switch (_simPedalsUltimateController.DeviceStatus)
            {
                case LibEvremex.Enum.ESimDeviceStatus.Normal:
                    IsControlsEnabled = true;
                    DisableWindowsBlur();
                    Content = null;
                    break;
                case LibEvremex.Enum.ESimDeviceStatus.Disconnected:
                case LibEvremex.Enum.ESimDeviceStatus.NotConnected:
                    IsControlsEnabled = false;
                    DisableWindowsBlur();
                    Content = null;
                    break;
                case LibEvremex.Enum.ESimDeviceStatus.CalibrationInProgress:
                    IsControlsEnabled = false;
                    Content = new WarningDialogViewModel(EWarningDialogType.CalibrationInProgress,
                                                         SimPedalsUltimateController.DEVICE_NAME);
                    EnableWindowBlur();
                    break;
                case LibEvremex.Enum.ESimDeviceStatus.BootedToBootloader:
                    IsControlsEnabled = false;
                    // Content gets a newly built wizard, because each read of
                    // ViewModelFirmwareUpdateWizard creates one.
                    Content = ViewModelFirmwareUpdateWizard;
                    EnableWindowBlur();
                    break;
                case LibEvremex.Enum.ESimDeviceStatus.FirmwareUpdateInProgress:
                case LibEvremex.Enum.ESimDeviceStatus.FirmwareUpdateDone:
                    // Controls stay enabled while upgrading and after an upgrade, unlike Disconnected,
                    // NotConnected or Detected.
                    IsControlsEnabled = true;
                    DisableWindowsBlur();
                    Content = null;
                    break;
                case LibEvremex.Enum.ESimDeviceStatus.Detected:
                    IsControlsEnabled = false;
                    DisableWindowsBlur();
                    Content = null;
                    break;
                // Any status not listed falls back to the same state as Normal: controls enabled,
                // no blur and no overlay.
                default:
                    IsControlsEnabled = true;
                    DisableWindowsBlur();
                    Content = null;
                    break;
            }
        }
    }
}
