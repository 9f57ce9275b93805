/*
 * Builds the main window's view model around seven device controllers taken from the shared
 * SimController. It passes these controllers and the other services into the settings,
 * input-binding and dashboard child view models, then subscribes to each controller's
 * DeviceStatusChanged event. Every status change goes through a small per-device handler into one
 * shared handler. The shared handler logs the change, notifies the user of disconnects or
 * unsupported firmware, and signals that the dashboard tab label changed. Reading that label
 * checks all seven statuses again and updates the tray warning sign. UnsubscribeFromEvents
 * detaches the same seven handlers.
 */
using System.Diagnostics;
using System.Windows;
using LibEvremex;
using LibEvremex.Enum;
using LibEvremex.Framework;
using LibEvremex.Interface;
using LibEvremex.Sim_Handbrake_V2;
using LibEvremex.Sim_MagShift;
using LibEvremex.Sim_MagShift_Mini;
using LibEvremex.Sim_Pedals_Racecenter;
using LibEvremex.Sim_Pedals_Sprint;
using LibEvremex.Sim_Pedals_Ultimate;
using LibEvremex.Sim_Wheel_One;
using LibEvremexGui.ViewModel;
using SmartControlLive.Model;

namespace SmartControlLive.ViewModel
{
    public class MainViewModel : LibEvremexGui.ViewModel.MainViewModel
    {
        #region Fields

        private const string APPLICATION_NAME = "SmartControl Live";
        /// <summary>
        /// Each controller is cached once from SimController, so the dashboard, the subscriptions,
        /// the unsubscriptions and the status check all use the same instances.
        /// </summary>
        private readonly SimPedalsSprintController _simPedalsSprintController;
        private readonly SimHandbrakeV2Controller _simHandbrakeV2Controller;
        private readonly SimPedalsUltimateController _simPedalsUltimateController;
        private readonly SimMagShiftController _simMagShiftController;
        private readonly SimMagShiftMiniController _simMagShiftMiniController;
        private readonly SimPedalsRacecenterController _simPedalsRacecenterController;
        private readonly SimWheelOneDongleController _simWheelOneDongleController;
        private readonly TrayViewManager _trayViewManager;

        #endregion

        #region Constructors

