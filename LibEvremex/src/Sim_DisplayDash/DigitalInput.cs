/*
 * Holds the mapping of one digital input to what it outputs. It has a primary and a secondary
 * Configuration. Each Configuration sets an activation type, an edge, a pulse duration, and an
 * output device type with its value. A secondary-function type and an interval govern how the two
 * halves combine. The public constructor packs its flat argument list into two Configuration
 * objects and passes them to the private constructor, and the static Single* factories build a
 * primary-only mapping with the secondary function disabled. Update overwrites settings in place,
 * LoadDefaultSettings resets them, and Equals compares the secondary half only when the secondary
 * function is Or or And.
 */
using System;
using LibEvremex.Sim_Wheel_One.Enum;

namespace LibEvremex.Sim_DisplayDash
{
    [Serializable]
    public class DigitalInput
    {
        public const ushort DefaultSecondaryFunctionDelay = 500;

        /// <summary>
        /// Leaves both Configuration properties null until they are set. LoadDefaultSettings and
        /// Update dereference them, so both throw NullReferenceException on such an instance.
        /// </summary>
        public DigitalInput()
        {
        }

        /// <summary>
        /// Builds both Configurations from the flat arguments. Each Configuration also records its
        /// given device type and value as the defaults its own LoadDefaultSettings restores.
        /// </summary>
        public DigitalInput(
            EDigitalInputId inputId,
            ESecondaryFunctionType secondaryFunctionType
            , ushort secondaryFunctionInterval
            ,
            EActivationType primaryActivationType
            , EInputDeviceType primaryInputDeviceType
            , ushort primaryInputDeviceValue
            , EActivationEdge primaryEdge
            , ushort primaryPulseDuration
            ,
            EActivationType secondaryActivationType
            , EInputDeviceType secondaryInputDeviceType
            , ushort secondaryInputDeviceValue
            , EActivationEdge secondaryEdge
            , ushort secondaryPulseDuration
        )
            : this(
                inputId
                ,
                secondaryFunctionType
                , secondaryFunctionInterval
                ,
                new Configuration(primaryActivationType, primaryInputDeviceType, primaryInputDeviceValue,
                    primaryEdge, primaryPulseDuration)
                ,
                new Configuration(secondaryActivationType, secondaryInputDeviceType, secondaryInputDeviceValue,
                    secondaryEdge, secondaryPulseDuration))
        {
        }

        private DigitalInput(
            EDigitalInputId inputId,
            ESecondaryFunctionType secondaryFunctionType
            , ushort secondaryFunctionInterval
            ,
            Configuration primaryInputConfiguration
            , Configuration secondaryInputConfiguration
        )
        {
            InputId = inputId;
            SecondaryFunctionType = secondaryFunctionType;
            SecondaryFunctionInterval = secondaryFunctionInterval;

            PrimaryInputConfiguration = primaryInputConfiguration;
            SecondaryInputConfiguration = secondaryInputConfiguration;
        }

        public EDigitalInputId InputId { get; set; }

        public ESecondaryFunctionType SecondaryFunctionType { get; set; }

        public ushort SecondaryFunctionInterval { get; set; }
        /// <summary>
        /// Set only through Update or this setter. No constructor or LoadDefaultSettings assigns
        /// it, and Equals does not compare it.
        /// </summary>
        public byte InputFilterTime { get; set; }

        public Configuration PrimaryInputConfiguration { get; set; }
        public Configuration SecondaryInputConfiguration { get; set; }

        /// <summary>
        /// Derived from SecondaryFunctionType and excluded from XML, so it is neither written nor
        /// read back.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool IsFnToggleOrFnHoldOrDisabled =>
            SecondaryFunctionType == ESecondaryFunctionType.FnHold ||
            SecondaryFunctionType == ESecondaryFunctionType.FnToggle ||
            SecondaryFunctionType == ESecondaryFunctionType.Disabled;

