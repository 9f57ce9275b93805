/*
 * Pairs the logo and status LED brightness values as one value object whose equality and hash code
 * depend on both bytes.
 */
using System;

namespace LibEvremex.Sim_Wheel_One.Protocol.Models
{
    public class LedBrightness : IEquatable<LedBrightness>
    {
        public byte LogoLedBrightness;

        public byte StatusLedBrightness;

        /// <summary>
        /// Reference equality short-circuits; otherwise both brightness bytes must match.
        /// </summary>
        public bool Equals(LedBrightness other)
        {
            if (other == null)
            {
                return false;
            }
            if (this == other)
            {
                return true;
            }
            if (StatusLedBrightness == other.StatusLedBrightness)
            {
                return LogoLedBrightness == other.LogoLedBrightness;
            }
            return false;
        }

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
            return Equals((LedBrightness)obj);
        }

        public override int GetHashCode()
        {
            // Both fields are public and writable, and the hash follows their current values using
            // the same 397 multiply and XOR pattern as the message types.
            return StatusLedBrightness.GetHashCode() * 397 ^ LogoLedBrightness.GetHashCode();
        }
    }
}
