/*
 * Converts between a percentage and the full 16-bit raw range, clamping both ways. For example, 25
 * becomes round(655.35 × 25) = round(16383.75) = 16384, and 16384 maps back to round(25.0004) =
 * 25.
 */
using System;

namespace LibEvremex.Sim_Wheel_One.Lib;

public static class Conversions
{
    #region Methods

    public static ushort PercentageToRawValue(double percentage)
    {
        if (percentage >= 100.0)
        {
            return UInt16.MaxValue;
        }
        if (percentage <= 0)
        {
            return UInt16.MinValue;
        }
        return  (ushort)Math.Round(655.35 * percentage);
    }

    public static double RawValueToPercentage(in double raw)
    {
        if (raw <= 0.0)
        {
            return 0.0;
        }
        if (raw >= UInt16.MaxValue)
        {
            return 100.0;
        }

        // The cast drops the fraction, so 100.9 becomes 100 before scaling.
        var rawUInt16 = (UInt16)raw;
        return RawValueToPercentage(in rawUInt16);
    }

    public static double RawValueToPercentage(in ushort raw) => Math.Round(raw * 0.0015259021896696421759365224689097);

    #endregion
}
