/*
 * Sends the same encoder message as version 1, under the same command 35 with the same header and
 * the same offset-5 start for the layers. The difference is that each layer writes and reads the
 * increment input before the decrement input. Serialize and Deserialize call this class's own
 * private WriteLayer and ReadLayer, because the version 1 helpers are private and out of reach.
 */
using System.IO;
using System.Diagnostics.CodeAnalysis;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.Protocol.Common;

namespace LibEvremex.Sim_Wheel_One.Protocol.Models
{
    public class EncoderConfigurationMessageV2 : EncoderConfigurationMessageV1
    {
        protected EncoderConfigurationMessageV2() { }

        public EncoderConfigurationMessageV2(EEncoderId encoderId) : base(encoderId)
        {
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

        /// <summary>
        /// Hides rather than overrides the version 1 method, so the caller picks the layer byte
        /// order by choosing which class's Deserialize to call.
        /// </summary>
        public new static EncoderConfigurationMessageV2 Deserialize(in BinaryReader reader)
        {
            var message = new EncoderConfigurationMessageV2();
            message.ReadHeader(reader);

            reader.BaseStream.Position = 5;

            ReadLayer(reader, message.PrimaryLayer);
            ReadLayer(reader, message.FnLayer);
            return message;
        }

        private static void WriteLayer(BinaryWriter report, Layer layer)
        {
            report.Write((ushort)((layer.Active ? 1 : 0) | ((layer.RateLimitEnabled ? 1 : 0) << 1) | (layer.PulseDuration << 2)));
            // Increment before decrement is the only difference from the version 1 layer layout.
            report.Write(layer.IncrementInputDeviceType);
            report.Write(layer.IncrementInputDeviceValue);
            report.Write(layer.DecrementInputDeviceType);
            report.Write(layer.DecrementInputDeviceValue);

        }

        private static void ReadLayer(BinaryReader reader, Layer layer)
        {
            var stateCompressed = reader.ReadUInt16();
            layer.Active = (stateCompressed & 1) == 1;
            layer.RateLimitEnabled = (stateCompressed & (1 << 1)) == (1 << 1);
            layer.PulseDuration = (ushort) ((stateCompressed >> 2) & 0b1111111111);
            layer.IncrementInputDeviceType = reader.ReadByte();
            layer.IncrementInputDeviceValue = reader.ReadUInt16();
            layer.DecrementInputDeviceType = reader.ReadByte();
            layer.DecrementInputDeviceValue = reader.ReadUInt16();
        }

        public new bool Equals(EncoderConfigurationMessageV1 other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return Equals(PrimaryLayer, other.PrimaryLayer) && Equals(FnLayer, other.FnLayer);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            // Resolves to the Equals(EncoderConfigurationMessageV1) declared here; the GetType
            // check above makes a V1 and a V2 with equal layers unequal through this overload.
            return Equals((EncoderConfigurationMessageV1) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((PrimaryLayer != null ? PrimaryLayer.GetHashCode() : 0) * 397) ^ (FnLayer != null ? FnLayer.GetHashCode() : 0);
            }
        }
    }
}
