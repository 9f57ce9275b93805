/*
 * Backs the handbrake profile page. It owns the settings view model for the controller's Brake and
 * refreshes it through UpdateGui every 30 ms, but only while the page is loaded. Two sources lock
 * the page. The device status disables controls and may show an unsupported-firmware warning, and
 * the controller's IsCalibrating flag disables controls behind a calibration-in-progress dialog
 * over a blurred window. Both handlers set the same members, so whichever runs last decides what
 * the page shows.
 */
using LibEvremex.Framework;
using LibEvremex.Sim_Handbrake_V2;
using SmartControl.Profile.Models;
using SmartControl.ViewModels;
using SmartControl.ViewModels.Enum;
using SmartControl.ViewModels.Framework;
using System.Timers;
using System.Windows.Input;

namespace SmartControl.Controller_Handbrake_V2.ViewModels
{
  public class ProfileViewModel : ProfileViewModelBase
  {
    public ProfileViewModel(SimHandbrakeV2Controller simHandbrakeV2Controller, SmartControlProfileController smartControlProfileController) : base(simHandbrakeV2Controller, smartControlProfileController)
    {
      _simHandbrakeV2Controller = simHandbrakeV2Controller;
      ViewModelHandBrakeProfileSettings = new HandBrakeSettingsViewModel(_simHandbrakeV2Controller.Brake);
      _simHandbrakeV2Controller.DeviceStatusChanged.Subscribe((_) => HandleDeviceStatusChanged());
      // Applied once so the page starts in the state of the current device status.
      HandleDeviceStatusChanged();
      // The timer is created disabled; OnPageLoaded and OnPageUnloaded switch it on and off, so
      // the settings are polled only while the page is loaded.
      _graphUpdateTimer = new System.Timers.Timer
      {
        Interval = GraphUpdateIntervalMs
      };
      _graphUpdateTimer.Elapsed += OnGraphUpdateTimerElapsed;

      _simHandbrakeV2Controller.IsCalibrating.Observe(HandleIsCalibratingChanged);
    }

    #region public bindables
    public HandBrakeSettingsViewModel ViewModelHandBrakeProfileSettings
    {
      get;
      set;
    }
    #endregion public bindables

    #region commands
    public ICommand StartAdcCalibrationCommand
    {
      get { return new DelegateCommand(StartAdcCalibration); }
    }
    #endregion commands

    /// <summary>
    /// When calibration ends, controls are re-enabled and the dialog removed without looking at the
    /// device status.
    /// </summary>
    private void HandleIsCalibratingChanged(in bool isCalibrating)
    {
      if (isCalibrating)
      {
        IsControlsEnabled = false;
        Content = null;
        Content = new WarningDialogViewModel(EWarningDialogType.CalibrationInProgress, SimHandbrakeV2Controller.DEVICE_NAME);

        EnableWindowBlur();
        return;
      }

      IsControlsEnabled = true;
      DisableWindowsBlur();
      Content = null;
    }

    public void StartAdcCalibration()
    {
      // Sends command 18 to the controller with a fixed argument.
      _simHandbrakeV2Controller.SendCommand(StartAdcCalibrationCommandId, 48879);
    }


    protected override void OnPageLoaded()
    {
      _graphUpdateTimer.Enabled = true;
      // Refreshes at once instead of waiting for the first 30 ms tick; the handler ignores both
      // arguments, so the null event arguments do no harm.
      OnGraphUpdateTimerElapsed(new object(), null);
    }

    protected override void OnPageUnloaded()
    {
      _graphUpdateTimer.Enabled = false;
    }

    /// <summary>
    /// Runs on a thread-pool thread, since the timer has no SynchronizingObject.
    /// </summary>
    private void OnGraphUpdateTimerElapsed(object source, ElapsedEventArgs e)
    {
      ViewModelHandBrakeProfileSettings.UpdateGui();
    }

    private void HandleDeviceStatusChanged()
    {
      switch (_simHandbrakeV2Controller.DeviceStatus)
      {
        case LibEvremex.Enum.ESimDeviceStatus.Normal:
          IsControlsEnabled = true;
          DisableWindowsBlur();
          Content = null;
          break;
        case LibEvremex.Enum.ESimDeviceStatus.Disconnected:
        case LibEvremex.Enum.ESimDeviceStatus.Detected:
          IsControlsEnabled = false;
          DisableWindowsBlur();
          Content = null;
          break;
        // Unlike Normal and the disconnected states, this status shows a warning dialog and blurs
        // the window.
        case LibEvremex.Enum.ESimDeviceStatus.UnsupportedFirmwareDetected:
          IsControlsEnabled = false;
          Content = null;
          Content = new WarningDialogViewModel(EWarningDialogType.UnsupportedFirmware, SimHandbrakeV2Controller.DEVICE_NAME);
          EnableWindowBlur();
          break;
      }
    }

    private void OnDeviceStatusChanged(LibEvremex.Enum.ESimDeviceStatus status)
    {
      HandleDeviceStatusChanged();
    }

    #region Private fields
    /// <summary>
    /// Poll interval for UpdateGui, in milliseconds.
    /// </summary>
    private const int GraphUpdateIntervalMs = 30;
    private const int StartAdcCalibrationCommandId = 18;
    private readonly System.Timers.Timer _graphUpdateTimer;
    private readonly SimHandbrakeV2Controller _simHandbrakeV2Controller;
    #endregion Private fields
  }
}
