/*
 * Holds the output mapping of one rotary encoder: whether it is active, whether rate limiting is
 * on, the pulse duration, and the device type and value sent for each increment and decrement
 * step. A private Defaults snapshot holds what LoadDefaultSettings restores. The main constructor
 * seeds the snapshot with the given values, device type None and pulse 20, while
 * InitializeDefaults replaces it with the current settings. Update changes current settings
 * without touching the snapshot.
 */
using System;
using LibEvremex.Sim_Wheel_One.Enum;

namespace LibEvremex.Sim_DisplayDash
{
    [Serializable]
    public class RotaryEncoder
    {
        /// <summary>
        /// Null after the parameterless constructor. LoadDefaultSettings reads it, so such an
        /// instance needs InitializeDefaults first, or LoadDefaultSettings throws
        /// NullReferenceException.
        /// </summary>
        private Defaults _defaults;

        public RotaryEncoder(
            EEncoderId encoderId,
            ushort defaultIncrementValue,
            ushort defaultDecrementValue,
            bool activeDefaultValue
        )
        {
            EncoderId = encoderId;
            _defaults = new Defaults(
                defaultIncrementValue,
                defaultDecrementValue,
                activeDefaultValue);

            LoadDefaultSettings();
        }

        public RotaryEncoder()
        {
        }

        public EEncoderId EncoderId { get; set; }

        public bool Active { get; set; }

        public bool RateLimitEnabled { get; set; }

        public ushort PulseDuration { get; set; }

        public EInputDeviceType IncrementInputDeviceType { get; set; }

        public ushort IncrementInputDeviceValue { get; set; }

        public EInputDeviceType DecrementInputDeviceType { get; set; }

        public ushort DecrementInputDeviceValue { get; set; }

        public void LoadDefaultSettings()
        {
            Active = _defaults.Active;
            // RateLimitEnabled is not part of the snapshot, so a reset always turns rate limiting
            // on.
            RateLimitEnabled = true;
            PulseDuration = _defaults.PulseDuration;
            IncrementInputDeviceType = _defaults.IncrementInputDeviceType;
            IncrementInputDeviceValue = _defaults.IncrementInputDeviceValue;
            DecrementInputDeviceType = _defaults.DecrementInputDeviceType;
            DecrementInputDeviceValue = _defaults.DecrementInputDeviceValue;
        }

        public void Update(
            in bool active,
            in bool rateLimitEnabled,
            in ushort pulseDuration,
            in EInputDeviceType incrementInputDeviceType,
            in ushort incrementInputDeviceValue,
            in EInputDeviceType decrementInputDeviceType,
            in ushort decrementInputDeviceValue
        )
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
        /// Captures the current settings as the new defaults. Later LoadDefaultSettings calls
        /// return to this state, except that RateLimitEnabled becomes true.
        /// </summary>
        public void InitializeDefaults()
        {
            _defaults = new Defaults(
                IncrementInputDeviceType,
                IncrementInputDeviceValue,
                DecrementInputDeviceType,
                DecrementInputDeviceValue,
                Active,
                PulseDuration);
        }

        /// <summary>
        /// Compares the id and every current setting. The Defaults snapshot is ignored, and a null
        /// argument gives false.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (!(obj is RotaryEncoder other))
                return false;

            return EncoderId == other.EncoderId
                   && IncrementInputDeviceType == other.IncrementInputDeviceType
                   && IncrementInputDeviceValue == other.IncrementInputDeviceValue
                   && DecrementInputDeviceType == other.DecrementInputDeviceType
                   && DecrementInputDeviceValue == other.DecrementInputDeviceValue
                   && Active == other.Active
                   && PulseDuration == other.PulseDuration
                   && RateLimitEnabled == other.RateLimitEnabled;
        }

        [Serializable]
        private class Defaults
        {
            private const ushort DEFAULT_PULSE_DURATION = 20;

            public readonly bool Active;

            public readonly EInputDeviceType DecrementInputDeviceType;

            public readonly ushort DecrementInputDeviceValue;

            public readonly EInputDeviceType IncrementInputDeviceType;

            public readonly ushort IncrementInputDeviceValue;

            public readonly ushort PulseDuration;

            internal Defaults(
                EInputDeviceType incrementDeviceType,
                ushort incrementDeviceValue,
                EInputDeviceType decrementDeviceType,
                ushort decrementDeviceValue,
                bool active,
                ushort pulseDuration
            )
            {
                IncrementInputDeviceType = incrementDeviceType;
                DecrementInputDeviceType = decrementDeviceType;
                IncrementInputDeviceValue = incrementDeviceValue;
                DecrementInputDeviceValue = decrementDeviceValue;
                Active = active;
                PulseDuration = pulseDuration;
            }

            /// <summary>
            /// Sets both device types to None and the pulse duration to 20.
            /// </summary>
            public Defaults(ushort incrementInputDeviceValue, ushort decrementInputDeviceValue, bool active)
                : this(EInputDeviceType.None, incrementInputDeviceValue,
                    EInputDeviceType.None, decrementInputDeviceValue, active, DEFAULT_PULSE_DURATION)
            {
            }
        }
    }
}
