/*
 * Shows the pedal device's installed firmware version next to the version in a chosen firmware
 * package, and lets the user pick a package and start an update. Change events from the device
 * controller re-raise the version string, and the updater's package-loaded event refreshes the
 * selected-firmware fields. Device status changes decide whether the controls are enabled and
 * which overlay, if any, covers the window. Starting an update only sends the bootloader command;
 * the update wizard appears later, when the device reports it has booted into the bootloader.
 */
using LibEvremex.Enum;
using LibEvremex.Framework;
using LibEvremex.Sim_Pedals_Racecenter;
using SmartControl.FirmwareUpdate.Model;
using SmartControl.ViewModels;
using SmartControl.ViewModels.Enum;
using SmartControl.ViewModels.Framework;
using System;
using System.Linq;
using System.Windows.Input;

namespace SmartControl.Controller_Racecenter.ViewModels
{
    public class InfoViewModel : WarningDialogWindowLayerViewModel
    {
        private readonly SimPedalsRacecenterController _simPedalsRacecenterController;
        private readonly FirmwareUpdater _firmwareUpdater;
        /// <summary>
        /// True only after a package file has opened without error; cleared before each new pick
        /// and when an update is started.
        /// </summary>
        bool _isFirmwarePackageSelected;

        public InfoViewModel(SimPedalsRacecenterController simPedalsRacecenterController, FirmwareUpdater firmwareUpdater)
        {
            _simPedalsRacecenterController = simPedalsRacecenterController;
            _firmwareUpdater = firmwareUpdater;

            // Each of the three version parts raises a change for the combined string, so the
            // display refreshes whichever part changes; the event argument is ignored.
            _simPedalsRacecenterController.FirmwareVersionMajorNumberChanged.Subscribe((i) => RaisePropertyChangedEvent(nameof(CurrentFirmwareVersion)));
            _simPedalsRacecenterController.FirmwareVersionMinorNumberChanged.Subscribe((i) => RaisePropertyChangedEvent(nameof(CurrentFirmwareVersion)));
            _simPedalsRacecenterController.FirmwareVersionRevisionNumberChanged.Subscribe((i) => RaisePropertyChangedEvent(nameof(CurrentFirmwareVersion)));

            _firmwareUpdater.FirmwarePackageLoaded += OnChangeInSelectedFirmwarePackage;
            _simPedalsRacecenterController.DeviceStatusChanged.Subscribe((value) => HandleDeviceStatusChanged());
        }

        /// <summary>
        /// Each read builds a new wizard, so every switch to BootedToBootloader shows a fresh
        /// instance.
        /// </summary>
        public FirmwareUpdateWizardViewModel ViewModelFirmwareUpdateWizard { get => new FirmwareUpdateWizardViewModel(_firmwareUpdater, _simPedalsRacecenterController); }

        void OnChangeInSelectedFirmwarePackage()
        {
            RaisePropertyChangedEvent(nameof(this.SelectedFirmwareVersion));
            RaisePropertyChangedEvent(nameof(this.SelectedFirmwareReleaseDate));
            RaisePropertyChangedEvent(nameof(this.SelectedFirmwareReleaseNotes));
        }
        public bool IsFirmwarePackageSelected {
            get => _isFirmwarePackageSelected;
            private set
            {
                if (_isFirmwarePackageSelected == value) return;

                _isFirmwarePackageSelected = value;
                // An empty name is passed instead of one property name, so listeners following the
                // INotifyPropertyChanged convention refresh every binding.
                RaisePropertyChangedEvent("");
            }
        }

        /// <summary>
        /// For example, major 1, minor 4 and revision 12 give "1.4.12".
        /// </summary>
        public string CurrentFirmwareVersion { get => $"{_simPedalsRacecenterController.FirmwareVersionMajorNumber}.{_simPedalsRacecenterController.FirmwareVersionMinorNumber}.{_simPedalsRacecenterController.FirmwareVersionRevisionNumber}"; }

        private FirmwareVersion SelectedFirmware { get => _firmwareUpdater.LatestFirmware/* Currently only the LATEST firmware can be updated! */; }

        /// <summary>
        /// Shows "-" while the updater has no latest firmware.
        /// </summary>
        public string SelectedFirmwareVersion { get => SelectedFirmware == null ? "-" : $"{SelectedFirmware.MajorVersionNumber}.{SelectedFirmware.MinorVersionNumber}.{SelectedFirmware.RevisionVersionNumber}"; }

