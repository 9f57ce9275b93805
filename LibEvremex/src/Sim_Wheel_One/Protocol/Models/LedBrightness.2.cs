/*
 * Holds the status and logo LED brightness bytes with value equality, so two instances with the
 * same pair compare equal and hash alike.
 */
using System;
using LibEvremex.Sim_Wheel_One.Protocol.Common;

namespace LibEvremex.Sim_Wheel_One.Protocol.Models
{
    public class LedBrightness : IEquatable<LedBrightness>
    {
        public byte StatusLedBrightness;
        public byte LogoLedBrightness;

        public bool Equals(LedBrightness other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return this.StatusLedBrightness == other.StatusLedBrightness && this.LogoLedBrightness == other.LogoLedBrightness;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check keeps an instance of a derived class from comparing equal to a
            // base instance.
            if (obj.GetType() != GetType()) return false;
            return Equals((LedBrightness) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (this.StatusLedBrightness.GetHashCode() * 397) ^ this.LogoLedBrightness.GetHashCode();
            }
        }
    }
}
