/*
 * Converts between percentages and the full 16-bit raw range, clamping anything outside 0..100 or
 * 0..65535 to the nearest end.
 */
using System;

namespace LibEvremex.Sim_Wheel_One.Lib
{
	public static class Conversions
	{
		public static ushort PercentageToRawValue(double percentage)
		{
			if (percentage >= 100)
			{
				return ushort.MaxValue;
			}

			if (percentage <= 0)
			{
				return 0;
			}

			// Example: 25 gives round(655.35 × 25) = round(16383.75) = 16384.
			return (ushort) Math.Round((ushort.MaxValue / 100.0) * percentage);
		}

		/// <summary>
		///     Convert from raw value (from internal ADC) to the percentage.
		/// </summary>
		public static double RawValueToPercentage(in double raw)
		{
			if (raw <= 0)
			{
				return 0;
			}

			if (raw >= ushort.MaxValue)
			{
				return 100;
			}

			// The cast drops any fractional part before conversion.
			var raw16Bits = (ushort) raw;
			return RawValueToPercentage(in raw16Bits);
		}


		public static double RawValueToPercentage(in ushort raw)
		{
			const double factor = (100.0 / ushort.MaxValue);
			// The result is rounded to a whole percent; for example 32768 gives round(50.0008) =
			// 50.
			return Math.Round(raw * factor);
		}
	}
}
