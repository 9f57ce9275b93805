/*
 * Holds the identity and version data a device reports about itself, parsed from a received binary
 * message and then only read. Read is the only way to build one, because the constructor and every
 * setter are private. It seeks to offset 3, takes a four-byte device version and a three-byte
 * protocol version, and then lets HardwareId read its own bytes from the same reader. Equality and
 * hashing cover all five properties, so two parsed messages compare equal when their contents
 * match.
 */
using System;
using LibEvremex.Sim_Wheel_One.Models;

namespace LibEvremex.Sim_Wheel_One.Protocol.Models
{
    public class DeviceInformationMessage : IEquatable<DeviceInformationMessage>
    {
        private DeviceInformationMessage()
        {
        }

        public VersionInformationMessage DeviceVersion { get; private set; }

        public VersionInformationMessage ProtocolVersion { get; private set; }

        public HardwareId HardwareId { get; private set; }

        public byte DeviceTypeId { get; private set; }

        public byte HardwareBoardId { get; private set; }

        /// <summary>
        /// Value equality over all five properties. The reference check is a shortcut, and
        /// HardwareId goes through object.Equals so that a null on either side compares without
        /// throwing.
        /// </summary>
        public bool Equals(DeviceInformationMessage other)
        {
            if (other == null)
            {
                return false;
            }
            if (this == other)
            {
                return true;
            }
            if (DeviceVersion.Equals(other.DeviceVersion) && ProtocolVersion.Equals(other.ProtocolVersion) && object.Equals(HardwareId, other.HardwareId) && DeviceTypeId == other.DeviceTypeId)
            {
                return HardwareBoardId == other.HardwareBoardId;
            }
            return false;
        }

        public static DeviceInformationMessage Read(in System.IO.BinaryReader reader)
        {
            DeviceInformationMessage deviceInformationMessage = new DeviceInformationMessage();
            // Offsets 0 to 2 are skipped. The device version then occupies bytes 3 to 6 and the
            // protocol version bytes 7 to 9, so HardwareId starts reading at offset 10.
            reader.BaseStream.Position = 3L;
            var value = reader.ReadBytes(4);
            deviceInformationMessage.DeviceVersion = new VersionInformationMessage(in value);
            value = reader.ReadBytes(3);
            deviceInformationMessage.ProtocolVersion = new VersionInformationMessage(in value);
            deviceInformationMessage.HardwareId = new HardwareId(in reader);
            return deviceInformationMessage;
        }

        public override string ToString()
        {
            return $"{GetType().Name}[{DeviceTypeId} device: {DeviceVersion} protocol: {ProtocolVersion} hardware: {HardwareId}]";
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (this == obj)
            {
                return true;
            }
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((DeviceInformationMessage)obj);
        }

        /// <summary>
        /// Combines the same five values as Equals with the multiply-by-397 and XOR pattern, so
        /// equal messages give equal hashes; a null HardwareId contributes 0.
        /// </summary>
        public override int GetHashCode()
        {
            return ((((((DeviceVersion.GetHashCode() * 397) ^ ProtocolVersion.GetHashCode()) * 397) ^ (HardwareId != null ? HardwareId.GetHashCode() : 0)) * 397) ^ DeviceTypeId.GetHashCode()) * 397 ^ HardwareBoardId.GetHashCode();
        }
    }
}
