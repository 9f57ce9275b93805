/*
 * Decodes a peer discovery status from a buffer: a raw code and a value, both little-endian 16-bit
 * words at offsets 3 and 5, with the code also cast to its enum.
 */
using LibEvremex.Sim_Wheel_One.Enum;
using System.IO;

namespace LibEvremex.Sim_Wheel_One.Protocol.Models
{
    public class PeerDiscoveryStatusMessage
    {
        public EPeerDiscoveryStatus StatusCode { get; private set; }
        /// <summary>
        /// Kept beside StatusCode so the undecoded number is always available.
        /// </summary>
        public ushort RawStatusCode { get; private set; }
        public ushort StatusValue { get; private set; }

        public static PeerDiscoveryStatusMessage Deserialize(in BinaryReader reader)
        {
            var m = new PeerDiscoveryStatusMessage();

            reader.BaseStream.Position = 3;
            m.RawStatusCode = reader.ReadUInt16();
            m.StatusValue = reader.ReadUInt16();

            try
            {
                m.StatusCode = (EPeerDiscoveryStatus)m.RawStatusCode;
            }
            catch
            {
                m.StatusCode = EPeerDiscoveryStatus.Unknown;
            }

            return m;
        }
    }
}
