/*
 * Holds the output mapping of one rotary encoder: an active flag, a rate-limit flag, a pulse
 * duration, and the device type and value sent on increment and on decrement. A private Defaults
 * snapshot records what LoadDefaultSettings restores; the value constructor builds it from
 * joystick button values and applies it at once, while InitializeDefaults captures the current
 * settings as the new snapshot. Update overwrites every live setting together, and Equals compares
 * the id and live settings, never the snapshot.
 */
using System;
using LibEvremex.Sim_Wheel_One.Enum;

namespace LibEvremex.Sim_Wheel_One
{
    [Serializable]
    public class RotaryEncoder
    {
        /// <summary>
        /// All fields are readonly, so changing the reset target means replacing the whole
        /// snapshot, as InitializeDefaults does.
        /// </summary>
        [Serializable]
        private class Defaults
        {
            internal Defaults(EInputDeviceType incrementDeviceType, ushort incrementDeviceValue,
                EInputDeviceType decrementDeviceType, ushort decrementDeviceValue,
                bool active, ushort pulseDuration)
            {
                IncrementInputDeviceType = incrementDeviceType;
                DecrementInputDeviceType = decrementDeviceType;
                IncrementInputDeviceValue = incrementDeviceValue;
                DecrementInputDeviceValue = decrementDeviceValue;
                Active = active;
                PulseDuration = pulseDuration;
            }

            /// <summary>
            /// Device types default to JoystickButton and pulse duration to 20, so the given values
            /// are joystick button values.
            /// </summary>
            public Defaults(ushort incrementInputDeviceValue, ushort decrementInputDeviceValue, bool active)
                : this (EInputDeviceType.JoystickButton, incrementInputDeviceValue, 
                        EInputDeviceType.JoystickButton, decrementInputDeviceValue, 
                        active, DEFAULT_PULSE_DURATION)
            {
            }

            public readonly EInputDeviceType IncrementInputDeviceType;
            public readonly EInputDeviceType DecrementInputDeviceType;
            public readonly ushort IncrementInputDeviceValue;
            public readonly ushort DecrementInputDeviceValue;
            public readonly bool Active;
            public readonly ushort PulseDuration;

            private const ushort DEFAULT_PULSE_DURATION = 20;
        }
        
        /// <summary>
        /// The snapshot is applied immediately, so a new encoder starts with RateLimitEnabled true
        /// and pulse duration 20.
        /// </summary>
        public RotaryEncoder(EEncoderId encoderId, ushort defaultIncrementValue, ushort defaultDecrementValue, bool activeDefaultValue)
        {
            EncoderId = encoderId;
            _defaults = new Defaults(defaultIncrementValue, defaultDecrementValue, activeDefaultValue);
            LoadDefaultSettings();
        }
        /// <summary>
        /// Leaves _defaults null, so LoadDefaultSettings needs InitializeDefaults or the other
        /// constructor to have run first.
        /// </summary>
        public RotaryEncoder() { }

        public EEncoderId EncoderId { get; set; }
        public bool Active { get; set; }
        public bool RateLimitEnabled { get; set; }
        public ushort PulseDuration { get; set; }
        public EInputDeviceType IncrementInputDeviceType { get; set; }
        public ushort IncrementInputDeviceValue { get; set; }
        public EInputDeviceType DecrementInputDeviceType { get; set; }
        public ushort DecrementInputDeviceValue { get; set; }

        /// <summary>
        /// RateLimitEnabled has no slot in Defaults, so a reset sets it to true whatever state
        /// InitializeDefaults captured.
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

        public void Update(in bool active, in bool rateLimitEnabled, in ushort pulseDuration,
            in EInputDeviceType incrementInputDeviceType, in ushort incrementInputDeviceValue,
            in EInputDeviceType decrementInputDeviceType, in ushort decrementInputDeviceValue)
        {
            Active = active;
            RateLimitEnabled = rateLimitEnabled;
            PulseDuration = pulseDuration;
            IncrementInputDeviceType = incrementInputDeviceType;
            IncrementInputDeviceValue = incrementInputDeviceValue;
            DecrementInputDeviceType = decrementInputDeviceType;
            DecrementInputDeviceValue = decrementInputDeviceValue;
        }

        /// <summary>
        /// Makes the current settings the reset target: if PulseDuration is 50 when this runs, a
        /// later LoadDefaultSettings sets it back to 50 rather than 20.
        /// </summary>
        public void InitializeDefaults()
        {
            _defaults = new Defaults(IncrementInputDeviceType, IncrementInputDeviceValue, DecrementInputDeviceType, DecrementInputDeviceValue, Active, PulseDuration);
        }

        public override bool Equals(object obj)
        {
            // The type test also turns null into false; the snapshot is not compared.
            if (!(obj is RotaryEncoder))
            {
                return false;
            }

            var e = obj as RotaryEncoder;

            return EncoderId == e.EncoderId &&
                   IncrementInputDeviceType == e.IncrementInputDeviceType &&
                   IncrementInputDeviceValue == e.IncrementInputDeviceValue &&
                   DecrementInputDeviceType == e.DecrementInputDeviceType &&
                   DecrementInputDeviceValue == e.DecrementInputDeviceValue &&
                   Active == e.Active &&
                   PulseDuration == e.PulseDuration &&
                   RateLimitEnabled == e.RateLimitEnabled;
        }

        /// <summary>
        /// Null until the value constructor or InitializeDefaults assigns it.
        /// </summary>
        private Defaults _defaults;
    }
}
