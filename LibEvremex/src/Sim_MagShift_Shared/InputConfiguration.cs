/*
 * Holds the settings for one input: mode, device type, device value, activation edge and pulse
 * duration. The constructors either apply defaults through LoadDefaultSettings or take explicit
 * values, and each instance keeps its own default device value for LoadDefaultSettings to restore
 * later. Equals and GetHashCode compare only the five public properties, so two instances with the
 * same settings are equal even when their stored default device values differ.
 */
#region

using LibEvremex.Sim_MagShift_Shared.Enum;

#endregion

namespace LibEvremex.Sim_MagShift_Shared
{
    public class InputConfiguration
    {
        private const EMode MODE_DEFAULT_VALUE = EMode.Hold;
        private const EInputDeviceType INPUT_DEVICE_TYPE_DEFAULT_VALUE = EInputDeviceType.Gamepad;

        /// <summary>
        /// Kept per instance rather than as a constant so the full constructor can change what
        /// LoadDefaultSettings restores. It stays 1 unless a constructor supplies another value.
        /// </summary>
        private ushort _inputDeviceValueDefaultValue = 1;

        private const EInputEvent ACTIVATION_EDGE_DEFAULT_VALUE = EInputEvent.RisingEdge;
        private const ushort PULSEDURATION_DEFAULT_VALUE = 100;

        public EMode Mode { get; set; }
        public EInputDeviceType InputDeviceType { get; set; }
        public ushort InputDeviceValue { get; set; }
        public EInputEvent ActivationEdge { get; set; }
        public ushort PulseDuration { get; set; }

        public InputConfiguration()
        {
            // The field initializer has already run, so the parameterless constructor ends with
            // InputDeviceValue set to 1.
            LoadDefaultSettings();
        }

        /// <summary>
        /// This starts in Hold mode, as LoadDefaultSettings does. The given value also becomes the
        /// one LoadDefaultSettings restores.
        /// </summary>
        public InputConfiguration(ushort inputDeviceValueDefaultValue) : this(EMode.Hold, EInputDeviceType.Gamepad,
            inputDeviceValueDefaultValue, EInputEvent.RisingEdge, PULSEDURATION_DEFAULT_VALUE,
            inputDeviceValueDefaultValue)
        {
        }

        /// <summary>
        /// The last parameter sets only the value that LoadDefaultSettings will restore later. The
        /// current InputDeviceValue comes from inputDeviceValue. For example, (…, 5, …, 1) starts
        /// at 5 and resets to 1.
        /// </summary>
        public InputConfiguration(EMode mode, EInputDeviceType inputDeviceType, ushort inputDeviceValue,
            EInputEvent activationEdge, ushort pulseDuration, ushort inputDeviceValueDefaultValue = 1)
        {
            Mode = mode;
            InputDeviceType = inputDeviceType;
            InputDeviceValue = inputDeviceValue;
            ActivationEdge = activationEdge;
            PulseDuration = pulseDuration;
            _inputDeviceValueDefaultValue = inputDeviceValueDefaultValue;
        }

        public void LoadDefaultSettings()
        {
            Mode = MODE_DEFAULT_VALUE;
            InputDeviceType = INPUT_DEVICE_TYPE_DEFAULT_VALUE;
            InputDeviceValue = _inputDeviceValueDefaultValue;
            ActivationEdge = ACTIVATION_EDGE_DEFAULT_VALUE;
            PulseDuration = PULSEDURATION_DEFAULT_VALUE;
        }

        /// <summary>
        /// The anonymous type combines the hashes of the five current property values. Because
        /// every property has a public setter, the hash changes whenever a setting changes.
        /// </summary>
        public override int GetHashCode()
        {
            return new
            {
                Mode,
                InputDeviceType,
                InputDeviceValue,
                ActivationEdge,
                PulseDuration
            }.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // A null argument or an object of another type fails the pattern match, so the method
            // returns false.
            if (!(obj is InputConfiguration other)) return false;

            return Mode == other.Mode &&
                   InputDeviceType == other.InputDeviceType &&
                   InputDeviceValue == other.InputDeviceValue &&
                   ActivationEdge == other.ActivationEdge &&
                   PulseDuration == other.PulseDuration;
        }
    }
}
