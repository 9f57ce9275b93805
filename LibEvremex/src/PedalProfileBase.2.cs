/*
 * Extends ProfileBase with a top deadzone percentage that follows the same capped-setter rule as
 * the bottom deadzone and takes part in equality and hashing.
 */
namespace LibEvremex
{
    using System;
    using System.Xml.Serialization;
    using Framework;

    [Serializable]
    public class PedalProfileBase : ProfileBase
    {
        [XmlIgnore]
        private int _deadzoneTopPercentage;

        public PedalProfileBase()
        {
        }

        public PedalProfileBase(EventWrapper<object> profileChanged, int maximumAllowedDeadzoneValue) : base(
            profileChanged, maximumAllowedDeadzoneValue)
        {
        }

        public int DeadzoneTopPercentage
        {
            get => _deadzoneTopPercentage;
            set
            {
                // Values above a set cap are dropped without an event; when the cap is NO_MAXIMUM,
                // any value is stored, negatives included.
                if (_maximumAllowedDeadzoneValue == NO_MAXIMUM || value <= _maximumAllowedDeadzoneValue)
                {
                    _deadzoneTopPercentage = value;
                    RaiseProfileChangedEvent();
                }
            }
        }
        public override bool Equals(object obj)
        {
            if (!(obj is PedalProfileBase other))
                return false;

            // Two pedal profiles match only if the base percentages and the top deadzone are all
            // equal.
            return base.Equals(other) && _deadzoneTopPercentage == other._deadzoneTopPercentage;
        }

        public override int GetHashCode()
        {
            // Hashes the base hash and the top deadzone together through an anonymous type.
            var hashCodeTuple = new
            {
                B = base.GetHashCode(),
                A = _deadzoneTopPercentage
            };

            return (hashCodeTuple).GetHashCode();
        }
    }
}
