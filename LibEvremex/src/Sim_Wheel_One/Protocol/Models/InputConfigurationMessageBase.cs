/*
 * Shared base for input configuration messages, holding the correlation id, profile and abstract
 * parameter id that each concrete message sends. WriteHeader and ReadHeader place those three
 * values at the fixed offsets 2, 3 and 4 and leave the stream at offset 5, where subclasses
 * continue with their own fields.
 */
using System.IO;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.Protocol.Common;

namespace LibEvremex.Sim_Wheel_One.Protocol.Models
{
    public abstract class InputConfigurationMessageBase : IBinarySerializable
    {
        /// <summary>
        /// Defaults are correlation id 0 and EProfile.Inactive, so a message that never sets them
        /// still writes a full header.
        /// </summary>
        public ICorrelationId CorrelationId = new CorrelationId(0);

        public abstract byte ParameterId { get; set; }

        public EProfile Profile = EProfile.Inactive;

        public abstract byte[] Serialize();

        protected void WriteHeader(BinaryWriter writer)
        {
            // Each write first seeks to its offset, so the header lands at bytes 2 to 4 wherever
            // the writer was; offsets 0 and 1 are not touched here.
            writer.BaseStream.Position = 2L;
            writer.Write(ParameterId);
            writer.BaseStream.Position = 3L;
            writer.Write(CorrelationId.Value);
            writer.BaseStream.Position = 4L;
            writer.Write((byte)Profile);
        }

        protected void ReadHeader(BinaryReader reader)
        {
            reader.BaseStream.Position = 2L;
            ParameterId = reader.ReadByte();
            reader.BaseStream.Position = 3L;
            CorrelationId = new CorrelationId(reader.ReadByte());
            reader.BaseStream.Position = 4L;
            Profile = (EProfile)reader.ReadByte();
        }

        public override string ToString()
        {
            return $"{GetType().Name}:{ParameterId} (profile:{Profile}) (cid:{CorrelationId.Value})";
        }
    }
}
