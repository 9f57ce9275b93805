using System;

namespace LibEvremex.Framework
{
    /// <summary>
    /// Converts between 12-bit device values (0 to 4095), percentages and kilograms. Every integer
    /// result is clamped.
    /// </summary>
    public static class Converter
    {
        public const double TWELVE_BIT_MAXIMUM_VALUE = 4095.0;

        /// <summary>
        /// Maps a percentage value [0,100] to a 12bit value [0, 4095]
        /// </summary>
        /// <param name="percentage">A percentage value between 0 and 100.</param>
        /// <returns>Twelve bit value between 0 and 4095</returns>
        public static int PercentageToTwelveBit(double percentage)
        {
            // Each percent equals about 40.95 counts. For example, 25% gives 1023.75, which rounds
            // to 1024. Input outside 0 to 100 is clamped to 0 or 4095.
            return ClampToTwelveBitValue((int)Math.Round(percentage * (4095 * 0.01f)));
        }

        /// <summary>
        /// Maps a 12bit value [0, 4095] to a percentage value [0,100]
        /// </summary>
        /// <param name="twelveBitValue">A twelve bit value between 0 and 4095.</param>
        /// <returns>Percentage value between 0 and 100</returns>
        public static int TwelveBitToPercentage(int twelveBitValue)
        {
            // Negative raw values return 0 directly.
            if (twelveBitValue <= 0)
            {
                return 0;
            }

            // For example, 2048 divided by about 40.95 is about 50.01, which rounds to 50%. Values
            // above 4095 clamp to 100.
            return ClampToPercentage((int)Math.Round(twelveBitValue / (4095 * 0.01f)));
        }

        /// <summary>
        /// Maps a Brake value [0 ... <see cref="SiimulationPedalBase.BrakePressureRangeLimit"/>] to a 12bit value [0, 4095]
        /// </summary>
        /// <param name="kiloGramValue">A kilogram value between 0 and <see cref="SiimulationPedalBase.BrakePressureRangeLimit"/>.</param>
        /// <returns>Twelve bit value between 0 and 4095</returns>
        public static int KiloGramToTwelveBit(double kiloGramValue, int ratio)
        {
            // Throws ArgumentException for a ratio of 0 or less.
            AssertValidRatio(ratio);

            // The ratio is in counts per kilogram. For example, 10 kg at ratio 40 gives 400, while
            // 200 kg at ratio 40 gives 8000, which clamps to 4095.
            return ClampToTwelveBitValue((int)Math.Round(kiloGramValue * ratio));
        }

        /// <summary>
        /// Maps a 12bit value [0, 4095] to a Brake value [0 ... <see cref="SiimulationPedalBase.BrakePressureRangeLimit"/>]
        /// </summary>
        /// <param name="twelveBitValue">A twelve bit value between 0 and 4095.</param>
        /// <returns>Brake value between 0 and <see cref="SiimulationPedalBase.BrakePressureRangeLimit"/></returns>
        public static double TwelveBitToKiloGram(int twelveBitValue, double ratio)
        {
            AssertValidRatio(ratio);

            // The result is not clamped. For example, 4095 at ratio 40 gives about 102.4 kg.
            if (twelveBitValue <= 0)
            {
                return 0;
            }

            return twelveBitValue / ratio;
        }

        private static void AssertValidRatio(double ratio)
        {
            // This check also rules out division by zero in TwelveBitToKiloGram.
            if (ratio <= 0)
            {
                throw new ArgumentException($"Invalid ratio: must be > 0, {ratio} given");
            }
        }

        public static int ClampToTwelveBitValue(int value)
        {
            return Clamp(value, 0, 4095);
        }

        private static int ClampToPercentage(int value)
        {
            return Clamp(value, 0, 100);
        }

        /// <summary>
        /// The conversion to double is exact for int, and the result is within [min, max], so the
        /// cast back cannot overflow.
        /// </summary>
        public static int Clamp(int value, int min, int max) => (int)Clamp((double)value, min, max);
        public static double Clamp(double value, double min, double max)
        {
            // An empty range throws instead of quietly returning one of the bounds.
            if (min > max)
            {
                throw new ArgumentException($"Mininum ({min}) must be less than or equal to maximum ({max})");
            }

            var lower = Math.Max(min, value);
            var clamped = Math.Min(lower, max);
            return clamped;
        }
    }
}
