/*
 * Decodes a reply to a parameter command, splitting a flagged group byte and a status word into
 * properties for logging.
 */
using System.IO;
using LibEvremex.Sim_Wheel_One.Enum;

namespace LibEvremex.Sim_Wheel_One.Protocol.Models
{
    /// <summary>
    /// Generic command response
    /// </summary>
    public class GenericResponseMessage
    {
        public byte RequestedParameterGroup { get; private set; }
        public byte RequestedParameterId { get; private set; }
        public ushort StatusCode { get; private set; }
        public EDongleGenericStatusCode GenericStatusCode { get; private set; }
        public bool WasRequest { get; private set; }
        private GenericResponseMessage()
        {
        }
        public static GenericResponseMessage Read(in BinaryReader reader)
        {
            var m = new GenericResponseMessage();
            // Absolute offset 3 skips bytes 0 to 2, so the stream must be seekable and hold at
            // least 7 bytes.
            reader.BaseStream.Position = 3;
            var responseGroup = reader.ReadByte();

            // Bit 7 flags a request and bits 0 to 6 hold the group: 0x85 gives group 0x05 with
            // WasRequest true.
            m.RequestedParameterGroup = (byte)(responseGroup & ~(1 << 7));
            m.WasRequest = (responseGroup & (1 << 7)) > 0;
            m.RequestedParameterId = reader.ReadByte();
            m.StatusCode = reader.ReadUInt16();
            // Only the status word's low byte maps to the enum, so 0x0102 yields 0x02.
            m.GenericStatusCode = (EDongleGenericStatusCode)(byte)(m.StatusCode & (byte)255);
            
            return m;
        }

        public override string ToString()
        {
            return $"<Status: {StatusCode} ({GenericStatusCode}) ({RequestedParameterGroup:X2}:{RequestedParameterId:X2}) WasRequest: {WasRequest}>";
        }
    }
}
