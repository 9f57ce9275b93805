/*
 * Describes how one clutch maps to outputs and converts that description to and from the dongle's
 * binary form. Each message holds two Layer records, one primary and one for the Fn layer.
 * Serialize writes the shared header and then each layer through WriteLayer; Deserialize reads the
 * header and fills both layers through ReadLayer in the same order. Each layer packs two pairs of
 * values into single bytes as nibbles, which gives each of those four values only four bits of
 * room. Equality and hashing cover PublishRawInput and both layers, not ParameterId.
 */
using System.IO;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.Protocol.Common;

namespace LibEvremex.Sim_Wheel_One.Protocol.Models
{
    public sealed class ClutchConfigurationMessage : InputConfigurationMessageBase, System.IEquatable<ClutchConfigurationMessage>
    {
        public bool PublishRawInput;

        /// <summary>
        /// The public constructor stores the clutch id here; the private constructor that
        /// Deserialize uses does not assign it.
        /// </summary>
        public override byte ParameterId { get; set; }

        /// <summary>
        /// Holds one output mapping as raw numbers; ToString casts OutputType to EClutchOutputType
        /// only for display.
        /// </summary>
        public class Layer : System.IEquatable<Layer>
        {
            public byte OutputType;
            public byte OutputAxis;
            public ushort OutputScale;

            public byte DeadzoneBottomType;
            public byte DeadzoneTopType;
            public ushort DeadzoneBottom;
            public ushort DeadzoneTop;
            
            public bool Equals( Layer other )
            {
                if ( other == null )
                {
                    return false;
                }
                if ( ReferenceEquals( this, other ) )
                {
                    return true;
                }
                return OutputType == other.OutputType && OutputAxis == other.OutputAxis &&
                       OutputScale == other.OutputScale && DeadzoneBottomType == other.DeadzoneBottomType &&
                       DeadzoneTopType == other.DeadzoneTopType && DeadzoneBottom == other.DeadzoneBottom &&
                       DeadzoneTop == other.DeadzoneTop;
            }

            public override bool Equals( object obj )
            {
                if ( obj == null )
                {
                    return false;
                }
                if ( ReferenceEquals( this, obj ) )
                {
                    return true;
                }
                if ( obj.GetType() != GetType() )
                {
                    return false;
                }
                return Equals( (Layer)obj );
            }

            public override int GetHashCode()
            {
                // Folds the seven fields from left to right, multiplying the running value by 397
                // before each XOR, the same pattern the message hash uses.
                return ( ( ( ( ( OutputType.GetHashCode()*397 ^ OutputAxis.GetHashCode() )*397 ^ OutputScale.GetHashCode() )*397 ^ DeadzoneBottomType.GetHashCode() )*397 ^ DeadzoneTopType.GetHashCode() )*397 ^
                       DeadzoneBottom.GetHashCode() )*397 ^ DeadzoneTop.GetHashCode();
            }

            public override string ToString()
            {
                return $"{(EClutchOutputType)OutputType} (axis {OutputAxis}) (0: {DeadzoneBottom} 100: {DeadzoneTop} scale: {OutputScale})";
            }
        }

        /// <summary>
        /// Both layers are readonly and created along with the message, so ReadLayer fills these
        /// instances in place and they are never null.
        /// </summary>
        public readonly Layer PrimaryLayer = new Layer();
        public readonly Layer FnLayer = new Layer();

        /// <summary>
        /// Only Deserialize calls this, because it needs an empty instance before the header and
        /// the layers are read.
        /// </summary>
        private ClutchConfigurationMessage()
        {
        }

        public ClutchConfigurationMessage( EClutchId clutchId, bool publishRawInput )
        {
            ParameterId = (byte)clutchId;
            PublishRawInput = publishRawInput;
        }

        /// <summary>
        /// The layer order is fixed, primary first and then Fn, and Deserialize relies on that
        /// order.
        /// </summary>
        public override byte[] Serialize()
        {
            return DongleInterface.CreateCommand( (byte)38,
                report =>
                {
                    WriteHeader( report );
                    WriteLayer( report, PrimaryLayer );
                    WriteLayer( report, FnLayer );
                } );
        }

        /// <summary>
        /// After the header, each layer takes 8 bytes (two packed bytes and three ushorts), so 16
        /// bytes follow; a shorter stream makes BinaryReader throw EndOfStreamException.
        /// </summary>
        public static ClutchConfigurationMessage Deserialize( in BinaryReader reader )
        {
            var message = new ClutchConfigurationMessage();
            message.ReadHeader( reader );

            ReadLayer( reader, message.PrimaryLayer );
            ReadLayer( reader, message.FnLayer );

            return message;
        }

        /// <summary>
        /// CombineNibbles receives the axis before the type and the top deadzone type before the
        /// bottom one. ReadLayer takes the type and the bottom type from the low nibble, so the two
        /// methods must keep this pairing in step.
        /// </summary>
        private static void WriteLayer( in BinaryWriter writer, in Layer layer )
        {
            writer.Write( DongleInterface.CombineNibbles( layer.OutputAxis, layer.OutputType ) );
            writer.Write( layer.OutputScale );

            writer.Write( DongleInterface.CombineNibbles( layer.DeadzoneTopType, layer.DeadzoneBottomType ) );
            writer.Write( layer.DeadzoneBottom );
            writer.Write( layer.DeadzoneTop );
        }

        private static void ReadLayer( in BinaryReader reader, Layer layer )
        {
            var dataByte = reader.ReadByte();
            layer.OutputType = DongleInterface.GetLowNibble( dataByte );
            layer.OutputAxis = DongleInterface.GetHighNibble( dataByte );
            layer.OutputScale = reader.ReadUInt16();

            dataByte = reader.ReadByte();
            layer.DeadzoneBottomType = DongleInterface.GetLowNibble( dataByte );
            layer.DeadzoneTopType = DongleInterface.GetHighNibble( dataByte );
            layer.DeadzoneBottom = reader.ReadUInt16();
            layer.DeadzoneTop = reader.ReadUInt16();
        }

        /// <summary>
        /// Layers are compared by value through Layer.Equals, reached via the static object.Equals;
        /// ParameterId and header data are not compared.
        /// </summary>
        public bool Equals( ClutchConfigurationMessage other )
        {
            if ( other == null )
            {
                return false;
            }
            if ( ReferenceEquals( this, other ) )
            {
                return true;
            }
            return PublishRawInput == other.PublishRawInput && Equals( PrimaryLayer, other.PrimaryLayer ) &&
                   Equals( FnLayer, other.FnLayer );
        }

        public override bool Equals( object obj )
        {
            if ( obj == null )
            {
                return false;
            }
            if ( ReferenceEquals( this, obj ) )
            {
                return true;
            }
            if ( obj.GetType() != GetType() )
            {
                return false;
            }
            return Equals( (ClutchConfigurationMessage)obj );
        }

        public override string ToString()
        {
            // Adds the text of both layers to the base class text, labelled Main and Fn.
            return $"{base.ToString()} [Main:{PrimaryLayer}] [Fn:{FnLayer}]";
        }

        public override int GetHashCode()
        {
            // The null branches are never taken, because both layers are readonly and always
            // constructed.
            return ( ( PublishRawInput.GetHashCode()*397 ) ^ ( PrimaryLayer != null ? PrimaryLayer.GetHashCode() : 0 ) )*397 ^ ( FnLayer != null ? FnLayer.GetHashCode() : 0 );
        }
    }
}
