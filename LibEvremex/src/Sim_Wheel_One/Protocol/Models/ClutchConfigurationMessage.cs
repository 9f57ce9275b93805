/*
 * Carries one clutch's output mapping for two layers, primary and Fn. It is sent as a 0x26
 * command: the base header, then the primary layer block, then the Fn layer block. Each layer
 * block packs two pairs of 4-bit values into single bytes and writes the output scale and both
 * deadzone bounds as 16-bit values. The public constructor takes ParameterId from the clutch id.
 * Deserialize uses the private constructor and fills the two readonly layers in place.
 * PublishRawInput is never written to or read from the wire, so every deserialized instance has it
 * false.
 */
using System;
using System.IO;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.Protocol.Common;

namespace LibEvremex.Sim_Wheel_One.Protocol.Models
{
    public sealed class ClutchConfigurationMessage : InputConfigurationMessageBase, IEquatable<ClutchConfigurationMessage>
    {
        /// <summary>
        /// Both layers are readonly and created here, and no constructor reassigns them. ReadLayer
        /// therefore mutates these instances instead of replacing them, and they are never null
        /// within this class.
        /// </summary>
        public readonly Layer FnLayer = new Layer();
        public readonly Layer PrimaryLayer = new Layer();

        public ClutchConfigurationMessage(
            EClutchId clutchId,
            bool publishRawInput)
        {
            // The clutch id doubles as ParameterId, so the id travels in the header written by
            // WriteHeader.
            ParameterId = (byte) clutchId;
            PublishRawInput = publishRawInput;
        }

        private ClutchConfigurationMessage()
        {
        }

        /// <summary>
        /// This is get-only and set only by the public constructor. Equals and GetHashCode include
        /// it, so a deserialized message never equals one built with publishRawInput true, even
        /// when their bytes match.
        /// </summary>
        public bool PublishRawInput { get; }

        public override byte ParameterId { get; set; }

        public bool Equals(ClutchConfigurationMessage other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this,
                                other)
               )
            {
                return true;
            }

