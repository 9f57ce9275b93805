/*
 * Drives the profile page for the Racecenter pedal set. It builds settings view models for the
 * clutch, the brake and the throttle, with the brake using its own BrakeSettingsViewModel type.
 * While the page is loaded, a timer polls all three every 30 ms. The device status and the
 * calibration state decide whether the controls are enabled, whether a warning dialog fills
 * Content, and whether the window is blurred.
 */
using System;
using System.Timers;
using System.Windows.Input;

using LibEvremex.Enum;
using LibEvremex.Framework;
using LibEvremex.Sim_Pedals_Racecenter;
using LibEvremex.Sim_Pedals_Racecenter.Enum;

using SmartControl.Profile.Models;
using SmartControl.ViewModels;
using SmartControl.ViewModels.Enum;
using SmartControl.ViewModels.Framework;

namespace SmartControl.Controller_Racecenter.ViewModels
{
	public class ProfileViewModel : ProfileViewModelBase
	{
		/// <summary>
		/// A 30 ms interval gives about 33 refreshes per second for each pedal.
		/// </summary>
		private const int GraphUpdateIntervalMs = 30;

		/// <summary>
		/// A System.Timers.Timer raises Elapsed on a thread-pool thread, so UpdateGui runs off the
		/// UI thread.
		/// </summary>
		private readonly Timer _graphUpdateTimer;
		private readonly SimPedalsRacecenterController _simPedalsRacecenterController;

		public ProfileViewModel(SimPedalsRacecenterController simPedalsRacecenterController, SmartControlProfileController smartControlProfileController)
			: base(simPedalsRacecenterController, smartControlProfileController)
		{
			_simPedalsRacecenterController = simPedalsRacecenterController;

			ClutchPedalSettingsViewModel = new PedalSettingsViewModel(_simPedalsRacecenterController.Clutch);
			BrakePedalSettingsViewModel = new BrakeSettingsViewModel(_simPedalsRacecenterController.Brake);
			ThrottlePedalSettingsViewModel = new PedalSettingsViewModel(_simPedalsRacecenterController.Throttle);

			// The immediate call below applies the current status at once instead of waiting for
			// the first status event.
			_simPedalsRacecenterController.DeviceStatusChanged.Subscribe(_ =>
			{
				HandleDeviceStatusChanged();
			});

			HandleDeviceStatusChanged();

			// The timer is created disabled and is only started by OnPageLoaded.
			_graphUpdateTimer = new Timer
			{
				Interval = GraphUpdateIntervalMs
			};
			_graphUpdateTimer.Elapsed += OnGraphUpdateTimerElapsed;

			// Handle calibration
			_simPedalsRacecenterController.IsCalibrating.Observe(HandleIsCalibratingChanged);
		}

		public PedalSettingsViewModel ClutchPedalSettingsViewModel { get; set; }

		public BrakeSettingsViewModel BrakePedalSettingsViewModel { get; set; }

		public PedalSettingsViewModel ThrottlePedalSettingsViewModel { get; set; }

		public ICommand StartAdcCalibrationCommand => new DelegateCommand(StartAdcCalibration);

		public override bool IsSaveButtonEnabled
		{
			// Evaluated on every read by comparing the device profile with the database profile;
			// nothing is cached.
			get => _smartControlProfileController.ProfileOnDeviceIsDifferentFromDatabaseProfile(_simPedalsRacecenterController);
		}

		#region Private methods

		private void HandleIsCalibratingChanged(in bool isCalibrating)
		{
			if (isCalibrating)
			{
				IsControlsEnabled = false;
				Content = null;
				Content = new WarningDialogViewModel(EWarningDialogType.CalibrationInProgress, SimPedalsRacecenterController.DEVICE_NAME);
				EnableWindowBlur();
			}
			else
			{
				IsControlsEnabled = true;
				DisableWindowsBlur();
				Content = null;
			}
		}

		public void StartAdcCalibration()
		{
			// The pedal reports calibration progress through IsCalibrating, which the handler
			// registered in the constructor observes to lock the controls and show the warning.
			_simPedalsRacecenterController.SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_CALIB_ADC, 0xBEEF);
		}

		#endregion Private methods

		#region Event methods

		protected override void OnPageLoaded()
		{
			// The page opened
			_graphUpdateTimer.Enabled = true;
			// Refreshes once straight away so values appear without waiting the first 30 ms; the
			// handler ignores both arguments, so the dummy sender and null args are harmless.
			OnGraphUpdateTimerElapsed(new object(), null);
		}

		protected override void OnPageUnloaded()
		{
			// The page closed
			_graphUpdateTimer.Enabled = false;
		}

		/// <summary>
		/// Each UpdateGui raises only what changed since its own previous call, so idle pedals cost
		/// only comparisons.
		/// </summary>
		private void OnGraphUpdateTimerElapsed(object source, ElapsedEventArgs e)
		{
			ClutchPedalSettingsViewModel.UpdateGui();
			BrakePedalSettingsViewModel.UpdateGui();
			ThrottlePedalSettingsViewModel.UpdateGui();
		}

		protected override void ResetDeviceToDefaultSettings()
		{
			base.ResetDeviceToDefaultSettings();
			// Only the brake view model carries an elastomer stack selection, so it is reset
			// separately after the shared reset.
			BrakePedalSettingsViewModel.SetSelectedElastomerStackToDefaultValue();
		}

		private void HandleDeviceStatusChanged()
		{
			switch (_simPedalsRacecenterController.DeviceStatus)
			{
				// A working connection removes any warning dialog and blur left by an earlier
				// status.
				case ESimDeviceStatus.Normal:
					// Device connected
					IsControlsEnabled = true;
					DisableWindowsBlur();
					Content = null;
					break;

				// Both states lock the controls without showing a dialog; any status not listed in
				// this switch leaves the page as it is.
				case ESimDeviceStatus.Detected:
				case ESimDeviceStatus.Disconnected:
				{
					IsControlsEnabled = false;
					DisableWindowsBlur();
					Content = null;
					break;
				}

				// Content is cleared before the firmware warning is assigned, and the window is
				// blurred behind it.
				case ESimDeviceStatus.UnsupportedFirmwareDetected:
					IsControlsEnabled = false;
					Content = null;
					Content = new WarningDialogViewModel(EWarningDialogType.UnsupportedFirmware, SimPedalsRacecenterController.DEVICE_NAME);
					EnableWindowBlur();
					break;
			}
		}

		#endregion Event methods
	}
}
