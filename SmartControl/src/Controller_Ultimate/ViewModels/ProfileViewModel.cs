/*
 * Builds settings view models for the clutch, brake and throttle of one pedal controller and keeps
 * them refreshed while the page is shown. A 30 ms System.Timers.Timer is enabled on page load and
 * disabled on unload, and each tick calls UpdateGui on all three. With no SynchronizingObject set,
 * its Elapsed event is raised on a thread-pool thread. Device status and calibration state are
 * observed to enable or disable the controls and to show or clear a warning dialog with window
 * blur.
 */
using LibEvremex.Enum;
using LibEvremex.Framework;
using LibEvremex.Sim_Pedals_Ultimate;
using LibEvremex.Sim_Pedals_Ultimate.Enum;
using SmartControl.Profile.Models;
using SmartControl.ViewModels;
using SmartControl.ViewModels.Enum;
using SmartControl.ViewModels.Framework;
using System;
using System.Timers;
using System.Windows.Input;

namespace SmartControl.Controller_Ultimate.ViewModels
{
    public class ProfileViewModel: ProfileViewModelBase
    {
        #region Constants

        /// <summary>
        /// Milliseconds between UpdateGui passes over the three pedals.
        /// </summary>
        private const int GraphUpdateIntervalMs = 30;

        #endregion

        #region Members

        private readonly SimPedalsUltimateController _simPedalsUltimateController;
        private readonly System.Timers.Timer _graphUpdateTimer;

        #endregion

        #region Constructor(s)

        public ProfileViewModel(SimPedalsUltimateController simPedalsUltimateController, SmartControlProfileController smartControlProfileController) : 
            base(simPedalsUltimateController, smartControlProfileController)
        {
            this._simPedalsUltimateController = simPedalsUltimateController;
            this.ClutchPedalSettingsViewModel = new PedalSettingsViewModel(this._simPedalsUltimateController.Clutch);
            // The brake gets its own BrakeSettingsViewModel type, while the clutch and throttle
            // share PedalSettingsViewModel.
            this.BrakePedalSettingsViewModel = new BrakeSettingsViewModel(this._simPedalsUltimateController.Brake);
            this.ThrottlePedalSettingsViewModel = new PedalSettingsViewModel(this._simPedalsUltimateController.Throttle);

            this._simPedalsUltimateController.DeviceStatusChanged.Subscribe((_) =>
            {
                this.HandleDeviceStatusChanged();
            });

            // Applies the current device status right away rather than waiting for a change event.
            this.HandleDeviceStatusChanged();

            this._graphUpdateTimer = new Timer
            {
                Interval = ProfileViewModel.GraphUpdateIntervalMs,
            };
            this._graphUpdateTimer.Elapsed += this.OnGraphUpdateTimerElapsed;
            // The observer is held in a local variable because Observe takes it by ref.
            ObservableValue<bool>.Observer isCalibratingObserver = this.HandleIsCalibratingChanged;
            this._simPedalsUltimateController.IsCalibrating.Observe(ref isCalibratingObserver);
        }

        #endregion

        #region Properties

        public PedalSettingsViewModel ClutchPedalSettingsViewModel { get; set; }

        public BrakeSettingsViewModel BrakePedalSettingsViewModel { get; set; }

        public PedalSettingsViewModel ThrottlePedalSettingsViewModel { get; set; }

        public ICommand StartAdcCalibrationCommand
        {
            get
            {
                // A new DelegateCommand is built on every read of this property.
                return new DelegateCommand(this.StartAdcCalibration);
            }
        }

        #endregion

        #region Private Method(s)

        /// <summary>
        /// Calibration locks the controls and shows a warning with blur. When it ends, the controls
        /// are re-enabled and the dialog is cleared, whatever the device status is.
        /// </summary>
        private void HandleIsCalibratingChanged(in bool isCalibrating)
        {
            if (isCalibrating)
            {
                this.IsControlsEnabled = false;
                this.Content = null;
                this.Content = new WarningDialogViewModel(EWarningDialogType.CalibrationInProgress, SimPedalsUltimateController.DEVICE_NAME);
                this.EnableWindowBlur();
            }
            else
            {
                this.IsControlsEnabled = true;
                this.DisableWindowsBlur();
                this.Content = null;
            }
        }

        #endregion

        #region Public Method(s)

        public void StartAdcCalibration()
        {
            // Only sends the request; locking the page during calibration is handled by
            // HandleIsCalibratingChanged through the observed IsCalibrating value.
            this._simPedalsUltimateController.SendCommand((byte)ESimPedalsUltimateCommand.HID_CMD_CALIB_ADC, 0xBEEF);
        }

        #endregion

        #region Inherited Method(s)

        protected override void OnPageLoaded()
        {
            this._graphUpdateTimer.Enabled = true;
            // Runs one update at once instead of waiting a full interval; the handler ignores both
            // of its arguments.
            this.OnGraphUpdateTimerElapsed(new object(), null);
        }

        protected override void OnPageUnloaded()
        {
            // Stops polling while the page is not shown; the same timer starts again on the next
            // load.
            this._graphUpdateTimer.Enabled = false;
        }

        #endregion

        #region GraphUpdateTimer Method(s)

        private void OnGraphUpdateTimerElapsed(object source, ElapsedEventArgs e)
        {
            this.ClutchPedalSettingsViewModel.UpdateGui();
            this.BrakePedalSettingsViewModel.UpdateGui();
            this.ThrottlePedalSettingsViewModel.UpdateGui();
        }

        #endregion

        #region Private Method(s)

        private void HandleDeviceStatusChanged()
        {
            // Detected and Disconnected disable the controls without a dialog, and only
            // unsupported firmware shows a warning with blur. Any status not listed leaves the
            // page as it was.
            switch (this._simPedalsUltimateController.DeviceStatus)
            {
                case ESimDeviceStatus.Normal:
                    this.IsControlsEnabled = true;
                    this.DisableWindowsBlur();
                    this.Content = null;
                    break;
                case ESimDeviceStatus.Detected:
                case ESimDeviceStatus.Disconnected:
                    this.IsControlsEnabled = false;
                    this.DisableWindowsBlur();
                    this.Content = null;
                    break;
                case ESimDeviceStatus.UnsupportedFirmwareDetected:
                    this.IsControlsEnabled = false;
                    this.Content = null;
                    this.Content = new WarningDialogViewModel(EWarningDialogType.UnsupportedFirmware, SimPedalsUltimateController.DEVICE_NAME);
                    this.EnableWindowBlur();
                    break;
            }
        }

        #endregion
    }
}
