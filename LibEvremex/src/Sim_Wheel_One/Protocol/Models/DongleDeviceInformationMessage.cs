/*
 * Parses the dongle's device information reply from a received report. Read skips to offset 3 and
 * takes a 4-byte device version and then a 3-byte protocol version, each wrapped in
 * VersionInformationMessage. HardwareId then reads its own bytes from the same reader, so the
 * order of these three steps fixes the byte layout. Equality and hashing combine the versions,
 * hardware id, device type id and board id.
 */
using System;
using System.IO;
using LibEvremex.Sim_Wheel_One.Protocol.Common;
using LibEvremex.Sim_Wheel_One.Models;

namespace LibEvremex.Sim_Wheel_One.Protocol.Models
{
    public class DongleDeviceInformationMessage : IEquatable<DongleDeviceInformationMessage>
    {
        /// <summary>
        /// Instances come only from Read, and the private setters keep the properties from changing
        /// after parsing.
        /// </summary>
        private DongleDeviceInformationMessage() { }

        public VersionInformationMessage DeviceVersion { get; private set; }
        public VersionInformationMessage ProtocolVersion { get; private set; }
        public HardwareId HardwareId { get; private set; }
        public byte DeviceTypeId { get; private set; }
        public byte HardwareBoardId { get; private set; }

        public static DongleDeviceInformationMessage Read(in BinaryReader reader)
        {
            var message = new DongleDeviceInformationMessage();
            // Absolute position: bytes 0 to 2 are skipped, so the device version sits at offsets 3
            // to 6 and the protocol version at 7 to 9.
            reader.BaseStream.Position = 3;

            // ReadBytes returns a shorter array, without throwing, if the stream ends early.
            var version = reader.ReadBytes(4);
            message.DeviceVersion = new VersionInformationMessage(in version);

            version = reader.ReadBytes(3);
            message.ProtocolVersion = new VersionInformationMessage(in version);

            // HardwareId continues reading at offset 10, right after the protocol version.
            message.HardwareId = new HardwareId(in reader);

            return message;
        }

        public override string ToString()
        {
            return $"{GetType().Name}[{DeviceTypeId} device: {DeviceVersion} protocol: {ProtocolVersion} hardware: {HardwareId}]";
        }

        public bool Equals(DongleDeviceInformationMessage other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return DeviceVersion.Equals(other.DeviceVersion) && ProtocolVersion.Equals(other.ProtocolVersion) && Equals(HardwareId, other.HardwareId) && DeviceTypeId == other.DeviceTypeId && HardwareBoardId == other.HardwareBoardId;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((DongleDeviceInformationMessage) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = DeviceVersion.GetHashCode();
                hashCode = (hashCode * 397) ^ ProtocolVersion.GetHashCode();
                hashCode = (hashCode * 397) ^ (HardwareId != null ? HardwareId.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ DeviceTypeId.GetHashCode();
                hashCode = (hashCode * 397) ^ HardwareBoardId.GetHashCode();
                return hashCode;
            }
        }
    }
}
