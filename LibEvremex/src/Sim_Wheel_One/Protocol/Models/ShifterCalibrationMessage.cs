/*
 * Carries one shifter's calibration as a protocol message: the shifter ID travels as the parameter
 * ID, followed by a raw-data flag byte and five signed 16-bit thresholds. Serialize builds a
 * command report in the shifter calibration group, and Deserialize reads the same fields back in
 * the same order, so the two must change together. The private constructor exists for Deserialize,
 * which fills the fields one by one after reading the header. Equality and hashing cover the flag
 * and thresholds but not the parameter ID, so calibrations of different shifters with equal values
 * compare equal.
 */
using System;
using System.IO;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.Protocol.Common;

namespace LibEvremex.Sim_Wheel_One.Protocol.Models
{
	public sealed class ShifterCalibrationMessage : InputConfigurationMessageBase, IEquatable<ShifterCalibrationMessage>
	{
		public short ActiveThreshold;
		public short DirectionThreshold;
		public short InactiveThreshold;
		public bool PublishRawData;
		public short SleepThresholdLower;

		public short SleepThresholdUpper;

		private ShifterCalibrationMessage()
		{
		}

		public ShifterCalibrationMessage(EShifterId shifterId,
		                                 bool publishRawData,
		                                 short directionThreshold,
		                                 short activeThreshold,
		                                 short inactiveThreshold,
		                                 short sleepThresholdUpper,
		                                 short sleepThresholdLower)
		{
			// The shifter enum value is cast to a byte and becomes the parameter ID.
			ParameterId = (byte)shifterId;
			PublishRawData = publishRawData;
			DirectionThreshold = directionThreshold;
			ActiveThreshold = activeThreshold;
			InactiveThreshold = inactiveThreshold;
			SleepThresholdUpper = sleepThresholdUpper;
			SleepThresholdLower = sleepThresholdLower;
		}

		public override byte ParameterId { get; set; }

		public byte PublishRawDataByte
		{
			get => (byte)(PublishRawData ? 1 : 0);
			// Only bit 0 counts: 0x03 reads as true, 0x02 as false.
			set => PublishRawData = (value & 1) == 1;
		}

		public bool Equals(ShifterCalibrationMessage? other)
		{
			if (other == null)
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			return PublishRawData == other.PublishRawData &&
			       DirectionThreshold == other.DirectionThreshold &&
			       ActiveThreshold == other.ActiveThreshold &&
			       InactiveThreshold == other.InactiveThreshold &&
			       SleepThresholdUpper == other.SleepThresholdUpper &&
			       SleepThresholdLower == other.SleepThresholdLower;
		}

		public override byte[] Serialize()
		{
			// Uses the group-only command overload, so every byte after report ID and group comes
			// from WriteHeader and the writes below.
			var bytes = ReportHelpers.CreateCommand((byte)EParameterGroup.SteerConfigShifterCalibration, report =>
			{
				WriteHeader(report);
				// Each short below takes two little-endian bytes, so the flag plus five thresholds
				// add 11 bytes after the header.
				report.Write(PublishRawDataByte);
				report.Write(DirectionThreshold);
				report.Write(ActiveThreshold);
				report.Write(InactiveThreshold);
				report.Write(SleepThresholdUpper);
				report.Write(SleepThresholdLower);
			});

			return bytes;
		}


		public static ShifterCalibrationMessage Deserialize(in BinaryReader reader)
		{
			var obj = new ShifterCalibrationMessage();

			// The fields are read in exactly the order Serialize writes them; a reordering on
			// either side shifts every later value.
			obj.ReadHeader(reader);
			obj.PublishRawDataByte = reader.ReadByte();
			obj.DirectionThreshold = reader.ReadInt16();
			obj.ActiveThreshold = reader.ReadInt16();
			obj.InactiveThreshold = reader.ReadInt16();
			obj.SleepThresholdUpper = reader.ReadInt16();
			obj.SleepThresholdLower = reader.ReadInt16();

			return obj;
		}

		public override bool Equals(object? obj)
		{
			if (obj == null)
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			// Requiring the same runtime type mirrors the other message and model classes here.
			return obj.GetType() == GetType() && Equals((ShifterCalibrationMessage)obj);
		}

		public override int GetHashCode()
		{
			// unchecked lets the hash chain wrap on overflow instead of throwing.
			unchecked
			{
				var hashCode = PublishRawData.GetHashCode();
				hashCode = (hashCode * 397) ^ DirectionThreshold.GetHashCode();
				hashCode = (hashCode * 397) ^ ActiveThreshold.GetHashCode();
				hashCode = (hashCode * 397) ^ InactiveThreshold.GetHashCode();
				hashCode = (hashCode * 397) ^ SleepThresholdUpper.GetHashCode();
				hashCode = (hashCode * 397) ^ SleepThresholdLower.GetHashCode();
				return hashCode;
			}
		}
	}
}
