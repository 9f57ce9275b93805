/*
 * Models a clutch calibration payload as eight 16-bit values carried after the base header.
 * Serialize builds a 0x25 command and Deserialize reads the values back in the same order.
 * Equality and hashing use only these eight fields, not ParameterId or anything else from the base
 * class.
 */
using System;
using System.IO;
using LibEvremex.Sim_Wheel_One.Protocol.Common;

namespace LibEvremex.Sim_Wheel_One.Protocol.Models
{
    public class ClutchCalibrationMessage : InputConfigurationMessageBase, IEquatable<ClutchCalibrationMessage>
    {
        /// <summary>
        /// Fields are declared in alphabetical order, but the wire order is set only by Serialize
        /// and Deserialize. That order is Y bounds (upper, lower), Z bounds (upper, lower), X and Y
        /// offsets, then start and end angle.
        /// </summary>
        public ushort EndAngle;
        public short SleepYAxisLowerBound;
        public short SleepYAxisUpperBound;
        public short SleepZAxisLowerBound;
        public short SleepZAxisUpperBound;
        public ushort StartAngle;
        public short XOffset;
        public short YOffset;

        /// <summary>
        /// Compares the eight calibration values field by field. Two messages whose headers or
        /// ParameterId differ still count as equal when these match.
        /// </summary>
        public bool Equals(ClutchCalibrationMessage other)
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

            return SleepYAxisUpperBound == other.SleepYAxisUpperBound && SleepYAxisLowerBound == other.SleepYAxisLowerBound
                && SleepZAxisUpperBound == other.SleepZAxisUpperBound
                && SleepZAxisLowerBound == other.SleepZAxisLowerBound && XOffset == other.XOffset && YOffset == other.YOffset
                && StartAngle == other.StartAngle && EndAngle == other.EndAngle;
        }

        /// <summary>
        /// WriteHeader must run first so the payload follows the header. The eight writes then add
        /// two bytes each, 16 bytes in all, in the order Deserialize expects.
        /// </summary>
        public override byte[] Serialize()
        {
            return ReportHelpers.CreateCommand(
                (byte) 0x25,
                report =>
                {
                    WriteHeader(report);
                    report.Write(SleepYAxisUpperBound);
                    report.Write(SleepYAxisLowerBound);
                    report.Write(SleepZAxisUpperBound);
                    report.Write(SleepZAxisLowerBound);
                    report.Write(XOffset);
                    report.Write(YOffset);
                    report.Write(StartAngle);
                    report.Write(EndAngle);
                }
            );
        }

        /// <summary>
        /// The reader must be at the start of the header. The fields are read in exactly the
        /// Serialize order, so any reordering must change both methods together. If the stream
        /// holds fewer bytes than the message needs, BinaryReader throws EndOfStreamException.
        /// </summary>
        public static ClutchCalibrationMessage Deserialize(in BinaryReader reader)
        {
            var result = new ClutchCalibrationMessage();
            result.ReadHeader(reader);
            result.SleepYAxisUpperBound = reader.ReadInt16();
            result.SleepYAxisLowerBound = reader.ReadInt16();
            result.SleepZAxisUpperBound = reader.ReadInt16();
            result.SleepZAxisLowerBound = reader.ReadInt16();
            result.XOffset = reader.ReadInt16();
            result.YOffset = reader.ReadInt16();
            // The two angles are read as unsigned and every other field as signed, matching the
            // ushort and short field types.
            result.StartAngle = reader.ReadUInt16();
            result.EndAngle = reader.ReadUInt16();

            return result;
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

            // The exact runtime type is checked, so an instance of a subclass never equals a
            // ClutchCalibrationMessage, even when every field matches.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((ClutchCalibrationMessage) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {

                // Each step multiplies the running hash by 397 and XORs in the next field, in the
                // same field order that Equals compares. The unchecked block makes overflow wrap
                // around instead of throwing.
                return ((((((SleepYAxisUpperBound.GetHashCode() * 397 ^ SleepYAxisLowerBound.GetHashCode()) * 397
                            ^ SleepZAxisUpperBound.GetHashCode()) * 397 ^ SleepZAxisLowerBound.GetHashCode()) * 397
                          ^ XOffset.GetHashCode()) * 397 ^ YOffset.GetHashCode()) * 397 ^ StartAngle.GetHashCode()) * 397
                     ^ EndAngle.GetHashCode();
            }
        }

        /// <summary>
        /// The default is 3 and stays settable, so a caller can change it before Serialize.
        /// </summary>
        public override byte ParameterId { get; set; } = 3;
    }
}
