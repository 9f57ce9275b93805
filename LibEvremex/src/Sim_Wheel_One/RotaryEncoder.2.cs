/*
 * Holds the settings of one rotary encoder: the device type and value sent on increment and on
 * decrement, a pulse duration, an active flag and a rate-limit flag. A private Defaults snapshot
 * records the values that LoadDefaultSettings restores. The snapshot is set either by the
 * four-argument constructor or by InitializeDefaults, which copies the current properties. An
 * instance made with the parameterless constructor has no snapshot, so InitializeDefaults must run
 * before LoadDefaultSettings.
 */
using System;
using LibEvremex.Framework;
using LibEvremex.Sim_Wheel_One.Enum;

namespace LibEvremex.Sim_Wheel_One
{
    [Serializable]
    public class RotaryEncoder
    {
        /// <summary>
        /// Immutable record of reset values; every field is readonly and set once in the
        /// constructor.
        /// </summary>
        private class Defaults
        {
            private const ushort DEFAULT_PULSE_DURATION = 20;
            public readonly EInputDeviceType IncrementInputDeviceType;
            public readonly EInputDeviceType DecrementInputDeviceType;
            public readonly ushort IncrementInputDeviceValue;
            public readonly ushort DecrementInputDeviceValue;
            public readonly bool Active;
            public readonly ushort PulseDuration;

            internal Defaults(EInputDeviceType incrementDeviceType, ushort incrementDeviceValue, EInputDeviceType decrementDeviceType, ushort decrementDeviceValue, bool active, ushort pulseDuration)
            {
                IncrementInputDeviceType = incrementDeviceType;
                DecrementInputDeviceType = decrementDeviceType;
                IncrementInputDeviceValue = incrementDeviceValue;
                DecrementInputDeviceValue = decrementDeviceValue;
                Active = active;
                PulseDuration = pulseDuration;
            }

            /// <summary>
            /// Uses a joystick button for both directions and a pulse duration of 20.
            /// </summary>
            public Defaults(ushort incrementInputDeviceValue,
                            ushort decrementInputDeviceValue,
                            bool active)
                : this(EInputDeviceType.JoystickButton, incrementInputDeviceValue, EInputDeviceType.JoystickButton, decrementInputDeviceValue, active, DEFAULT_PULSE_DURATION)
            {

            }
        }

        /// <summary>
        /// Stores the defaults first, then applies them, so the new encoder starts with its
        /// properties equal to the snapshot and the rate limit on.
        /// </summary>
        public RotaryEncoder(EEncoderId encoderId,
                             ushort defaultIncrementValue,
                             ushort defaultDecrementValue,
                             bool activeDefaultValue)
        {
            EncoderId = encoderId;
            _defaults = new Defaults(defaultIncrementValue, defaultDecrementValue, activeDefaultValue);
            LoadDefaultSettings();
        }

        private Defaults _defaults;

        public EEncoderId EncoderId { get; set; }
        public bool Active { get; set; }
        public bool RateLimitEnabled { get; set; }
        public ushort PulseDuration { get; set; }
        public EInputDeviceType IncrementInputDeviceType { get; set; }
        public ushort IncrementInputDeviceValue { get; set; }
        public EInputDeviceType DecrementInputDeviceType { get; set; }
        public ushort DecrementInputDeviceValue { get; set; }

        /// <summary>
        /// Throws if _defaults is null. RateLimitEnabled is always set to true rather than taken
        /// from the snapshot.
        /// </summary>
        public void LoadDefaultSettings()
        {
            Active = _defaults.Active;
            RateLimitEnabled = true;
            PulseDuration = _defaults.PulseDuration;
            IncrementInputDeviceType = _defaults.IncrementInputDeviceType;
            IncrementInputDeviceValue = _defaults.IncrementInputDeviceValue;
            DecrementInputDeviceType = _defaults.DecrementInputDeviceType;
            DecrementInputDeviceValue = _defaults.DecrementInputDeviceValue;
        }

        /// <summary>
        /// Leaves _defaults null and all properties at their zero values.
        /// </summary>
        public RotaryEncoder()
        {
        }

        public void Update(in bool active, in bool rateLimitEnabled, in ushort pulseDuration, in EInputDeviceType incrementInputDeviceType, in ushort incrementInputDeviceValue, in EInputDeviceType decrementInputDeviceType, in ushort decrementInputDeviceValue) {
            Active = active;
            RateLimitEnabled = rateLimitEnabled;
            PulseDuration = pulseDuration;
            IncrementInputDeviceType = incrementInputDeviceType;
            IncrementInputDeviceValue = incrementInputDeviceValue;
            DecrementInputDeviceType = decrementInputDeviceType;
            DecrementInputDeviceValue = decrementInputDeviceValue;
        }

        public void InitializeDefaults()
        {
            // Captures the current property values as the new reset target; RateLimitEnabled is
            // not captured.
            _defaults = new Defaults(IncrementInputDeviceType, IncrementInputDeviceValue, DecrementInputDeviceType, DecrementInputDeviceValue, Active, PulseDuration);
        }

        public override bool Equals(object obj)
        {
            // A null argument also fails this type test and returns false.
            if (!(obj is RotaryEncoder item))
            {
                return false;
            }

            // Compares every public property; the defaults snapshot is ignored.
            return EncoderId == item.EncoderId
                   && IncrementInputDeviceType == item.IncrementInputDeviceType
                   && IncrementInputDeviceValue == item.IncrementInputDeviceValue
                   && DecrementInputDeviceType == item.DecrementInputDeviceType
                   && DecrementInputDeviceValue == item.DecrementInputDeviceValue
                   && Active == item.Active
                   && PulseDuration == item.PulseDuration
                   && RateLimitEnabled == item.RateLimitEnabled;
        }
    }
}
