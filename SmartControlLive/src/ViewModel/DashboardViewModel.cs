using System.Collections.Generic;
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
using LibMvvm;

namespace SmartControlLive.ViewModel
{
    /// <summary>
    /// The dashboard tab: one row per device controller with its current status.
    /// </summary>
    public class DashboardViewModel : ObservableObject
    {
        public DashboardViewModel(SimPedalsSprintController simPedalsSprintController, SimHandbrakeV2Controller simHandbrakeV2Controller, SimPedalsUltimateController simPedalsUltimateController, SimMagShiftController simMagShiftController, SimMagShiftMiniController simMagShiftMiniController, SimPedalsRacecenterController simPedalsRacecenterController, SimWheelOneDongleController simWheelOneDongleController)
        {
            // This order is the display order and differs from the parameter order: all pedals
            // come first, then the handbrake, the shifters and the wheel dongle.
            Devices = new List<DeviceStatusViewModel>
            {
                new DeviceStatusViewModel(simPedalsSprintController),
                new DeviceStatusViewModel(simPedalsUltimateController),
                new DeviceStatusViewModel(simPedalsRacecenterController),
                new DeviceStatusViewModel(simHandbrakeV2Controller),
                new DeviceStatusViewModel(simMagShiftController),
                new DeviceStatusViewModel(simMagShiftMiniController),
                new DeviceStatusViewModel(simWheelOneDongleController)
            };
        }

        public List<DeviceStatusViewModel> Devices { get; }
    }

    /// <summary>
    /// The name and status of one device; on each DeviceStatusChanged the status is read from the
    /// controller, since a handler may change it while the event is still being raised.
    /// </summary>
    public class DeviceStatusViewModel : ObservableObject
    {
        private ESimDeviceStatus _deviceStatus;

        public DeviceStatusViewModel(IEvremexDevice device)
        {
            DeviceName = device.DeviceName;
            // The current status is copied so the row is right before the first change event.
            _deviceStatus = device.DeviceStatus;
            device.DeviceStatusChanged.Subscribe(_ => DeviceStatus = device.DeviceStatus);
        }

        public string DeviceName { get; }

        public ESimDeviceStatus DeviceStatus
        {
            get => _deviceStatus;
            // Private, so only the DeviceStatusChanged subscription changes the status.
            private set
            {
                if (SetField(ref _deviceStatus, value))
                {
                    // StatusText is derived from the status, so its change is announced only when
                    // the status really changes.
                    RaisePropertyChangedEvent(nameof(StatusText));
                }
            }
        }

        public string StatusText => _deviceStatus.GetDescription();
    }
}
