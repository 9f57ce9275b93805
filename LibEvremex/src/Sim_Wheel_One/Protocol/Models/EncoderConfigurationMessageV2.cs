/*
 * Encoder configuration message with the same command id, header and layer flags word as
 * EncoderConfigurationMessageV1. In each layer, though, the increment input is written and read
 * before the decrement input. It inherits the layer fields and header handling and supplies its
 * own Serialize, Deserialize and layer helpers, which differ from the inherited ones only in that
 * order.
 */
using System;
using System.IO;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.Protocol;
using LibEvremex.Sim_Wheel_One.Protocol.Common;

namespace LibEvremex.Sim_Wheel_One.Protocol.Models
{
    public class EncoderConfigurationMessageV2 : EncoderConfigurationMessageV1
    {
        protected EncoderConfigurationMessageV2()
        {
        }

        public EncoderConfigurationMessageV2(EEncoderId encoderId)
            : base(encoderId)
        {
        }

        public override byte[] Serialize()
        {
            // The lambda binds to this class's WriteLayer because the base class WriteLayer is
            // private and not visible here, so the increment-first order is what gets written.
            return ReportHelpers.CreateCommand(35, delegate(BinaryWriter report)
            {
                WriteHeader(report);
                WriteLayer(report, PrimaryLayer);
                WriteLayer(report, FnLayer);
            });
        }

        /// <summary>
        /// Being static, this hides the base Deserialize rather than overriding it, so the caller
        /// chooses the layout by calling it on the matching type.
        /// </summary>
        public static EncoderConfigurationMessageV2 Deserialize(in BinaryReader reader)
        {
            EncoderConfigurationMessageV2 message = new EncoderConfigurationMessageV2();
            message.ReadHeader(reader);
            reader.BaseStream.Position = 5L;
            ReadLayer(reader, message.PrimaryLayer);
            ReadLayer(reader, message.FnLayer);
            return message;
        }

        private static void WriteLayer(BinaryWriter report, Layer layer)
        {
            report.Write((ushort)((layer.Active ? 1 : 0) | ((layer.RateLimitEnabled ? 1 : 0) << 1) | (layer.PulseDuration << 2)));
            // Increment fields come before decrement fields, and ReadLayer below reads them in the
            // same order.
            report.Write(layer.IncrementInputDeviceType);
            report.Write(layer.IncrementInputDeviceValue);
            report.Write(layer.DecrementInputDeviceType);
            report.Write(layer.DecrementInputDeviceValue);
        }

        private static void ReadLayer(BinaryReader reader, Layer layer)
        {
            ushort num = reader.ReadUInt16();
            layer.Active = (num & 1) == 1;
            layer.RateLimitEnabled = (num & 2) == 2;
            layer.PulseDuration = (ushort)((num >> 2) & 0x3FF);
            layer.IncrementInputDeviceType = reader.ReadByte();
            layer.IncrementInputDeviceValue = reader.ReadUInt16();
            layer.DecrementInputDeviceType = reader.ReadByte();
            layer.DecrementInputDeviceValue = reader.ReadUInt16();
        }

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
            if (object.Equals(PrimaryLayer, other.PrimaryLayer))
            {
                return object.Equals(FnLayer, other.FnLayer);
            }
            return false;
        }

        /// <summary>
        /// The exact-type check means that, through Equals(object), this message never equals an
        /// EncoderConfigurationMessageV1 instance, even with identical layers.
        /// </summary>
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
            return ((PrimaryLayer != null) ? PrimaryLayer.GetHashCode() : 0) * 397 ^ ((FnLayer != null) ? FnLayer.GetHashCode() : 0);
        }
    }
}
