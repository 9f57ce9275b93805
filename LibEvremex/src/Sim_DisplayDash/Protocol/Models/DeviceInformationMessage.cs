/*
 * Parses the device information reply of DisplayDash group 0 into a device firmware version, a
 * protocol version and a hardware id, and gives the result value equality. Instances come only
 * from Read, because the constructor is private and every setter is private.
 */
using System;
using System.IO;

namespace LibEvremex.Sim_DisplayDash.Protocol.Models
{
    public class DeviceInformationMessage
    {
        private DeviceInformationMessage()
        {
            
        }

        public VersionInformationMessage DeviceVersion { get; private set; }
        public VersionInformationMessage ProtocolVersion { get; private set; }
        public HardwareId HardwareId { get; private set; }
        public byte DeviceTypeId { get; private set; }
        public byte HardwareBoardId { get; private set; } 

        public bool Equals(DeviceInformationMessage other)
        {
            if (ReferenceEquals(null, other))
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // HardwareId is compared with object.Equals, and HardwareId does not override Equals.
            // Two messages read from identical bytes are therefore equal only if they share one
            // HardwareId instance.
            return
                DeviceVersion.Equals(other.DeviceVersion) &&
                ProtocolVersion.Equals(other.ProtocolVersion) &&
                Equals(HardwareId, other.HardwareId) &&
                DeviceTypeId == other.DeviceTypeId &&
                HardwareBoardId == other.HardwareBoardId;
        }

        public static DeviceInformationMessage Read(in BinaryReader reader)
        {
            var message = new DeviceInformationMessage();
            // Seeks to byte 3 whatever the reader's position. From there come 4 device version
            // bytes (major, minor, patch, prerelease), 3 protocol version bytes, then the
            // HardwareId. Example: bytes 1,2,3,0 give device version "1.2.3". A short report makes
            // ReadBytes return fewer bytes, and VersionInformationMessage throws when it gets
            // fewer than 3.
            reader.BaseStream.Position = 3;
            var rawDeviceVersion = reader.ReadBytes(4);

            message.DeviceVersion = new VersionInformationMessage(rawDeviceVersion);
            var rawProtocolVersion = reader.ReadBytes(3);
            message.ProtocolVersion = new VersionInformationMessage(rawProtocolVersion);
            // DeviceTypeId and HardwareBoardId are not read, so parsed messages hold 0 for both.
            message.HardwareId = new HardwareId(reader);
            return message;
        }


        public override string ToString()
        {
            return $"{GetType().Name}[{DeviceTypeId} device: {DeviceVersion} protocol: {ProtocolVersion} hardware: {HardwareId}]";
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != this.GetType())
                return false;
            return Equals((DeviceInformationMessage) obj);
        }

        public override int GetHashCode()
        {
            // Unchecked lets the multiply-and-xor combination wrap on overflow instead of
            // throwing.
            unchecked
            {
                var hashCode = DeviceVersion.GetHashCode();
                hashCode = hashCode * 397 ^ ProtocolVersion.GetHashCode();
                hashCode = hashCode * 397 ^
                           (HardwareId != null ? HardwareId.GetHashCode() : 0);
                hashCode = hashCode * 397 ^ DeviceTypeId.GetHashCode();
                hashCode = hashCode * 397 ^ HardwareBoardId.GetHashCode();
                return hashCode;
            }
        }
    }
}
