/*
 * Mutable transfer object for a peer as it comes from the protocol layer: address, padded name,
 * signed signal strength, version messages and hardware ID parts. It holds protocol types and does
 * no formatting, comparison or filtering.
 */
using LibEvremex.Sim_Wheel_One.Protocol.Models;

namespace LibEvremex.Sim_Wheel_One.Models
{
	public class PeerInfo
	{
            public bool                       Connected           { get; set; }
            public MacAddress                 Address             { get; set; }
            public PeerName                   Name                { get; set; }
            /// <summary>
            /// sbyte limits the reading to -128..127.
            /// </summary>
            public sbyte                      Rssi                { get; set; }
            public VersionInformationMessage  DeviceVersion       { get; set; }
            public VersionInformationMessage  ProtocolVersion     { get; set; }
            public char                       ProductType         { get; set; }
            /// <summary>
            /// 0xFFFF here means the same unknown product number that Peer and HardwareId check
            /// for.
            /// </summary>
            public ushort                     ProductNumber       { get; set; }
            public byte                       ProductTypeNumber   { get; set; }
            public char                       HardwareRevisionMajor { get; set; }
            public byte                       HardwareRevisionMinor { get; set; }
            public byte                       HardwarePatchLevel  { get; set; }
	}
}