        /// <summary>
        /// Resets the secondary function to Single with the default interval. Each Configuration
        /// falls back to Hold, rising edge, pulse 30, and the device type and value it was created
        /// with.
        /// </summary>
        public void LoadDefaultSettings()
        {
            SecondaryFunctionType = ESecondaryFunctionType.Single;
            SecondaryFunctionInterval = DefaultSecondaryFunctionDelay;
            PrimaryInputConfiguration.LoadDefaultSettings();
            SecondaryInputConfiguration.LoadDefaultSettings();
        }

        /// <summary>
        /// The primary half holds the given device type and raw value with Hold, rising edge and
        /// pulse 100. The secondary half is a Hold on device type None with value 1. Because the
        /// secondary function is Disabled, Equals ignores that secondary half.
        /// </summary>
        public static DigitalInput SingleOutput(
            EDigitalInputId inputId,
            EInputDeviceType deviceType,
            ushort rawValue)
        {
            return new DigitalInput(
                inputId,
                ESecondaryFunctionType.Disabled,
                DefaultSecondaryFunctionDelay,

                EActivationType.Hold,
                deviceType,
                rawValue,
                EActivationEdge.RisingEdge,
                100,

                EActivationType.Hold,
                EInputDeviceType.None,
                1,
                EActivationEdge.RisingEdge,
                100
            );
        }

        public static DigitalInput SingleJoystickButtonOutput(EDigitalInputId inputId, ushort buttonValue)
        {
            return SingleOutput(
                inputId,
                EInputDeviceType.JoystickButton,
                buttonValue);
        }

        /// <summary>
        /// Packs the hat switch into the high byte and the direction into the low byte. A hat
        /// switch valued 1 with a direction valued 3 gives 0x0103 (259). Both enums are cast to
        /// byte first, so only their low eight bits survive.
        /// </summary>
        public static DigitalInput SingleJoystickHatswitchOutput(EDigitalInputId inputId, EHatSwitchId hatSwitch,
            EHatswitchDirection direction)
        {
            return SingleOutput(
                inputId,
                EInputDeviceType.JoystickHatswitch,
                (ushort)((byte)hatSwitch << 8 | (byte)direction));
        }

        public static DigitalInput SingleConsumerMediaOutput(EDigitalInputId inputId, ushort consumerMediaValue)
        {
            return SingleOutput(
                inputId,
                EInputDeviceType.Consumer,
                consumerMediaValue);
        }

        public static DigitalInput SingleKeyboardOutput(EDigitalInputId inputId, ushort keyboardOutputValue)
        {
            return SingleOutput(
                inputId,
                EInputDeviceType.Keyboard,
                keyboardOutputValue);
        }

        /// <summary>
        /// Writes into the existing Configuration objects rather than replacing them, so anyone
        /// holding PrimaryInputConfiguration or SecondaryInputConfiguration sees the new values.
        /// The defaults each Configuration remembers stay unchanged.
        /// </summary>
        public void Update(
            in ESecondaryFunctionType secondaryFunctionType,
            in ushort secondaryFunctionInterval,
            in byte inputFilterTime,
            in EActivationType primaryType,
            in EActivationEdge primaryEdge,
            in ushort primaryPulseDuration,
            in EInputDeviceType primaryInputDeviceType,
            in ushort primaryInputDeviceValue,
            in EActivationType secondaryType,
            in EActivationEdge secondaryEdge,
            in ushort secondaryPulseDuration,
            in EInputDeviceType secondaryInputDeviceType,
            in ushort secondaryInputDeviceValue
        )
        {
            SecondaryFunctionType = secondaryFunctionType;
            SecondaryFunctionInterval = secondaryFunctionInterval;
            InputFilterTime = inputFilterTime;

            PrimaryInputConfiguration.ActivationType = primaryType;
            PrimaryInputConfiguration.Edge = primaryEdge;
            PrimaryInputConfiguration.PulseDuration = primaryPulseDuration;
            PrimaryInputConfiguration.InputDeviceType = primaryInputDeviceType;
            PrimaryInputConfiguration.InputDeviceValue = primaryInputDeviceValue;

            SecondaryInputConfiguration.ActivationType = secondaryType;
            SecondaryInputConfiguration.Edge = secondaryEdge;
            SecondaryInputConfiguration.PulseDuration = secondaryPulseDuration;
            SecondaryInputConfiguration.InputDeviceType = secondaryInputDeviceType;
            SecondaryInputConfiguration.InputDeviceValue = secondaryInputDeviceValue;
        }

