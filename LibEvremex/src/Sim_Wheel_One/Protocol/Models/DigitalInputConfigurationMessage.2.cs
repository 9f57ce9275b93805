/*
 * Builds and parses the configuration record of one digital input. Serialize passes a writer
 * callback to DongleInterface.CreateCommand under command 34. Deserialize reads the same fields
 * back, in the same order, from offset 2 of a received report: a key byte packing input id and
 * layer, correlation id, profile, secondary function type, a 16-bit secondary interval and filter
 * time. The Primary and Secondary function records follow, handled by the shared WriteFunction and
 * ReadFunction helpers. Equality and hashing cover layer, secondary settings, filter time and both
 * functions, but not ParameterId, Profile or CorrelationId.
 */
using System;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.Protocol.Common;

namespace LibEvremex.Sim_Wheel_One.Protocol.Models
{
    public sealed class DigitalInputConfigurationMessage : InputConfigurationMessageBase, IEquatable<DigitalInputConfigurationMessage>
    {
        public override byte ParameterId { get; set; }

        /// <summary>
        /// Readonly, so the references never change; ReadFunction fills these instances in place
        /// during Deserialize.
        /// </summary>
        public readonly Function Primary = new Function();
        public readonly Function Secondary = new Function();

        public ELayer Layer;
        public byte SecondaryFunctionType;
        public ushort SecondaryFunctionInterval;
        public byte InputFilterTime;

        /// <summary>
        /// Used by Deserialize, which sets ParameterId from the key byte rather than from a
        /// constructor argument.
        /// </summary>
        private DigitalInputConfigurationMessage() { }

        public DigitalInputConfigurationMessage(byte digitalInputId)
        {
            ParameterId = digitalInputId;
        }

        public override byte[] Serialize()
        {
            return DongleInterface.CreateCommand((byte) 34, report =>
            {
                // The input id takes the low 6 bits and the layer the top 2, so ParameterId must
                // stay below 64 or its upper bits merge into the layer field; for example, id 5
                // with layer 2 gives 5 | 128 = 133.
                report.Write((byte) (ParameterId | ((byte) Layer << 6)));
                report.Write(CorrelationId.Value);
                report.Write((byte) Profile);
                report.Write(SecondaryFunctionType);
                report.Write(SecondaryFunctionInterval);
                report.Write(InputFilterTime);

                WriteFunction(report, Primary);
                WriteFunction(report, Secondary);
            });
        }

        public static DigitalInputConfigurationMessage Deserialize(in BinaryReader reader)
        {
            var message = new DigitalInputConfigurationMessage();
            // Sets an absolute position, so the reader must wrap the whole report with the key
            // byte at offset 2, whatever the stream position was before.
            reader.BaseStream.Position = 2;

            var key = reader.ReadByte();
            // Reverses the packing in Serialize: 133 & 63 gives id 5, and (133 >> 6) & 3 gives
            // layer 2.
            message.ParameterId = (byte) (key & 0b00111111);
            message.Layer = (ELayer) ((key >> 6) & 0b00000011);
            message.CorrelationId = new CorrelationId(reader.ReadByte());
            message.Profile = (EProfile) reader.ReadByte();
            message.SecondaryFunctionType = reader.ReadByte();
            // BinaryReader reads little-endian, which matches the BinaryWriter.Write(ushort) call
            // in Serialize.
            message.SecondaryFunctionInterval = reader.ReadUInt16();
            message.InputFilterTime = reader.ReadByte();

            // Primary must be read before Secondary to match the write order; each function record
            // takes 6 bytes.
            ReadFunction(reader, message.Primary);
            ReadFunction(reader, message.Secondary);

            return message;
        }

        private static void WriteFunction(BinaryWriter report, Function f)
        {
            // One byte holds both edge and type. ReadFunction takes Type from the low nibble and
            // ActivationEdge from the high one, so each is read back as a value from 0 to 15.
            report.Write(DongleInterface.CombineNibbles(in f.ActivationEdge, in f.Type));
            report.Write(f.PulseDuration);
            report.Write(f.InputDeviceType);
            report.Write(f.InputDeviceValue);
        }

        private static void ReadFunction(BinaryReader reader, Function function)
        {
            var typeEdge = reader.ReadByte();
            function.Type = DongleInterface.GetLowNibble(typeEdge);
            function.ActivationEdge = DongleInterface.GetHighNibble(typeEdge);
            function.PulseDuration = reader.ReadUInt16();
            function.InputDeviceType = reader.ReadByte();
            function.InputDeviceValue = reader.ReadUInt16();
        }

        public bool Equals(DigitalInputConfigurationMessage other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // ParameterId, Profile and CorrelationId are left out, so messages for two different
            // inputs with the same settings compare equal.
            return Layer == other.Layer && SecondaryFunctionType == other.SecondaryFunctionType && SecondaryFunctionInterval == other.SecondaryFunctionInterval && InputFilterTime == other.InputFilterTime && Equals(Primary, other.Primary) && Equals(Secondary, other.Secondary);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((DigitalInputConfigurationMessage) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Hashes the same fields that Equals compares, mixing them by multiplying by 397
                // and XOR-ing; unchecked lets the products wrap instead of throwing.
                var hashCode = Layer.GetHashCode();
                hashCode = (hashCode * 397) ^ SecondaryFunctionType.GetHashCode();
                hashCode = (hashCode * 397) ^ SecondaryFunctionInterval.GetHashCode();
                hashCode = (hashCode * 397) ^ InputFilterTime.GetHashCode();
                hashCode = (hashCode * 397) ^ (Primary != null ? Primary.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Secondary != null ? Secondary.GetHashCode() : 0);
                return hashCode;
            }
        }

        /// <summary>
        /// Holds the settings of one function slot, which WriteFunction puts on the wire as a
        /// type/edge byte, pulse duration, device type and device value.
        /// </summary>
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        public class Function : IEquatable<Function>
        {
            public byte Type, ActivationEdge, InputFilterTime;
            public ushort PulseDuration;
            public byte InputDeviceType;
            public ushort InputDeviceValue;

            public bool Equals(Function other)
            {
                if (ReferenceEquals(null, other)) return false;
                if (ReferenceEquals(this, other)) return true;
                return Type == other.Type && ActivationEdge == other.ActivationEdge && InputFilterTime == other.InputFilterTime && PulseDuration == other.PulseDuration && InputDeviceType == other.InputDeviceType && InputDeviceValue == other.InputDeviceValue;
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != GetType()) return false;
                return Equals((Function) obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    var hashCode = Type.GetHashCode();
                    hashCode = (hashCode * 397) ^ ActivationEdge.GetHashCode();
                    hashCode = (hashCode * 397) ^ InputFilterTime.GetHashCode();
                    hashCode = (hashCode * 397) ^ PulseDuration.GetHashCode();
                    hashCode = (hashCode * 397) ^ InputDeviceType.GetHashCode();
                    hashCode = (hashCode * 397) ^ InputDeviceValue.GetHashCode();
                    return hashCode;
                }
            }
        }
    }
}
