/*
 * Holds a driver profile's bottom deadzone and six percentage values, and raises an optional
 * shared change event on each accepted set. The deadzone setter enforces a cap fixed at
 * construction, where NO_MAXIMUM means no cap; the percentage setters accept anything. Equality is
 * value-based over the seven stored percentages, and Clone makes a shallow copy.
 */
namespace LibEvremex
{
    using System;
    using System.Xml.Serialization;
    using Framework;

    [Serializable]
    public class ProfileBase : ICloneable
    {
        // A value of -1 indicates that the maximum value cannot be overruled by the driver
        protected const int NO_MAXIMUM = -1;

        [XmlIgnore]
        private int _deadzoneBottomPercentage;

        [XmlIgnore]
        private int _zeroPercentage;

        [XmlIgnore]
        private int _twentyPercentage;

        [XmlIgnore]
        private int _fourtyPercentage;

        [XmlIgnore]
        private int _sixtyPercentage;

        [XmlIgnore]
        private int _eightyPercentage;

        [XmlIgnore]
        private int _hundredPercentage;

        [XmlIgnore]
        protected EventWrapper<object> _profileChanged;

        /// <summary>
        /// Defaults to no cap, which also holds for objects made with the parameterless
        /// constructor.
        /// </summary>
        [XmlIgnore]
        protected int _maximumAllowedDeadzoneValue = NO_MAXIMUM;

        /// <summary>
        /// Leaves the event wrapper null, so setters store values without notifying anyone.
        /// </summary>
        public ProfileBase()
        {
        }

        public ProfileBase(EventWrapper<object> profileChanged, int maximumAllowedDeadzoneValue)
        {
            _profileChanged = profileChanged;

            _maximumAllowedDeadzoneValue = maximumAllowedDeadzoneValue;
        }

        public int DeadzoneBottomPercentage
        {
            get => _deadzoneBottomPercentage;
            set
            {
                // A value above a set cap is dropped without an event: with a cap of 30, setting
                // 40 keeps the old value. Negative values pass because only the upper bound is
                // checked.
                if (_maximumAllowedDeadzoneValue == NO_MAXIMUM || value <= _maximumAllowedDeadzoneValue)
                {
                    _deadzoneBottomPercentage = value;
                    RaiseProfileChangedEvent();
                }
            }
        }

        public int ZeroPercentage
        {
            get => _zeroPercentage;
            set
            {
                // Unlike the deadzone, this setter and the other percentage setters accept any
                // value and raise the event even when the value is unchanged.
                _zeroPercentage = value;
                RaiseProfileChangedEvent();
            }
        }

        public int TwentyPercentage
        {
            get => _twentyPercentage;
            set
            {
                _twentyPercentage = value;
                RaiseProfileChangedEvent();
            }
        }

        public int FourtyPercentage
        {
            get => _fourtyPercentage;
            set
            {
                _fourtyPercentage = value;
                RaiseProfileChangedEvent();
            }
        }

        public int SixtyPercentage
        {
            get => _sixtyPercentage;
            set
            {
                _sixtyPercentage = value;
                RaiseProfileChangedEvent();
            }
        }

        public int EightyPercentage
        {
            get => _eightyPercentage;
            set
            {
                _eightyPercentage = value;
                RaiseProfileChangedEvent();
            }
        }

        public int HundredPercentage
        {
            get => _hundredPercentage;
            set
            {
                _hundredPercentage = value;
                RaiseProfileChangedEvent();
            }
        }

        protected void RaiseProfileChangedEvent()
        {
            // The null check lets profiles without a wrapper skip notification; the payload is a
            // fresh placeholder object.
            _profileChanged?.Raise(new Object());
        }

        public object Clone()
        {
            // This is a shallow copy: the clone shares _profileChanged, so its changes raise the
            // same event as the original's.
            return MemberwiseClone();
        }

        public override bool Equals(Object obj)
        {
            // Only the seven stored percentages are compared; the cap and the event wrapper are
            // ignored, so profiles with different caps can be equal.
            if (!(obj is ProfileBase other)) return false;

            return _deadzoneBottomPercentage == other._deadzoneBottomPercentage &&
                   _zeroPercentage == other._zeroPercentage &&
                   _twentyPercentage == other._twentyPercentage &&
                   _fourtyPercentage == other._fourtyPercentage &&
                   _sixtyPercentage == other._sixtyPercentage &&
                   _eightyPercentage == other._eightyPercentage &&
                   _hundredPercentage == other._hundredPercentage;
        }
    }
}
