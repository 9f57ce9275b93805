/*
 * Handles protocol group 0 of the DisplayDash. Outgoing requests and commands are built by Helpers
 * and sent through the controller. Incoming reports are dispatched by the message id at byte 2.
 * Only a DeviceInfo reply is parsed, and it updates the DeviceInfo observable; every other id only
 * dumps the raw report to the log. Nothing in this class changes ProfileId or DeviceStatus after
 * construction.
 */
using System;
using LibEvremex.Framework;
using LibEvremex.Sim_DisplayDash.Protocol.Models;

namespace LibEvremex.Sim_DisplayDash.Protocol.Groups
{
    public class DeviceInfoGroup
    {
        private const byte GroupId = 0;

        /// <summary>
        /// Each id serves both for the outgoing request or command and for the matching incoming
        /// report.
        /// </summary>
        public enum Messages : byte
        {
            DeviceStatus = 0x0,
            DeviceInfo = 0x1,
            Reboot = 0x2,
            Guid = 0x3,
        }

        /// <summary>
        /// The single payload byte of a Reboot command.
        /// </summary>
        public enum RebootCommand : byte
        {
            RebootWithoutWaiting = 0x0,
            RebootIntoBootloader = 0x1,
        }
        private readonly SimDisplayDashController _controller;

        public ObservableValue<Guid> ProfileId { get; }
        public ObservableValue<DeviceInformationMessage> DeviceInfo { get; }
        public ObservableValue<DeviceStatus> DeviceStatus { get; }

        public DeviceInfoGroup(SimDisplayDashController controller)
        {
            _controller = controller;
            ProfileId = new ObservableValue<Guid>(Guid.Empty);
            DeviceInfo = new ObservableValue<DeviceInformationMessage>();
            DeviceStatus = new ObservableValue<DeviceStatus>();
        }


        public void ReadReport(byte[] report)
        {
            Helpers.Read(in report, reader =>
            {
                // The message id sits at byte 2. A value outside Messages falls to the default
                // branch and is only logged.
                reader.BaseStream.Position = 2;
                var messageId = reader.ReadByte();
                string logMessage;
                switch ((Messages)messageId)
                {
                    case Messages.DeviceStatus:
                        logMessage = "DisplayDash.DeviceInfo.DeviceStatus";
                        Helpers.DumpRawReport(logMessage, report);
                        break;
                    case Messages.DeviceInfo:
                        // Read seeks to byte 3 on its own, so it does not depend on where this
                        // reader stopped.
                        var deviceInfo = DeviceInformationMessage.Read(in reader);
                        DeviceInfo.Update(deviceInfo);
                        logMessage = "DisplayDash.DeviceInfo.DeviceInfo";
                        Helpers.DumpRawReport(logMessage, report);
                        break;
                    case Messages.Reboot:
                        logMessage = "DisplayDash.DeviceInfo.Reboot";
                        Helpers.DumpRawReport(logMessage, report);
                        break;
                    case Messages.Guid:
                        logMessage = "DisplayDash.DeviceInfo.Guid";
                        Helpers.DumpRawReport(logMessage, report);
                        break;
                    default:
                        logMessage = "DisplayDash.DeviceInfo.UNKNOWN";
                        Helpers.DumpRawReport(logMessage, report);
                        break;
                }
            });
        }

        public void RequestDeviceStatus()
        {
            var request = Helpers.CreateRequest(GroupId, (byte) Messages.DeviceStatus);
            _controller.SendReport(request);
        }

        public void RequestDeviceInformation()
        {
            var request = Helpers.CreateRequest(GroupId, (byte) Messages.DeviceInfo);
            _controller.SendReport(request);
        }

        public void Reboot()
        {
            var request = Helpers.CreateCommand(GroupId, (byte) Messages.Reboot, payload =>
            {
                payload.Write((byte) RebootCommand.RebootWithoutWaiting);
            });

            _controller.SendReport(request);
        }

        /// <summary>
        /// The same command as Reboot but with payload 1. The outgoing report is also dumped to the
        /// log before it is sent.
        /// </summary>
        public void RebootIntoBootloader()
        {
            var request = Helpers.CreateCommand(GroupId, (byte) Messages.Reboot, payload =>
            {
                payload.Write((byte) RebootCommand.RebootIntoBootloader);
            });
            var message = "Reboot Into Bootloader";
            Helpers.DumpRawReport(message, request);
            _controller.SendReport(request);
        }

        public void SetProfileId(Guid guid)
        {
            var request = Helpers.CreateCommand(GroupId, (byte) Messages.Guid, payload =>
            {
                // Guid.ToByteArray gives 16 bytes with its first three fields little-endian, so
                // the device receives that byte order and not the order of the string form.
                payload.Write(guid.ToByteArray());
            });

            _controller.SendReport(request);
        }

        public void RequestProfileId()
        {
            var request = Helpers.CreateRequest(GroupId, (byte) Messages.Guid);
            _controller.SendReport(request);
        }
    }
}
