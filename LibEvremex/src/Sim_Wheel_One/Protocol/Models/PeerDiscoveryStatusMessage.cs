/*
 * Decodes a peer discovery status report: a status code and an accompanying value, each a
 * little-endian 16-bit word starting at offset 3.
 */
using System.IO;
using LibEvremex.Sim_Wheel_One.Enum;

namespace LibEvremex.Sim_Wheel_One.Protocol.Models
{
    public class PeerDiscoveryStatusMessage
    {
        public EPeerDiscoveryStatus StatusCode
        {
            get;
            private set;
        }

        public ushort RawStatusCode
        {
            get;
            private set;
        }

        public ushort StatusValue
        {
            get;
            private set;
        }

        public static PeerDiscoveryStatusMessage Deserialize(in BinaryReader reader)
        {
            PeerDiscoveryStatusMessage message = new PeerDiscoveryStatusMessage();
            reader.BaseStream.Position = 3L;
            // The status code is at offsets 3 and 4 and the value at offsets 5 and 6.
            message.RawStatusCode = reader.ReadUInt16();
            message.StatusValue = reader.ReadUInt16();
            try
            {
                // The enum form is a direct cast of the raw word, and RawStatusCode keeps the
                // number as received.
                message.StatusCode = (EPeerDiscoveryStatus)message.RawStatusCode;
            }
            catch
            {
                message.StatusCode = EPeerDiscoveryStatus.Unknown;
            }
            return message;
        }
    }
}
