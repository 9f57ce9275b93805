/*
 * Parses a device reply that reports the status of an earlier request and names the parameter
 * group and id it refers to. Read is the only way to build one; it seeks to offset 3 and decodes
 * four bytes from there.
 */
namespace LibEvremex.Sim_Wheel_One.Protocol.Models
{
    public class GenericResponseMessage
    {
        private GenericResponseMessage()
        {
        }

        public byte RequestedParameterGroup { get; private set; }

        public byte RequestedParameterId { get; private set; }

        public ushort StatusCode { get; private set; }

        public Enum.EDongleGenericStatusCode GenericStatusCode { get; private set; }

        public bool WasRequest { get; private set; }

        public static GenericResponseMessage Read(in System.IO.BinaryReader reader)
        {
            GenericResponseMessage genericResponseMessage = new GenericResponseMessage();
            reader.BaseStream.Position = 3L;
            byte b = reader.ReadByte();
            // Bit 7 of the first byte is the request flag and the low seven bits are the group:
            // 0x85 gives group 0x05 with WasRequest true.
            genericResponseMessage.RequestedParameterGroup = (byte)(b & 0xFFFFFF7Fu);
            genericResponseMessage.WasRequest = ((uint)b & 0x80u) != 0;
            genericResponseMessage.RequestedParameterId = reader.ReadByte();
            genericResponseMessage.StatusCode = reader.ReadUInt16();
            // The generic status is the low byte of the little-endian status word: bytes 0x03 0x01
            // give StatusCode 0x0103 (259) and a generic code of 3.
            genericResponseMessage.GenericStatusCode = (Enum.EDongleGenericStatusCode)(byte)((uint)genericResponseMessage.StatusCode & 0xFFu);
            return genericResponseMessage;
        }

        public override string ToString()
        {
            return $"<Status: {StatusCode} ({GenericStatusCode}) ({RequestedParameterGroup:X2}:{RequestedParameterId:X2}) WasRequest: {WasRequest}>";
        }
    }
}
