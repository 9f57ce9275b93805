/*
 * Holds one clutch calibration record and converts it to and from the dongle's binary form.
 * Serialize builds a command through DongleInterface.CreateCommand, writing the shared header and
 * then eight 16-bit fields. Deserialize reads the header and the same eight fields back in the
 * same order, so a field added or moved must change both methods together. Equality and hashing
 * look only at those eight fields, not at the header or ParameterId.
 */
using System.IO;
using LibEvremex.Sim_Wheel_One.Protocol.Common;

namespace LibEvremex.Sim_Wheel_One.Protocol.Models
{
    public class ClutchCalibrationMessage : InputConfigurationMessageBase, System.IEquatable<ClutchCalibrationMessage>
    {
        /// <summary>
        /// Every instance starts with 3 here, including the one Deserialize creates; the equality
        /// members below ignore this value.
        /// </summary>
        public override byte ParameterId { get; set; } = 3;

        public short SleepYAxisUpperBound;
        public short SleepYAxisLowerBound;

        public short SleepZAxisUpperBound;
        public short SleepZAxisLowerBound;

        public short XOffset;
        public short YOffset;
        
        public ushort StartAngle;
        public ushort EndAngle;

        /// <summary>
        /// The payload after the header is 16 bytes: six signed shorts and then two unsigned
        /// shorts, each written by BinaryWriter as two little-endian bytes.
        /// </summary>
        public override byte[] Serialize()
        {
            return DongleInterface.CreateCommand( (byte)37,
                report =>
                {
                    // The header has to come first, because Deserialize calls ReadHeader before
                    // any field and the reader takes bytes strictly in sequence.
                    WriteHeader( report );

                    report.Write( SleepYAxisUpperBound );
                    report.Write( SleepYAxisLowerBound );

                    report.Write( SleepZAxisUpperBound );
                    report.Write( SleepZAxisLowerBound );

                    report.Write( XOffset );
                    report.Write( YOffset );

                    report.Write( StartAngle );
                    report.Write( EndAngle );
                } );
        }

        /// <summary>
        /// A stream that ends early makes BinaryReader throw EndOfStreamException rather than
        /// return a partly filled message.
        /// </summary>
        public static ClutchCalibrationMessage Deserialize( in BinaryReader reader )
        {
            var output = new ClutchCalibrationMessage();
            output.ReadHeader( reader );

            output.SleepYAxisUpperBound = reader.ReadInt16();
            output.SleepYAxisLowerBound = reader.ReadInt16();

            output.SleepZAxisUpperBound = reader.ReadInt16();
            output.SleepZAxisLowerBound = reader.ReadInt16();

            output.XOffset = reader.ReadInt16();
            output.YOffset = reader.ReadInt16();

            // Angles are read as unsigned, so a stored value with all sixteen bits set comes back
            // as 65535, not -1.
            output.StartAngle = reader.ReadUInt16();
            output.EndAngle = reader.ReadUInt16();
            return output;
        }

        /// <summary>
        /// Two messages with a different ParameterId or header but the same eight calibration
        /// fields count as equal here.
        /// </summary>
        public bool Equals( ClutchCalibrationMessage other )
        {
            if ( other == null )
            {
                return false;
            }
            if ( ReferenceEquals( this, other ) )
            {
                return true;
            }

            return SleepYAxisUpperBound == other.SleepYAxisUpperBound &&
                   SleepYAxisLowerBound == other.SleepYAxisLowerBound &&
                   SleepZAxisUpperBound == other.SleepZAxisUpperBound &&
                   SleepZAxisLowerBound == other.SleepZAxisLowerBound && XOffset == other.XOffset &&
                   YOffset == other.YOffset && StartAngle == other.StartAngle && EndAngle == other.EndAngle;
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
            // The class is not sealed, so the exact type check keeps an instance of a derived
            // class from equalling an instance of this class.
            if ( obj.GetType() != GetType() )
            {
                return false;
            }

            return Equals( (ClutchCalibrationMessage)obj );
        }

        public override int GetHashCode()
        {
            // Each step multiplies the running value by the prime 397 and XORs in the next field;
            // unchecked lets the multiplication wrap on overflow rather than throw in a checked
            // build.
            unchecked
            {
                var hashCode = SleepYAxisUpperBound.GetHashCode();
                hashCode = ( hashCode * 397 ) ^ SleepYAxisLowerBound.GetHashCode();
                hashCode = ( hashCode * 397 ) ^ SleepZAxisUpperBound.GetHashCode();
                hashCode = ( hashCode * 397 ) ^ SleepZAxisLowerBound.GetHashCode();
                hashCode = ( hashCode * 397 ) ^ XOffset.GetHashCode();
                hashCode = ( hashCode * 397 ) ^ YOffset.GetHashCode();
                hashCode = ( hashCode * 397 ) ^ StartAngle.GetHashCode();
                hashCode = ( hashCode * 397 ) ^ EndAngle.GetHashCode();
                return hashCode;
            }
        }
    }
}
