/*
 * Controller for the wheel side of the Sim Wheel One. It creates a version 1 generic interface,
 * updates FirmwareVersion each time device information arrives, and hands input reports whose
 * first byte is 0x06 and second byte is 0x00 to that interface for parsing.
 */
using System.IO;
using LibEvremex.Common.USB;
using LibEvremex.Framework;
using LibEvremex.Interface;
using LibEvremex.Model;
using LibEvremex.Sim_Wheel_One.Protocol;
using LibEvremex.Sim_Wheel_One.Protocol.Models;
using LibEvremex.Sim_Wheel_One.Protocol.Versions;
using USBInterface;

namespace LibEvremex.Sim_Wheel_One
{
    public class SimWheelOneWheelController : SimWheelOneControllerBase
    {
        public SimWheelOneWheelController()
        {
            // The interface is created and observed before RegisterBaseClassSubscribers, because
            // HandleDeviceStatusChanged calls into it once the status reaches Normal.
            DeviceGenericInterface = new DeviceGenericInterfaceV1(this);
            DeviceGenericInterface.DeviceInformation.Observe(HandleDeviceInformationReceived);
            RegisterBaseClassSubscribers();
        }

        public sealed override IDeviceGenericInterface DeviceGenericInterface { get; protected set; }

        public override string DeviceName => "One Steering Wheel (Wheel)";

        public override DeviceSpec DeviceSpec { get; } = DeviceSpec.EvremexMcuBoot(
            "One Steering Wheel (Wheel)", 
            4106, 
            4105);

        private void HandleDeviceInformationReceived(in DeviceInformationMessage deviceInformation)
        {
            if (deviceInformation == null)
            {
                return;
            }

            FirmwareVersion.Update(deviceInformation.DeviceVersion.GetVersion());
        }

        protected override void HandleUsbMessageRejected(byte[] report)
        {
        }

        protected override void HandleUsbDeviceInputReport(object sender, ReportEventArgs e)
        {
            var data = e.Data;
            if (data[0] != 0x06)
            {
                return;
            }

            using (var ms = new MemoryStream(data))
            using (var reader = new BinaryReader(ms))
            {
                // Skips the report id byte; after the second byte is read the reader sits at
                // offset 2, where ReadReport starts.
                reader.BaseStream.Position = 1;
                var usb = reader.ReadByte();
                if (usb != (byte)0x00)
                {
                    return;
                }

                DeviceGenericInterface.ReadReport(in reader);
            }
        }
    }
}
