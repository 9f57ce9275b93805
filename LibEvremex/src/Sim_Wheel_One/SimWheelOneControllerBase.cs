/*
 * Shared base for the Sim Wheel One controllers: it keeps a device status behind a small state
 * machine, raises DeviceStatusChanged on each accepted change, and reacts to its own events. USB
 * connect and disconnect push the status to Detected or Disconnected; the status handler then
 * promotes Detected to Normal and, on Normal, asks the device for its information. Subclasses
 * supply the generic interface, name, spec and rejected-message handler, and the event wiring
 * happens only when they call RegisterBaseClassSubscribers.
 */
using LibEvremex.Common.USB;
using LibEvremex.Enum;
using LibEvremex.Framework;
using LibEvremex.Interface;
using LibEvremex.Model;
using LibEvremex.Sim_Wheel_One.Protocol;
using USBInterface;

namespace LibEvremex.Sim_Wheel_One
{
    public abstract class SimWheelOneControllerBase : UsbDeviceController, IFirmwareRebootable, IEvremexDevice
    {
        public Bootloader Bootloader { get; } = new Bootloader();
        public ObservableValue<Version> FirmwareVersion { get; } = new ObservableValue<Version>();
        public EventWrapper<ESimDeviceStatus> DeviceStatusChanged { get; } = new EventWrapper<ESimDeviceStatus>();

        public abstract IDeviceGenericInterface DeviceGenericInterface { get; protected set; }

        public abstract string DeviceName { get; }
        public abstract DeviceSpec DeviceSpec { get; }

        protected abstract void HandleUsbMessageRejected(byte[] report);

        public void RebootIntoBootloader()
        {
            DeviceGenericInterface.RebootToBootloader();
        }
        
        public bool IsNormallyAvailable => _deviceStatus == ESimDeviceStatus.Normal;

        public ESimDeviceStatus DeviceStatus
        {
            get => _deviceStatus;
            private set
            {
                if (_deviceStatus == value)
                {
                    return;
                }

                // Accepted moves: NotConnected or Disconnected to Detected; Detected to Normal,
                // Disconnected or UnsupportedFirmwareDetected; Normal or
                // UnsupportedFirmwareDetected to Disconnected; any other request, such as Normal
                // straight to Detected, is dropped without a raise.
                var doChange = false;
                switch (_deviceStatus)
                {
                    case ESimDeviceStatus.NotConnected:
                    case ESimDeviceStatus.Disconnected:
                        doChange = value == ESimDeviceStatus.Detected;
                        break;
                    case ESimDeviceStatus.Detected:
                        doChange = value == ESimDeviceStatus.Normal || value == ESimDeviceStatus.Disconnected || value == ESimDeviceStatus.UnsupportedFirmwareDetected;
                        break;
                    case ESimDeviceStatus.Normal:
                    case ESimDeviceStatus.UnsupportedFirmwareDetected:
                        doChange = value == ESimDeviceStatus.Disconnected;
                        break;
                }

                if (!doChange)
                {
                    return;
                }

                _deviceStatus = value;
                // The field is set before raising, so handlers see the new status; a connect sets
                // Detected, the handler sets Normal from inside this raise, and that nested raise
                // triggers the information request.
                DeviceStatusChanged.Raise(value);
            }
        }

        private void OnUsbDeviceConnectivityChanged(bool deviceIsConnected)
        {
            DeviceStatus = deviceIsConnected ? ESimDeviceStatus.Detected : ESimDeviceStatus.Disconnected;
        }

        protected virtual void HandleDeviceStatusChanged(ESimDeviceStatus status)
        {
            switch (status)
            {
                // Detected is promoted straight to Normal, re-entering this handler with Normal.
                case ESimDeviceStatus.Detected:
                    DeviceStatus = ESimDeviceStatus.Normal;
                    break;
                case ESimDeviceStatus.Normal:
                    DeviceGenericInterface.RequestDeviceInformation();
                    break;
            }
        }

        /// <summary>
        /// Without this wiring, connectivity changes never reach DeviceStatus and rejected messages
        /// never reach HandleUsbMessageRejected.
        /// </summary>
        protected void RegisterBaseClassSubscribers()
        {
            MessageRejected.Subscribe(HandleUsbMessageRejected);
            DeviceStatusChanged.Subscribe(HandleDeviceStatusChanged);
            IsUsbDeviceConnectedHasChanged.Subscribe(OnUsbDeviceConnectivityChanged);
        }


        private ESimDeviceStatus _deviceStatus;
    }
}