        public override bool Equals(object? obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            if (!(obj is DigitalInput data))
                return false;

            // Two inputs are equal when their id, primary configuration and secondary function
            // type match.
            var result = InputId == data.InputId &&
                         PrimaryInputConfiguration.Equals(data.PrimaryInputConfiguration) &&
                         SecondaryFunctionType == data.SecondaryFunctionType;

            // The interval and the secondary configuration count only for Or and And. Under any
            // other secondary function type, inputs that differ only there are equal.
            if (SecondaryFunctionType.Equals(ESecondaryFunctionType.Or) ||
                SecondaryFunctionType.Equals(ESecondaryFunctionType.And))
            {
                result = result &&
                         SecondaryFunctionInterval == data.SecondaryFunctionInterval &&
                         SecondaryInputConfiguration.Equals(data.SecondaryInputConfiguration);
            }

            return result;
        }

        /// <summary>
        /// Settings for one of the two activations. The two readonly defaults are fixed at
        /// construction and restored by LoadDefaultSettings. With the parameterless constructor
        /// they keep the default values of their types.
        /// </summary>
        [Serializable]
        public class Configuration
        {
            private readonly EInputDeviceType _inputDeviceTypeDefaultValue;
            private readonly ushort _inputDeviceValueDefaultValue;

            public Configuration()
            {
                LoadDefaultSettings();
            }

            /// <summary>
            /// this() runs LoadDefaultSettings before the defaults below are assigned, so it runs
            /// again once they are, giving InputDeviceType and InputDeviceValue the given defaults.
            /// </summary>
            public Configuration(EInputDeviceType inputDeviceTypeDefaultValue, ushort inputDeviceValueDefaultValue)
                : this()
            {
                _inputDeviceTypeDefaultValue = inputDeviceTypeDefaultValue;
                _inputDeviceValueDefaultValue = inputDeviceValueDefaultValue;
                LoadDefaultSettings();
            }

            /// <summary>
            /// Uses the given device type and value both as current settings and as the defaults
            /// that LoadDefaultSettings restores. It does not call LoadDefaultSettings, so the
            /// other three settings keep the values given here.
            /// </summary>
            public Configuration(
                EActivationType type
                , EInputDeviceType inputDeviceType
                , ushort inputDeviceValue
                , EActivationEdge edge
                , ushort pulseDuration
            )
            {
                ActivationType = type;
                InputDeviceType = inputDeviceType;
                InputDeviceValue = inputDeviceValue;
                Edge = edge;
                PulseDuration = pulseDuration;

                _inputDeviceTypeDefaultValue = inputDeviceType;
                _inputDeviceValueDefaultValue = inputDeviceValue;
            }

            public EActivationType ActivationType { get; set; }

            public EInputDeviceType InputDeviceType { get; set; }

            public ushort InputDeviceValue { get; set; }

            public EActivationEdge Edge { get; set; }

            public ushort PulseDuration { get; set; }

            public void LoadDefaultSettings()
            {
                ActivationType = EActivationType.Hold;
                InputDeviceType = _inputDeviceTypeDefaultValue;
                InputDeviceValue = _inputDeviceValueDefaultValue;
                Edge = EActivationEdge.RisingEdge;
                PulseDuration = 30;
            }

            /// <summary>
            /// Compares the five current settings only; the remembered defaults do not count. A
            /// null or non-Configuration argument gives false.
            /// </summary>
            public override bool Equals(object? obj)
            {
                if (ReferenceEquals(this, obj))
                    return true;

                return obj is Configuration data &&
                       ActivationType == data.ActivationType &&
                       InputDeviceType == data.InputDeviceType &&
                       InputDeviceValue == data.InputDeviceValue &&
                       Edge == data.Edge &&
                       PulseDuration == data.PulseDuration;
            }
        }
    }
}
