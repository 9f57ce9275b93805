/*
 * Shared framing for input configuration messages: subclasses build their bytes in Serialize,
 * while WriteHeader and ReadHeader move the parameter id, correlation id and profile to and from
 * offsets 2, 3 and 4, never touching bytes 0 and 1.
 */
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.Protocol.Common;
using System.IO;

namespace LibEvremex.Sim_Wheel_One.Protocol.Models
{
    /// <summary>
    /// Generic input configuration message
    /// </summary>
    public abstract class InputConfigurationMessageBase : IBinarySerializable
    {
        /// <summary>
        /// Holds correlation 0 and an inactive profile until a caller or ReadHeader sets them.
        /// </summary>
        public ICorrelationId CorrelationId = new CorrelationId(0);
        public EProfile Profile = EProfile.Inactive;
        public abstract byte ParameterId
        {
            get; set;
        }

        public abstract byte[] Serialize();

        protected void WriteHeader(BinaryWriter writer)
        {
            // Each write seeks to an absolute offset, so the header lands in place whatever the
            // stream position was, and the position ends just after byte 4.
            writer.BaseStream.Position = 2;
            writer.Write(ParameterId);         // Byte 2
            writer.BaseStream.Position = 3;
            writer.Write(CorrelationId.Value); // Byte 3
            writer.BaseStream.Position = 4;
            writer.Write((byte)Profile);       // Byte 4, input profile
        }

        protected void ReadHeader(BinaryReader reader)
        {
            reader.BaseStream.Position = 2;
            ParameterId = reader.ReadByte();           // Byte 2
            reader.BaseStream.Position = 3;
            CorrelationId = new CorrelationId(reader.ReadByte());     // Byte 3
            reader.BaseStream.Position = 4;
            Profile = (EProfile)reader.ReadByte();    // Byte 4, input profile
        }

        public override string ToString()
        {
            return $"{GetType().Name}:{ParameterId} (profile:{Profile}) (cid:{CorrelationId.Value})";
        }
    }
}