        /// <summary>
        /// The fields are assigned before any subscription because every handler reads a
        /// controller's DeviceName from these fields.
        /// </summary>
        public MainViewModel(Setting setting, UserNotification userNotification, UserBindings userBindings, LowLevelKeyboardListener lowLevelKeyboardListener, InputDeviceListener inputDeviceListener, SimController simController, TrayViewManager trayViewManager)
        {
            _simPedalsSprintController = simController.SimPedalsSprint;
            _simHandbrakeV2Controller = simController.SimHandbrakeV2;
            _simPedalsUltimateController = simController.SimPedalsUltimate;
            _simMagShiftController = simController.SimMagShift;
            _simPedalsRacecenterController = simController.SimPedalsRacecenter;
            _simMagShiftMiniController = simController.SimMagShiftMini;
            _simWheelOneDongleController = simController.SimWheelOneDongle;
            _trayViewManager = trayViewManager;

            // The child view models are created before the event hookup, so the dashboard already
            // exists when the first status change arrives.
            ViewModelSettings = new SettingsViewModel(setting, userNotification);
            ViewModelMainInputBindings = new MainInputBindingsViewModel(userBindings, lowLevelKeyboardListener, inputDeviceListener, simController,setting);
            DashboardViewModel = new DashboardViewModel(_simPedalsSprintController, _simHandbrakeV2Controller, _simPedalsUltimateController, _simMagShiftController, _simMagShiftMiniController, _simPedalsRacecenterController, _simWheelOneDongleController);

            // Each subscription passes a method group, and UnsubscribeFromEvents passes the same
            // method group for the same controller.
            _simPedalsSprintController.DeviceStatusChanged.Subscribe(HandleSimPedalsSprintStatusChanged);
            _simHandbrakeV2Controller.DeviceStatusChanged.Subscribe(HandleSimHandbrakeV2StatusChanged);
            _simPedalsUltimateController.DeviceStatusChanged.Subscribe(HandleSimPedalsUltimatePlusStatusChanged);
            _simMagShiftController.DeviceStatusChanged.Subscribe(HandleSimMagShiftStatusChanged);
            _simPedalsRacecenterController.DeviceStatusChanged.Subscribe(HandleSimPedalsRacecenterStatusChanged);
            _simMagShiftMiniController.DeviceStatusChanged.Subscribe(HandleSimMagShiftMiniStatusChanged);
            _simWheelOneDongleController.DeviceStatusChanged.Subscribe(HandleSimWheelOneDeviceStatusChanged);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The label has no cache and is recomputed on every read. For example, if the MagShift
        /// status is Disconnected, the label reads "⚠ Dashboard" and, through AreDevicesNormal, the
        /// tray sign is switched on.
        /// </summary>
        public string DashboardTabContent => AreDevicesNormal() ? "Dashboard" : "⚠ Dashboard";

        public DashboardViewModel DashboardViewModel { get; }

        public SettingsViewModel ViewModelSettings { get; }

        public MainInputBindingsViewModel ViewModelMainInputBindings { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Detaches all seven handlers, listed in a different order than they were subscribed,
        /// which does not matter because each pairs one controller with its own handler.
        /// </summary>
        public void UnsubscribeFromEvents()
        {
            _simPedalsSprintController.DeviceStatusChanged.Unsubscribe(HandleSimPedalsSprintStatusChanged);
            _simHandbrakeV2Controller.DeviceStatusChanged.Unsubscribe(HandleSimHandbrakeV2StatusChanged);
            _simPedalsUltimateController.DeviceStatusChanged.Unsubscribe(HandleSimPedalsUltimatePlusStatusChanged);
            _simMagShiftController.DeviceStatusChanged.Unsubscribe(HandleSimMagShiftStatusChanged);
            _simMagShiftMiniController.DeviceStatusChanged.Unsubscribe(HandleSimMagShiftMiniStatusChanged);
            _simPedalsRacecenterController.DeviceStatusChanged.Unsubscribe(HandleSimPedalsRacecenterStatusChanged);
            _simWheelOneDongleController.DeviceStatusChanged.Unsubscribe(HandleSimWheelOneDeviceStatusChanged);
        }

        /// <summary>
        /// The event carries only the status, so each of these seven wrappers adds its controller's
        /// DeviceName before passing the status to the shared handler.
        /// </summary>
        private void HandleSimPedalsSprintStatusChanged(ESimDeviceStatus simDeviceStatus)
        {
            HandleDeviceStatusChanged(_simPedalsSprintController.DeviceName, simDeviceStatus);
        }

        private void HandleSimHandbrakeV2StatusChanged(ESimDeviceStatus simDeviceStatus)
        {
            HandleDeviceStatusChanged(_simHandbrakeV2Controller.DeviceName, simDeviceStatus);
        }

        private void HandleSimPedalsUltimatePlusStatusChanged(ESimDeviceStatus simDeviceStatus)
        {
            HandleDeviceStatusChanged(_simPedalsUltimateController.DeviceName, simDeviceStatus);
        }

        private void HandleSimMagShiftStatusChanged(ESimDeviceStatus simDeviceStatus)
        {
            HandleDeviceStatusChanged(_simMagShiftController.DeviceName, simDeviceStatus);
        }

        private void HandleSimPedalsRacecenterStatusChanged(ESimDeviceStatus simDeviceStatus)
        {
            HandleDeviceStatusChanged(_simPedalsRacecenterController.DeviceName, simDeviceStatus);
        }

        private void HandleSimMagShiftMiniStatusChanged(ESimDeviceStatus simDeviceStatus)
        {
            HandleDeviceStatusChanged(_simMagShiftMiniController.DeviceName, simDeviceStatus);
        }

        private void HandleSimWheelOneDeviceStatusChanged(ESimDeviceStatus simDeviceStatus)
        {
            HandleDeviceStatusChanged(_simWheelOneDongleController.DeviceName, simDeviceStatus);
        }

        /// <summary>
        /// Shared path for all seven devices: it traces the change, may raise a notification, and
        /// then always asks the view to re-read DashboardTabContent.
        /// </summary>
        private void HandleDeviceStatusChanged(string deviceName, ESimDeviceStatus simDeviceStatus)
        {
            // Written through System.Diagnostics.Trace, so it reaches whatever trace listeners are
            // configured.
            Trace.WriteLine($"Device Status Changed: {deviceName} = {simDeviceStatus}");

            // Only Disconnected and UnsupportedFirmwareDetected produce a user message. Detected,
            // Normal and any other status, such as NotConnected, fall through silently.
            switch (simDeviceStatus)
            {
                case ESimDeviceStatus.Disconnected:
                    // The message goes to the SystemEvents singleton's SendNotification event
                    // rather than to this view model, so whichever code subscribes there decides
                    // how to show it.
                    SystemEvents.GetInstance.SendNotification.Raise($"{deviceName} disconnected.");
                    break;
                case ESimDeviceStatus.UnsupportedFirmwareDetected:
                    SystemEvents.GetInstance.SendNotification.Raise($"Unsupported firmware on {deviceName} .");
                    break;
                case ESimDeviceStatus.Detected:
                case ESimDeviceStatus.Normal:
                default:
                    break;
            }

            // Raised for every status, including Detected and Normal, so the tab label and
            // tray sign clear again once a device recovers, not only when one fails.
            RaisePropertyChangedEvent(nameof(DashboardTabContent));
        }

        /// <summary>
        /// Reading DashboardTabContent calls this method, which also sets the tray warning sign, so
        /// every read of the label updates the tray as a side effect.
        /// </summary>
        private bool AreDevicesNormal()
        {
            // The && chain stops at the first device that is not normal. With the Sprint pedals
            // Disconnected, the other six devices are not checked and the result is false.
            bool areDevicesNormal = IsDeviceNormal(_simPedalsSprintController) && IsDeviceNormal(_simPedalsUltimateController) && IsDeviceNormal(_simHandbrakeV2Controller) && IsDeviceNormal(_simMagShiftController) && IsDeviceNormal(_simPedalsRacecenterController) && IsDeviceNormal(_simMagShiftMiniController) && IsDeviceNormal(_simWheelOneDongleController);

            // The sign is the inverse of the result: true when any device needs attention, false
            // when all seven pass.
            _trayViewManager.ShowWarningSign = !areDevicesNormal;

            return areDevicesNormal;
        }

        /// <summary>
        /// Takes the IProfileDevice interface, so all seven controller types are checked by this
        /// one method, and DeviceStatus is read up to three times per call.
        /// </summary>
        private bool IsDeviceNormal(IProfileDevice deviceInformation)
        {
            // Detected counts as normal so no warning shows while a device is still coming up, and
            // NotConnected so a device that was never plugged in shows none; Disconnected,
            // UnsupportedFirmwareDetected and any other status count as needing attention.
            return deviceInformation.DeviceStatus == ESimDeviceStatus.Normal || deviceInformation.DeviceStatus == ESimDeviceStatus.Detected || deviceInformation.DeviceStatus == ESimDeviceStatus.NotConnected;
        }

        #endregion
    }
}
