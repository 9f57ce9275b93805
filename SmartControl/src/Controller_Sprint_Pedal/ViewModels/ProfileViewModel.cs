/*
 * Profile page view model for the sprint pedals that builds one settings view model each for
 * clutch, brake and throttle and keeps them current by polling. A System.Timers.Timer calls
 * UpdateGui on all three every 30 ms, but only between OnPageLoaded and OnPageUnloaded. Device
 * status and calibration state arrive as notifications from the controller. They toggle
 * IsControlsEnabled, the window blur and a warning dialog held in Content.
 */
using System;
using System.Timers;
using System.Windows.Input;
using LibEvremex.Enum;
using LibEvremex.Framework;
using LibEvremex.Sim_Pedals_Sprint;
using LibEvremex.Sim_Pedals_Sprint.Enum;
using SmartControl.Profile.Models;
using SmartControl.ViewModels;
using SmartControl.ViewModels.Framework;

namespace SmartControl.Controller_Sprint_Pedal.ViewModels;

public class ProfileViewModel : ProfileViewModelBase
{
    /// <summary>
    /// This is the polling period for pedal values and graphs, about 33 refreshes per second (1000
    /// / 30).
    /// </summary>
    private const int GRAPH_UPDATE_INTERVAL_MS = 30;
    
    private readonly Timer _graphUpdateTimer;
    private readonly SimPedalsSprintController _simPedalsSprintController;

    public ProfileViewModel(
        SimPedalsSprintController simPedalsSprintController,
        SmartControlProfileController smartControlProfileController) 
        : base(simPedalsSprintController, smartControlProfileController)
    {
        _simPedalsSprintController = simPedalsSprintController;
        
        ClutchPedalSettingsViewModel = new PedalSettingsViewModel(_simPedalsSprintController.Clutch);
        BrakePedalSettingsViewModel = new BrakeSettingsViewModel(_simPedalsSprintController.Brake);
        ThrottlePedalSettingsViewModel = new PedalSettingsViewModel(_simPedalsSprintController.Throttle);

        _simPedalsSprintController.DeviceStatusChanged.Subscribe((_) => HandleDeviceStatusChanged());
        // This applies the current device status right away instead of waiting for a notification.
        HandleDeviceStatusChanged();

        _graphUpdateTimer = new Timer
        {
            Interval = GRAPH_UPDATE_INTERVAL_MS
        };
        // Elapsed is raised on a thread-pool thread, so the UpdateGui calls run off the UI thread.
        _graphUpdateTimer.Elapsed += OnGraphUpdateTimerElapsed;

        var isCalibratingObserver = new ObservableValue<bool>.Observer(HandleIsCalibratingChanged);
        _simPedalsSprintController.IsCalibrating.Observe(ref isCalibratingObserver);
    }

    public PedalSettingsViewModel ClutchPedalSettingsViewModel { get; set; }
    public BrakeSettingsViewModel BrakePedalSettingsViewModel { get; set; }
    public PedalSettingsViewModel ThrottlePedalSettingsViewModel { get; set; }

    /// <summary>
    /// Each read of this property creates a new command object.
    /// </summary>
    public ICommand StartAdcCalibrationCommand => new DelegateCommand(StartAdcCalibration);
        
    /// <summary>
    /// While calibration runs, the controls are locked behind a blurred calibration warning. When
    /// it ends, the lock, blur and dialog are all removed.
    /// </summary>
    private void HandleIsCalibratingChanged(in bool isCalibrating)
    {
        if (isCalibrating)
        {
            IsControlsEnabled = false;
            Content = null;
            Content = new WarningDialogViewModel(
                SmartControl.ViewModels.Enum.EWarningDialogType.CalibrationInProgress, 
                SimPedalsSprintController.DEVICE_NAME);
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
        // This only sends the request. Locking the UI comes from the IsCalibrating notifications
        // handled in HandleIsCalibratingChanged.
        _simPedalsSprintController.SendCommand((int)SimPedalsSprintCommand.HID_CMD_CALIB_ADC, 0xBEEF);
    }

    protected override void OnPageLoaded()
    {
        _graphUpdateTimer.Enabled = true;
        // This refreshes once immediately so the page does not wait a full interval. The handler
        // ignores both arguments.
        OnGraphUpdateTimerElapsed(new object(), null);
    }

    protected override void OnPageUnloaded()
    {
        _graphUpdateTimer.Enabled = false;
    }

    private void OnGraphUpdateTimerElapsed(object source, ElapsedEventArgs e)
    {
        ClutchPedalSettingsViewModel.UpdateGui();
        BrakePedalSettingsViewModel.UpdateGui();
        ThrottlePedalSettingsViewModel.UpdateGui();
    }

    private void HandleDeviceStatusChanged()
    {
        // Any status not listed here leaves the current UI state unchanged.
        switch (_simPedalsSprintController.DeviceStatus)
        {
            case ESimDeviceStatus.Normal:
                IsControlsEnabled = true;
                DisableWindowsBlur();
                Content = null;
                break;
            case ESimDeviceStatus.Disconnected:
            case ESimDeviceStatus.NotConnected:
                IsControlsEnabled = false;
                DisableWindowsBlur();
                Content = null;
                break;
            case ESimDeviceStatus.UnsupportedFirmwareDetected:
                IsControlsEnabled = false;
                Content = null;
                Content = new WarningDialogViewModel(
                    SmartControl.ViewModels.Enum.EWarningDialogType.UnsupportedFirmware,
                    SimPedalsSprintController.DEVICE_NAME);
                EnableWindowBlur();
                break;
        }
    }
}