            // The static object.Equals handles nulls and then calls Layer.Equals(object), so the
            // two layers are compared by content, not by reference. ParameterId is not compared.
            return PublishRawInput == other.PublishRawInput && Equals(PrimaryLayer,
                                                                       other.PrimaryLayer
                                                                  ) && Equals(FnLayer,
                                                                         other.FnLayer
                                                                     );
        }

        public override byte[] Serialize()
        {
            return ReportHelpers.CreateCommand(
                (byte) 0x26,
                report =>
                {
                    WriteHeader(report);
                    WriteLayer(in report, in PrimaryLayer);
                    WriteLayer(in report, in FnLayer);
                }
            );
        }

        public static ClutchConfigurationMessage Deserialize(in BinaryReader reader)
        {
            var result = new ClutchConfigurationMessage();
            result.ReadHeader(reader);
            ReadLayer(reader,
                      result.PrimaryLayer
                     );
            ReadLayer(reader,
                      result.FnLayer
                     );

            return result;
        }

        /// <summary>
        /// WriteLayer packs OutputAxis and OutputType into one byte, then writes the scale. Next it
        /// packs DeadzoneTopType and DeadzoneBottomType into one byte, then writes the bottom and
        /// top bounds. ReadLayer takes OutputType and DeadzoneBottomType from the low nibbles, so a
        /// round trip relies on CombineNibbles putting its first argument in the high nibble.
        /// </summary>
        private static void WriteLayer(in BinaryWriter writer, in Layer layer)
        {
            writer.Write(ReportHelpers.CombineNibbles(layer.OutputAxis,
                                                      layer.OutputType
                                                     )
                        );

            writer.Write(layer.OutputScale);

            writer.Write(ReportHelpers.CombineNibbles(layer.DeadzoneTopType,
                                                      layer.DeadzoneBottomType
                                                     )
                        );

            writer.Write(layer.DeadzoneBottom);
            writer.Write(layer.DeadzoneTop);
        }

        /// <summary>
        /// The reads mirror WriteLayer byte for byte: type byte, scale, deadzone type byte, bottom
        /// bound, top bound. Changing the order in one method without the other shifts every later
        /// field.
        /// </summary>
        private static void ReadLayer(BinaryReader reader, Layer layer)
        {
            var type = reader.ReadByte();
            layer.OutputType = ReportHelpers.GetLowNibble(in type);
            layer.OutputAxis = ReportHelpers.GetHighNibble(in type);

            layer.OutputScale = reader.ReadUInt16();

            var deadzoneType = reader.ReadByte();
            layer.DeadzoneBottomType = ReportHelpers.GetLowNibble(in deadzoneType);
            layer.DeadzoneTopType = ReportHelpers.GetHighNibble(in deadzoneType);

            layer.DeadzoneBottom = reader.ReadUInt16();
            layer.DeadzoneTop = reader.ReadUInt16();
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this,
                                obj)
               )
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((ClutchConfigurationMessage) obj);
        }

        /// <summary>
        /// The output appends each layer's own ToString to the base text, labelling the primary
        /// layer "Main".
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "{0} [Main:{1}] [Fn:{2}]",
                base.ToString(),
                PrimaryLayer,
                FnLayer
            );
        }

        public override int GetHashCode()
        {
            unchecked
            {

                // The null checks guard each layer before hashing. Because both fields are
                // readonly and always set, the 0 branch is never taken here.
                return (PublishRawInput.GetHashCode() * 397 ^ (PrimaryLayer is null
                                   ? 0
                                   : PrimaryLayer.GetHashCode())
                    )
                      * 397
                      ^ (FnLayer is null
                             ? 0
                             : FnLayer.GetHashCode()
                        );
            }
        }

        /// <summary>
        /// Holds one layer's settings. The three byte fields travel as 4-bit halves of shared
        /// bytes, and the three ushort fields travel as full 16-bit values.
        /// </summary>
        public class Layer : IEquatable<Layer>
        {
            public ushort DeadzoneBottom;
            public byte DeadzoneBottomType;
            public ushort DeadzoneTop;
            public byte DeadzoneTopType;
            public byte OutputAxis;
            public ushort OutputScale;
            public byte OutputType;

            public bool Equals(Layer other)
            {
                if (other is null)
                {
                    return false;
                }

                if (ReferenceEquals(this,
                                    other)
                   )
                {
                    return true;
                }

                // Every field takes part, including both deadzone types, which ToString leaves
                // out.
                return OutputType == other.OutputType && OutputAxis == other.OutputAxis
                    && OutputScale == other.OutputScale
                    && DeadzoneBottomType == other.DeadzoneBottomType && DeadzoneTopType == other.DeadzoneTopType
                    && DeadzoneBottom == other.DeadzoneBottom && DeadzoneTop == other.DeadzoneTop;
            }

            public override bool Equals(object obj)
            {
                if (obj is null)
                {
                    return false;
                }

                if (ReferenceEquals(this,
                                    obj)
                   )
                {
                    return true;
                }

                if (obj.GetType() != GetType())
                {
                    return false;
                }

                return Equals((Layer) obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {

                    // This uses the same multiply-by-397-and-XOR chain as the outer class, over
                    // the seven fields in the order Equals compares them.
                    return ((((((OutputType.GetHashCode() * 397 ^ OutputAxis.GetHashCode()) * 397
                                   ^ OutputScale.GetHashCode()) * 397)
                               ^ DeadzoneBottomType.GetHashCode()) * 397 ^ DeadzoneTopType.GetHashCode()) * 397
                             ^ DeadzoneBottom.GetHashCode()) * 397
                          ^ DeadzoneTop.GetHashCode();
                }
            }

            public override string ToString()
            {
                // OutputType is shown through the EClutchOutputType enum, and the bottom and top
                // deadzones are labelled "0:" and "100:". The deadzone types are not shown.
                return string.Format(
                    "{0} (axis {1}) (0: {2} 100: {3} scale: {4})",
                    (EClutchOutputType) OutputType,
                    OutputAxis,
                    DeadzoneBottom,
                    DeadzoneTop,
                    OutputScale
                );
            }
        }
    }
}
