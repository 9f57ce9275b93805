/*
 * Describes the configuration of one encoder as two layers, a primary one and an Fn one, and
 * converts it to and from the binary report sent as command 35. Each Layer holds an active flag, a
 * rate-limit flag, a pulse duration, and the input device type and value produced for each turn
 * direction. The base class header fills offsets 2 to 4 with the parameter id, correlation id and
 * profile. Each layer then takes eight bytes, primary first, so the primary layer sits at offsets
 * 5 to 12 and the Fn layer at 13 to 20.
 */
using System;
using System.IO;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.Protocol;
using LibEvremex.Sim_Wheel_One.Protocol.Common;

namespace LibEvremex.Sim_Wheel_One.Protocol.Models
{
    public class EncoderConfigurationMessageV1 : InputConfigurationMessageBase, IEquatable<EncoderConfigurationMessageV1>
    {
        /// <summary>
        /// Settings for one layer of the encoder; Equals and GetHashCode cover all seven fields.
        /// </summary>
        public class Layer : IEquatable<Layer>
        {
            public bool Active;

            public byte DecrementInputDeviceType;

            public ushort DecrementInputDeviceValue;

            public byte IncrementInputDeviceType;

            public ushort IncrementInputDeviceValue;

            public ushort PulseDuration;

            public bool RateLimitEnabled;

            public bool Equals(Layer other)
            {
                if (other == null)
                {
                    return false;
                }
                if (this == other)
                {
                    return true;
                }
                if (Active == other.Active && RateLimitEnabled == other.RateLimitEnabled && PulseDuration == other.PulseDuration && IncrementInputDeviceType == other.IncrementInputDeviceType && IncrementInputDeviceValue == other.IncrementInputDeviceValue && DecrementInputDeviceType == other.DecrementInputDeviceType)
                {
                    return DecrementInputDeviceValue == other.DecrementInputDeviceValue;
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
                return Equals((Layer)obj);
            }

            public override int GetHashCode()
            {
                return (((((((Active.GetHashCode() * 397) ^ RateLimitEnabled.GetHashCode()) * 397) ^ PulseDuration.GetHashCode()) * 397 ^ IncrementInputDeviceType.GetHashCode()) * 397 ^ IncrementInputDeviceValue.GetHashCode()) * 397 ^ DecrementInputDeviceType.GetHashCode()) * 397 ^ DecrementInputDeviceValue.GetHashCode();
            }
        }

        /// <summary>
        /// Both layers are readonly and created with the message, so ReadLayer fills them in place
        /// and they are never null on a constructed message.
        /// </summary>
        public readonly Layer FnLayer = new Layer();

        public readonly Layer PrimaryLayer = new Layer();

        /// <summary>
        /// Protected so that Deserialize and subclasses can create an empty message before the
        /// header is read.
        /// </summary>
        protected EncoderConfigurationMessageV1()
        {
        }

        public EncoderConfigurationMessageV1(EEncoderId encoderId)
        {
            ParameterId = (byte)encoderId;
        }

        public override byte ParameterId { get; set; }

        public bool Equals(EncoderConfigurationMessageV1 other)
        {
            if (other == null)
            {
                return false;
            }
            if (this == other)
            {
                return true;
            }
            // Equality depends only on the two layers, so messages for different encoders or
            // profiles compare equal when their layer settings match.
            if (object.Equals(PrimaryLayer, other.PrimaryLayer))
            {
                return object.Equals(FnLayer, other.FnLayer);
            }
            return false;
        }

        public override byte[] Serialize()
        {
            return ReportHelpers.CreateCommand(35, delegate(BinaryWriter report)
            {
                WriteHeader(report);
                WriteLayer(report, PrimaryLayer);
                WriteLayer(report, FnLayer);
            });
        }

        public static EncoderConfigurationMessageV1 Deserialize(in BinaryReader reader)
        {
            EncoderConfigurationMessageV1 message = new EncoderConfigurationMessageV1();
            message.ReadHeader(reader);
            // ReadHeader already leaves the reader at offset 5; setting the position again marks
            // where the layer data starts.
            reader.BaseStream.Position = 5L;
            ReadLayer(reader, message.PrimaryLayer);
            ReadLayer(reader, message.FnLayer);
            return message;
        }

        private static void WriteLayer(BinaryWriter report, Layer layer)
        {
            // The first two bytes pack the flags and the duration: bit 0 is Active, bit 1 is
            // RateLimitEnabled, and bits 2 and up hold PulseDuration. Active with rate limiting
            // off and a duration of 50 gives 1 | 0 | (50 << 2) = 201 (0x00C9).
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
            ushort num = reader.ReadUInt16();
            layer.Active = (num & 1) == 1;
            layer.RateLimitEnabled = (num & 2) == 2;
            // Unpacks the same word: 201 gives Active from 201 & 1 = 1, RateLimitEnabled from 201
            // & 2 = 0, and PulseDuration (201 >> 2) & 0x3FF = 50. Only ten bits are kept, so
            // durations from 0 to 1023 read back unchanged.
            layer.PulseDuration = (ushort)((num >> 2) & 0x3FF);
            layer.DecrementInputDeviceType = reader.ReadByte();
            layer.DecrementInputDeviceValue = reader.ReadUInt16();
            layer.IncrementInputDeviceType = reader.ReadByte();
            layer.IncrementInputDeviceValue = reader.ReadUInt16();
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
            return Equals((EncoderConfigurationMessageV1)obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same two layers that Equals compares, primary first.
            return ((PrimaryLayer != null) ? PrimaryLayer.GetHashCode() : 0) * 397 ^ ((FnLayer != null) ? FnLayer.GetHashCode() : 0);
        }
    }
}
