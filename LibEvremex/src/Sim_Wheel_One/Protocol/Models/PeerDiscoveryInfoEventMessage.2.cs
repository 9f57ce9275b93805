/*
 * Parses a peer discovery event and holds the latest details for one peer. Deserialize reads from
 * offset 3 a 6-byte MAC address, a 32-byte name, a signed RSSI byte and the 4-byte and 3-byte
 * versions, 46 bytes in all. UpdateFrom refreshes an existing entry from a newer event while
 * keeping its address. Equality and hashing leave RSSI out, so a change in signal strength alone
 * does not alter them.
 */
using System;
using System.IO;
using LibEvremex.Sim_Wheel_One.Protocol.Common;
using LibEvremex.Sim_Wheel_One.Models;

namespace LibEvremex.Sim_Wheel_One.Protocol.Models
{
    public class PeerDiscoveryInfoEventMessage : IEquatable<PeerDiscoveryInfoEventMessage>
    {
        public const byte RSSI_UNKNOWN = 0xFF;

        public MacAddress Address { get; private set; }
        public PeerName Name { get; private set; }
        public sbyte RSSI { get; private set; }

        public VersionInformationMessage DeviceVersion { get; private set; }
        public VersionInformationMessage ProtocolVersion { get; private set; }

        public static PeerDiscoveryInfoEventMessage Deserialize(in BinaryReader reader)
        {
            // Absolute position: bytes 0 to 2 are skipped, so the MAC address occupies offsets 3
            // to 8.
            reader.BaseStream.Position = 3;

            var macAddress = reader.ReadBytes(6);
            var devName = reader.ReadBytes(32);
            var rssi = reader.ReadSByte();
            var deviceVersion = reader.ReadBytes(4);
            var protocolVersion = reader.ReadBytes(3);

            return new PeerDiscoveryInfoEventMessage
            {
                Address = new MacAddress(macAddress),
                Name = new PeerName(devName),
                RSSI = rssi,
                DeviceVersion = new VersionInformationMessage(in deviceVersion),
                ProtocolVersion = new VersionInformationMessage(in protocolVersion)
            };
        }

        /// <summary>
        /// Address is not copied, so the entry keeps its identity; Name and the versions do feed
        /// Equals and GetHashCode, so copying them can change both.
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

        public bool Equals(PeerDiscoveryInfoEventMessage other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // RSSI is deliberately not compared, matching GetHashCode.
            return Address.Equals(other.Address) && Name.Equals(other.Name) && DeviceVersion.Equals(other.DeviceVersion) && ProtocolVersion.Equals(other.ProtocolVersion);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((PeerDiscoveryInfoEventMessage) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Address.GetHashCode();
                hashCode = (hashCode * 397) ^ Name.GetHashCode();
                hashCode = (hashCode * 397) ^ DeviceVersion.GetHashCode();
                hashCode = (hashCode * 397) ^ ProtocolVersion.GetHashCode();
                return hashCode;
            }
        }
    }
}