        /// <summary>
        /// Year, month and day are joined with slashes, or "-" when there is no firmware.
        /// </summary>
        public string SelectedFirmwareReleaseDate { get => SelectedFirmware == null ? "-" : $"{SelectedFirmware.ReleaseDateYear}/{SelectedFirmware.ReleaseDateMonth}/{SelectedFirmware.ReleaseDateDay}"; }

        /// <summary>
        /// Notes are joined with CRLF, so ["a", "b"] gives "a\r\nb", and a single note is returned
        /// as it is.
        /// </summary>
        public string SelectedFirmwareReleaseNotes { get => SelectedFirmware == null ? string.Empty : SelectedFirmware.ReleaseNote.Aggregate((releaseNotes, note) => releaseNotes + "\r\n" + note); }

        /// <summary>
        /// A new command object is created on every read.
        /// </summary>
        public ICommand OpenFirmwareFilePicker { get => new DelegateCommand(LoadFirmwareWindow); }

        public ICommand OpenFirmwareDialogWindow { get => new DelegateCommand(HandleOpenFirmwareDialogWindow); }

        private void LoadFirmwareWindow()
        {
            // The previous package is closed and the flag cleared before the file prompt, so
            // cancelling leaves no package selected.
            _firmwareUpdater.CloseFirmwarePackage();
            IsFirmwarePackageSelected = false;

            var filepath = FirmwarePackageUtil.AskUserForFirmwarePackageFilepath();
            if (String.IsNullOrEmpty(filepath)) return; // User has cancelled action.

            try
            {
                _firmwareUpdater.OpenFirmwarePackageFile(filepath);
                // Reached only if opening succeeds; on the device-mismatch exception the flag
                // stays false and an error message is shown, while other exceptions propagate.
                IsFirmwarePackageSelected = true;
            }
            catch(FirmwarePackageDoesNotContainFirmwareForDeviceException)
            {
                FirmwarePackageUtil.ShowFirmwareNotFoundInPackageErrorMessage(_simPedalsRacecenterController);
            }
        }

        private void HandleOpenFirmwareDialogWindow()
        {
            // The bootloader command goes out first, then update mode is switched on; the wizard
            // is shown only once the status handler sees BootedToBootloader.
            _simPedalsRacecenterController.SendCommandStartBootloader();
            _simPedalsRacecenterController.FirmwareUpdateModeOn();

            // Clearing the flag means a new package must be picked for the next update.
            IsFirmwarePackageSelected = false;
        }
        private void HandleDeviceStatusChanged()
        {
            // Normal, an update running or done and any unlisted status leave the controls enabled;
            // Disconnected, Detected and NotConnected lock them with no overlay.
            switch (_simPedalsRacecenterController.DeviceStatus)
            {
                case ESimDeviceStatus.Normal:
                    this.IsControlsEnabled = true;
                    DisableWindowsBlur();
                    this.Content = null;
                    break;


                case ESimDeviceStatus.Disconnected:
                case ESimDeviceStatus.Detected:
                    this.IsControlsEnabled = false;
                    DisableWindowsBlur();
                    this.Content = null;
                    break;

                // Calibration locks the controls behind a warning overlay naming the device, with
                // the window blurred.
                case ESimDeviceStatus.CalibrationInProgress:
                    this.IsControlsEnabled = false;
                    this.Content = new WarningDialogViewModel(EWarningDialogType.CalibrationInProgress, SimPedalsRacecenterController.DEVICE_NAME);
                    EnableWindowBlur();
                    break;

                // The wizard becomes the overlay content, and the controls stay locked while the
                // device waits in the bootloader.
                case ESimDeviceStatus.BootedToBootloader:
                    this.IsControlsEnabled = false;
                    this.Content = this.ViewModelFirmwareUpdateWizard;
                    EnableWindowBlur();
                    break;

                case ESimDeviceStatus.FirmwareUpdateInProgress:
                case ESimDeviceStatus.FirmwareUpdateDone:
                    this.IsControlsEnabled = true;
                    DisableWindowsBlur();
                    this.Content = null;
                    break;

                case ESimDeviceStatus.NotConnected:
                    this.IsControlsEnabled = false;
                    DisableWindowsBlur();
                    this.Content = null;
                    break;

                default:
                    this.IsControlsEnabled = true;
                    DisableWindowsBlur();
                    this.Content = null;
                    break;
            }
        }
    }
}
