/*
 * Describes how one digital input is configured and converts it to and from the binary report sent
 * as command 34. A configuration has a primary and a secondary Function, each with its own
 * activation edge, function type, pulse duration and target input. It also has settings shared by
 * both: the layer, the secondary function type and interval, and an input filter time. Serialize
 * and Deserialize use the same byte order, so a message written by one reads back field for field
 * through the other. The header bytes are written directly here rather than through the base class
 * WriteHeader.
 */
using System;
using System.IO;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.Protocol;
using LibEvremex.Sim_Wheel_One.Protocol.Common;

namespace LibEvremex.Sim_Wheel_One.Protocol.Models
{
    public sealed class DigitalInputConfigurationMessage : InputConfigurationMessageBase, IEquatable<DigitalInputConfigurationMessage>
    {
        /// <summary>
        /// One action of the input: which edge triggers it, what kind of function it is, how long a
        /// pulse lasts and which input device type and value it produces. Equality compares all six
        /// fields.
        /// </summary>
        public class Function : IEquatable<Function>
        {
            public byte ActivationEdge;

            public byte InputDeviceType;

            public ushort InputDeviceValue;

            public byte InputFilterTime;

            public ushort PulseDuration;

            public byte Type;

            public bool Equals(Function other)
            {
                if (other == null)
                {
                    return false;
                }
                if (this == other)
                {
                    return true;
                }
                if (Type == other.Type && ActivationEdge == other.ActivationEdge && InputFilterTime == other.InputFilterTime && PulseDuration == other.PulseDuration && InputDeviceType == other.InputDeviceType)
                {
                    return InputDeviceValue == other.InputDeviceValue;
                }
                return false;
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
                return Equals((Function)obj);
            }

            public override int GetHashCode()
            {
                return ((((((Type.GetHashCode() * 397) ^ ActivationEdge.GetHashCode()) * 397) ^ InputFilterTime.GetHashCode()) * 397 ^ PulseDuration.GetHashCode()) * 397 ^ InputDeviceType.GetHashCode()) * 397 ^ InputDeviceValue.GetHashCode();
            }
        }

        public byte InputFilterTime;

        public ELayer Layer;

        /// <summary>
        /// Primary and Secondary are readonly and created with the message, so they are never null
        /// on a constructed message; ReadFunction fills them in place rather than replacing them.
        /// </summary>
        public readonly Function Primary = new Function();

        public ushort SecondaryFunctionInterval;

        public byte SecondaryFunctionType;

        public readonly Function Secondary = new Function();

        /// <summary>
        /// Used by Deserialize, which sets ParameterId from the report itself.
        /// </summary>
        private DigitalInputConfigurationMessage()
        {
        }

        public DigitalInputConfigurationMessage(byte digitalInputId)
        {
            ParameterId = digitalInputId;
        }

        public override byte ParameterId { get; set; }

        public bool Equals(DigitalInputConfigurationMessage other)
        {
            if (other == null)
            {
                return false;
            }
            if (this == other)
            {
                return true;
            }
            // Compares the layer, the secondary settings, the filter time and both Functions;
            // ParameterId, CorrelationId and Profile take no part in equality or in the hash.
            if (Layer == other.Layer && SecondaryFunctionType == other.SecondaryFunctionType && SecondaryFunctionInterval == other.SecondaryFunctionInterval && InputFilterTime == other.InputFilterTime && object.Equals(Primary, other.Primary))
            {
                return object.Equals(Secondary, other.Secondary);
            }
            return false;
        }

        public override byte[] Serialize()
        {
            return ReportHelpers.CreateCommand(34, delegate(BinaryWriter report)
            {
                // Packs the input id into the low six bits and the layer into the top two: id 5
                // with layer value 2 gives 5 | (2 << 6) = 133 (0x85). ParameterId has to stay
                // within 0 to 63 to keep out of the layer bits.
                report.Write((byte)((ParameterId | ((byte)Layer << 6))));
                report.Write(CorrelationId.Value);
                report.Write((byte)Profile);
                report.Write(SecondaryFunctionType);
                // BinaryWriter writes the ushort as two little-endian bytes.
                report.Write(SecondaryFunctionInterval);
                report.Write(InputFilterTime);
                // Primary is written before Secondary, and Deserialize reads them in that same
                // order.
                WriteFunction(report, Primary);
                WriteFunction(report, Secondary);
            });
        }

        public static DigitalInputConfigurationMessage Deserialize(in BinaryReader reader)
        {
            DigitalInputConfigurationMessage message = new DigitalInputConfigurationMessage();
            // Byte layout from offset 2 is: the id and layer byte, the correlation id, the
            // profile, the secondary function type, a two-byte secondary interval, the filter
            // time, then six bytes for each Function.
            reader.BaseStream.Position = 2L;
            byte b = reader.ReadByte();
            // Reverses the packing done in Serialize: 0x85 gives id 0x85 & 0x3F = 5 and layer
            // (0x85 >> 6) & 3 = 2.
            message.ParameterId = (byte)(b & 0x3Fu);
            message.Layer = (ELayer)(byte)((b >> 6) & 3);
            message.CorrelationId = new CorrelationId(reader.ReadByte());
            message.Profile = (EProfile)reader.ReadByte();
            message.SecondaryFunctionType = reader.ReadByte();
            message.SecondaryFunctionInterval = reader.ReadUInt16();
            message.InputFilterTime = reader.ReadByte();
            ReadFunction(reader, message.Primary);
            ReadFunction(reader, message.Secondary);
            return message;
        }

        private static void WriteFunction(BinaryWriter report, Function f)
        {
            // One byte carries both ActivationEdge and Type. ReadFunction takes Type back from the
            // low nibble and ActivationEdge from the high nibble, so each value has to fit in four
            // bits to survive the round trip.
            report.Write(ReportHelpers.CombineNibbles(in f.ActivationEdge, in f.Type));
            // Each Function takes six bytes: the nibble byte, a two-byte pulse duration, the input
            // device type byte and a two-byte input device value.
            report.Write(f.PulseDuration);
            report.Write(f.InputDeviceType);
            report.Write(f.InputDeviceValue);
        }

        private static void ReadFunction(BinaryReader reader, Function function)
        {
            byte value = reader.ReadByte();
            function.Type = ReportHelpers.GetLowNibble(in value);
            function.ActivationEdge = ReportHelpers.GetHighNibble(in value);
            function.PulseDuration = reader.ReadUInt16();
            function.InputDeviceType = reader.ReadByte();
            function.InputDeviceValue = reader.ReadUInt16();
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
            return Equals((DigitalInputConfigurationMessage)obj);
        }

        public override int GetHashCode()
        {
            return (((((Layer.GetHashCode() * 397) ^ SecondaryFunctionType.GetHashCode()) * 397 ^ SecondaryFunctionInterval.GetHashCode()) * 397 ^ InputFilterTime.GetHashCode()) * 397 ^ ((Primary != null) ? Primary.GetHashCode() : 0)) * 397 ^ ((Secondary != null) ? Secondary.GetHashCode() : 0);
        }
    }
}
