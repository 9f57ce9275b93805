/*
 * Describes one peer found during discovery: its MAC address, name, signal strength, and device
 * and protocol versions, decoded from a discovery event. Deserialize reads fixed-size fields from
 * offset 3 and builds the object, and UpdateFrom later refreshes an existing entry from a newer
 * message. Equality and hashing use the address, the name and both versions but not RSSI, so the
 * same peer seen at a different signal strength still compares equal.
 */
using System;
using LibEvremex.Sim_Wheel_One.Models;

namespace LibEvremex.Sim_Wheel_One.Protocol.Models
{
    public class PeerDiscoveryInfoEventMessage : IEquatable<PeerDiscoveryInfoEventMessage>
    {
        public const byte RssiUnknown = byte.MaxValue;

        public MacAddress Address { get; private set; }

        public PeerName Name { get; private set; }

        public sbyte RSSI { get; private set; }

        public VersionInformationMessage DeviceVersion { get; private set; }

        public VersionInformationMessage ProtocolVersion { get; private set; }

        public bool Equals(PeerDiscoveryInfoEventMessage other)
        {
            if (other == null)
            {
                return false;
            }
            if (this == other)
            {
                return true;
            }
            if (Address.Equals(other.Address) && Name.Equals(other.Name) && DeviceVersion.Equals(other.DeviceVersion))
            {
                return ProtocolVersion.Equals(other.ProtocolVersion);
            }
            return false;
        }

        public static PeerDiscoveryInfoEventMessage Deserialize(in System.IO.BinaryReader reader)
        {
            // Field offsets are: address 3 to 8, name 9 to 40, RSSI 41, device version 42 to 45
            // and protocol version 46 to 48.
            reader.BaseStream.Position = 3L;
            var value = reader.ReadBytes(6);
            var value2 = reader.ReadBytes(32);
            // RSSI is read as a signed byte, so a raw 0xC4 becomes -60.
            var value3 = reader.ReadSByte();
            var value4 = reader.ReadBytes(4);
            var value5 = reader.ReadBytes(3);
            return new PeerDiscoveryInfoEventMessage
            {
                Address = new MacAddress(value),
                Name = new PeerName(value2),
                RSSI = value3,
                DeviceVersion = new VersionInformationMessage(in value4),
                ProtocolVersion = new VersionInformationMessage(in value5)
            };
        }

        /// <summary>
        /// Copies every property except Address, so the entry keeps its identity while its name,
        /// signal strength and versions take the newer values.
        /// </summary>
        public void UpdateFrom(PeerDiscoveryInfoEventMessage other)
        {
            Name = other.Name;
            RSSI = other.RSSI;
            DeviceVersion = other.DeviceVersion;
            ProtocolVersion = other.ProtocolVersion;
        }

        public override string ToString()
        {
            return $"'{Name}' ({Address}): {RSSI}";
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
            return Equals((PeerDiscoveryInfoEventMessage)obj);
        }

        public override int GetHashCode()
        {
            return ((((Address.GetHashCode() * 397) ^ Name.GetHashCode()) * 397) ^ DeviceVersion.GetHashCode()) * 397 ^ ProtocolVersion.GetHashCode();
        }
    }
}
