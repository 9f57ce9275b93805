using System;

namespace LibEvremex.Framework
{
    /// <summary>
    /// Converts pedal readings between the 12-bit device range 0..4095, percentages 0..100 and
    /// kilograms.
    /// </summary>
    public static class Converter
    {
        /// <summary>
        ///     Maximum twelve bit value.
        /// </summary>
        public const double TWELVE_BIT_MAXIMUM_VALUE = 0b0000_1111_1111_1111;

        /// <summary>
        ///     Convert 12-bit value to a percentage.
        /// </summary>
        /// <param name="twelveBitValue">The 12-bit value to convert to percentage.</param>
        /// <returns>The percentage, between 0 - 100, as an integer.</returns>
        public static int TwelveBitToPercentage(int twelveBitValue)
        {
            // Zero and negative input give 0. Example: 2048 / 40.95 rounds to 50; 4095 gives 100.
            if (twelveBitValue <= 0)
            {
                return 0;
            }

            return ClampToPercentage((int) Math.Round(twelveBitValue / (float) (TWELVE_BIT_MAXIMUM_VALUE / 100.0D)));
        }

        /// <summary>
        ///     Convert percentage value to 12-bit device resolution value.
        /// </summary>
        /// <param name="percentage">The percentage to convert to 12-bit device value.</param>
        /// <returns>The 12-bit device value.</returns>
        public static int PercentageToTwelveBit(double percentage)
        {
            // Example: 25% gives 40.95 * 25 = 1023.75, rounded to 1024; results outside 0..4095
            // are clamped.
            return ClampToTwelveBitValue((int) Math.Round((float) (TWELVE_BIT_MAXIMUM_VALUE / 100.0D) * percentage));
        }

        /// <summary>
        ///     Convert a kilo gram value to a 12-bit value using a ratio.
        /// </summary>
        /// <param name="kiloGramValue">The kilogram value to convert to 12-bit.</param>
        /// <param name="ratio">The ratio between kilogram into 12-bit device resolution.</param>
        /// <returns>The 12-bit device value.</returns>
        public static int KiloGramToTwelveBit(double kiloGramValue, int ratio)
        {
            AssertValidRatio(ratio);
            // Example: 10 kg at ratio 100 gives 1000; 50 kg would give 5000 and clamp to 4095.
            return ClampToTwelveBitValue((int) Math.Round(kiloGramValue * ratio));
        }

        /// <summary>
        ///     Convert a 12-bit value to a kilo gram using a ratio.
        /// </summary>
        /// <param name="twelveBitValue">The 12-bit value to convert into kilogram.</param>
        /// <param name="ratio">The ratio between kilogram into 12-bit device resolution.</param>
        /// <returns>A value in kilograms as a double.</returns>
        public static double TwelveBitToKiloGram(int twelveBitValue, double ratio)
        {
            AssertValidRatio(ratio);

            if (twelveBitValue <= 0)
            {
                return 0D;
            }

            // Neither rounded nor clamped: 1000 at ratio 100 gives 10 kg.
            return twelveBitValue / ratio;
        }

        private static void AssertValidRatio(double ratio)
        {
            // A zero or negative ratio throws, which also rules out division by zero in
            // TwelveBitToKiloGram.
            if (ratio <= 0)
            {
                throw new ArgumentException($"Invalid ratio: must be > 0, {ratio} given");
            }
        }

        /// <summary>
        ///     Clamp an integer value within the minimum and maximum boundaries of a twelve bit unsigned integer.
        /// </summary>
        /// <param name="value">The value to clamp within boundaries.</param>
        /// <returns>The value after applying.</returns>
        public static int ClampToTwelveBitValue(int value)
        {
            return Clamp(value, 0, (int) TWELVE_BIT_MAXIMUM_VALUE);
        }

        /// <summary>
        ///     Clamp an integer value within the minimum and maximum boundaries of a percentage.
        /// </summary>
        /// <param name="value">The value to clamp within boundaries.</param>
        /// <returns>The value after applying.</returns>
        private static int ClampToPercentage(int value)
        {
            return Clamp(value, 0, 100);
        }

        /// <summary>
        ///     Clamp an integer value within the minimum and maximum boundaries.
        /// </summary>
        /// <param name="value">The value to clamp within boundaries.</param>
        /// <param name="min">Minimum value boundary.</param>
        /// <param name="max">Maximum value boundary.</param>
        /// <returns><see cref="value" /> after applying the clamp.</returns>
        public static int Clamp(int value, int min, int max)
        {
            // Going through double is exact for every int, so no value changes in the round trip.
            return (int) Clamp((double) value, min, max);
        }

        /// <summary>
        ///     Clamp a double value within the minimum and maximum boundaries.
        /// </summary>
        /// <param name="value">The value to clamp within boundaries.</param>
        /// <param name="min">Minimum value boundary.</param>
        /// <param name="max">Maximum value boundary.</param>
        /// <returns><see cref="value" /> after applying the clamp.</returns>
        public static double Clamp(double value, double min, double max)
        {
            if (min > max)
            {
                throw new ArgumentException(
                        $"Mininum ({min}) must be less than or equal to maximum ({max})"
                        );
            }

            return Math.Min(Math.Max(min, value), max);
        }
    }
}
