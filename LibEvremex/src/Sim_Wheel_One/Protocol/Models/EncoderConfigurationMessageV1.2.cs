/*
 * Holds the two layer settings of one encoder, a primary layer and an Fn layer, and converts them
 * to and from command 35. Serialize writes the base header through WriteHeader and then each
 * layer. Deserialize calls ReadHeader, jumps to offset 5 and reads the layers in the same order.
 * Each layer takes 8 bytes: a 16-bit state word packing two flags and a pulse duration, followed
 * by the decrement and then increment input device type and value. Equality compares only the two
 * layers.
 */
using System;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.Protocol.Common;

namespace LibEvremex.Sim_Wheel_One.Protocol.Models
{
    public class EncoderConfigurationMessageV1 : InputConfigurationMessageBase, IEquatable<EncoderConfigurationMessageV1>
    {
        public override byte ParameterId { get; set; }

        /// <summary>
        /// Readonly references that ReadLayer fills in place; the primary layer is always written
        /// and read before the Fn layer.
        /// </summary>
        public readonly Layer PrimaryLayer = new Layer();
        public readonly Layer FnLayer = new Layer();

        /// <summary>
        /// Protected so that Deserialize and the V2 subclass can create an instance without an
        /// encoder id.
        /// </summary>
        protected EncoderConfigurationMessageV1() { }

        public EncoderConfigurationMessageV1(EEncoderId encoderId)
        {
            ParameterId = (byte)encoderId;
        }

        public override byte[] Serialize()
        {
            return DongleInterface.CreateCommand((byte) 35, report =>
            {
                WriteHeader(report);
                WriteLayer(report, PrimaryLayer);
                WriteLayer(report, FnLayer);
            });
        }

        public static EncoderConfigurationMessageV1 Deserialize(in BinaryReader reader)
        {
            var message = new EncoderConfigurationMessageV1();
            message.ReadHeader(reader);

            // Absolute position: the layers start at offset 5 however many bytes ReadHeader
            // consumed.
            reader.BaseStream.Position = 5;

            ReadLayer(reader, message.PrimaryLayer);
            ReadLayer(reader, message.FnLayer);
            return message;
        }

        private static void WriteLayer(BinaryWriter report, Layer layer)
        {
            // Bit 0 holds Active, bit 1 RateLimitEnabled and bits 2 and up PulseDuration; for
            // example, active with no rate limit and a duration of 50 gives 1 | 0 | 200 = 201. The
            // cast to ushort keeps only the low 16 bits.
            report.Write((ushort)((layer.Active ? 1 : 0) | ((layer.RateLimitEnabled ? 1 : 0) << 1) | (layer.PulseDuration << 2)));
            // Version 1 puts the decrement input first, as ReadLayer reads it and
            // SteerConfigurationInterfaceV1 sends it.
            report.Write(layer.DecrementInputDeviceType);
            report.Write(layer.DecrementInputDeviceValue);
            report.Write(layer.IncrementInputDeviceType);
            report.Write(layer.IncrementInputDeviceValue);
        }

        private static void ReadLayer(BinaryReader reader, Layer layer)
        {
            var stateCompressed = reader.ReadUInt16();
            layer.Active = (stateCompressed & 1) == 1;
            layer.RateLimitEnabled = (stateCompressed & (1 << 1)) == (1 << 1);
            // Ten bits are kept, so durations from 0 to 1023 round-trip: 201 >> 2 gives back 50,
            // while 1024 is written as 4096 and read back as 0.
            layer.PulseDuration = (ushort) ((stateCompressed >> 2) & 0b1111111111);
            layer.DecrementInputDeviceType = reader.ReadByte();
            layer.DecrementInputDeviceValue = reader.ReadUInt16();
            layer.IncrementInputDeviceType = reader.ReadByte();
            layer.IncrementInputDeviceValue = reader.ReadUInt16();
        }

        public bool Equals(EncoderConfigurationMessageV1 other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Only the layers count; ParameterId and the header fields are left out.
            return Equals(PrimaryLayer, other.PrimaryLayer) && Equals(FnLayer, other.FnLayer);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((EncoderConfigurationMessageV1) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets the multiplication wrap on overflow instead of throwing.
                return ((PrimaryLayer != null ? PrimaryLayer.GetHashCode() : 0) * 397) ^ (FnLayer != null ? FnLayer.GetHashCode() : 0);
            }
        }

        /// <summary>
        /// Settings of one encoder layer; the field order here is not the wire order, which
        /// WriteLayer and ReadLayer fix.
        /// </summary>
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        public class Layer : IEquatable<Layer>
        {
            public bool Active, RateLimitEnabled;
            public ushort PulseDuration;
            public byte IncrementInputDeviceType;
            public ushort IncrementInputDeviceValue;
            public byte DecrementInputDeviceType;
            public ushort DecrementInputDeviceValue;

            public bool Equals(Layer other)
            {
                if (ReferenceEquals(null, other)) return false;
                if (ReferenceEquals(this, other)) return true;
                return Active == other.Active && RateLimitEnabled == other.RateLimitEnabled && PulseDuration == other.PulseDuration && IncrementInputDeviceType == other.IncrementInputDeviceType && IncrementInputDeviceValue == other.IncrementInputDeviceValue && DecrementInputDeviceType == other.DecrementInputDeviceType && DecrementInputDeviceValue == other.DecrementInputDeviceValue;
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != GetType()) return false;
                return Equals((Layer) obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    var hashCode = Active.GetHashCode();
                    hashCode = (hashCode * 397) ^ RateLimitEnabled.GetHashCode();
                    hashCode = (hashCode * 397) ^ PulseDuration.GetHashCode();
                    hashCode = (hashCode * 397) ^ IncrementInputDeviceType.GetHashCode();
                    hashCode = (hashCode * 397) ^ IncrementInputDeviceValue.GetHashCode();
                    hashCode = (hashCode * 397) ^ DecrementInputDeviceType.GetHashCode();
                    hashCode = (hashCode * 397) ^ DecrementInputDeviceValue.GetHashCode();
                    return hashCode;
                }
            }
        }
    }
}
