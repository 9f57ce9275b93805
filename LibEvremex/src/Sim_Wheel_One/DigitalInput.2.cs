/*
 * Holds the settings of one digital input on the wheel: an ID, a secondary-function mode with its
 * interval, an input filter time, and two Configuration objects for the primary and secondary
 * outputs. The static factories all go through SingleOutput, which fills both configurations
 * through the public constructor. That constructor builds the two Configuration objects and passes
 * them to the private constructor, which assigns them. LoadDefaultSettings and Update change the
 * existing Configuration objects in place. Equals compares the secondary side only when the mode
 * is Or or And.
 */
using System;
using System.Xml.Serialization;
using LibEvremex.Framework;
using LibEvremex.Sim_Wheel_One.Enum;

namespace LibEvremex.Sim_Wheel_One
{
    [Serializable]
    public class DigitalInput
    {
        /// <summary>
        /// Used both as the interval that LoadDefaultSettings restores and as the interval that
        /// SingleOutput sets.
        /// </summary>
        public const ushort DefaultSecondaryFunctionDelay = 500;
        public EDigitalInputId InputId { get; set; }
        public ESecondaryFunctionType SecondaryFunctionType { get; set; }
        public ushort SecondaryFunctionInterval { get; set; }
        public byte InputFilterTime { get; set; }
        public Configuration PrimaryInputConfiguration { get; set; }
        public Configuration SecondaryInputConfiguration { get; set; }

        /// <summary>
        /// After this constructor both configuration properties are null until assigned, so
        /// LoadDefaultSettings and Update throw on such an instance until then.
        /// </summary>
        public DigitalInput() { }

        /// <summary>
        /// Builds a fresh Configuration for each side from its five values; each Configuration also
        /// stores its device type and value as its own reset target.
        /// </summary>
        public DigitalInput(EDigitalInputId inputId,
                            ESecondaryFunctionType secondaryFunctionType,
                            ushort secondaryFunctionInterval,
                            EActivationType primaryActivationType,
                            EInputDeviceType primaryInputDeviceType,
                            ushort primaryInputDeviceValue,
                            EActivationEdge primaryEdge,
                            ushort primaryPulseDuration,
                            EActivationType secondaryActivationType,
                            EInputDeviceType secondaryInputDeviceType,
                            ushort secondaryInputDeviceValue,
                            EActivationEdge secondaryEdge,
                            ushort secondaryPulseDuration)
            : this(inputId,
                   secondaryFunctionType,
                   secondaryFunctionInterval,
                   new Configuration(primaryActivationType,
                                     primaryInputDeviceType,
                                     primaryInputDeviceValue,
                                     primaryEdge,
                                     primaryPulseDuration),
                   new Configuration(secondaryActivationType,
                                     secondaryInputDeviceType,
                                     secondaryInputDeviceValue,
                                     secondaryEdge,
                                     secondaryPulseDuration))
        { }

        private DigitalInput(EDigitalInputId inputId,
                            ESecondaryFunctionType secondaryFunctionType,
                            ushort secondaryFunctionInterval,
                            Configuration primaryInputConfiguration,
                            Configuration secondaryInputConfiguration)
        {
            InputId = inputId;
            SecondaryFunctionType = secondaryFunctionType;
            SecondaryFunctionInterval = secondaryFunctionInterval;
            PrimaryInputConfiguration = primaryInputConfiguration;
            SecondaryInputConfiguration = secondaryInputConfiguration;
        }

        /// <summary>
        /// Resets the mode to Single and the interval to 500, then resets each configuration to its
        /// stored defaults; InputFilterTime and InputId are left as they are.
        /// </summary>
        public void LoadDefaultSettings()
        {
            SecondaryFunctionType = ESecondaryFunctionType.Single;
            SecondaryFunctionInterval = DefaultSecondaryFunctionDelay;
            PrimaryInputConfiguration.LoadDefaultSettings();
            SecondaryInputConfiguration.LoadDefaultSettings();
        }

        [Serializable]
        public class Configuration
        {
            public EActivationType ActivationType { get; set; }
            public EInputDeviceType InputDeviceType { get; set; }
            public ushort InputDeviceValue { get; set; }
            public EActivationEdge Edge { get; set; }
            public ushort PulseDuration { get; set; }
            
            /// <summary>
            /// Set only in constructors; LoadDefaultSettings copies these two fields back into
            /// InputDeviceType and InputDeviceValue.
            /// </summary>
            private readonly EInputDeviceType _inputDeviceTypeDefaultValue;
            private readonly ushort _inputDeviceValueDefaultValue;
            /// <summary>
            /// The fields are still zero here, so InputDeviceType and InputDeviceValue take the
            /// enum's zero value and 0.
            /// </summary>
            public Configuration()
            {
                LoadDefaultSettings();
            }

            /// <summary>
            /// The chained constructor runs first, before these fields are set. LoadDefaultSettings
            /// is therefore called again afterwards, so the public properties hold the given values.
            /// </summary>
            public Configuration(EInputDeviceType inputDeviceTypeDefaultValue, ushort inputDeviceValueDefaultValue)
                :this()
            {
                _inputDeviceTypeDefaultValue = inputDeviceTypeDefaultValue;
                _inputDeviceValueDefaultValue = inputDeviceValueDefaultValue;
                LoadDefaultSettings();
            }

            /// <summary>
            /// The given device type and value also become the values that LoadDefaultSettings
            /// restores, so a later reset keeps this input's own mapping.
            /// </summary>
            public Configuration(EActivationType type,
                                 EInputDeviceType inputDeviceType,
                                 ushort inputDeviceValue,
                                 EActivationEdge edge,
                                 ushort pulseDuration)
            {
                ActivationType = type;
                InputDeviceType = inputDeviceType;
                InputDeviceValue = inputDeviceValue;
                Edge = edge;
                PulseDuration = pulseDuration;
                _inputDeviceTypeDefaultValue = inputDeviceType;
                _inputDeviceValueDefaultValue = inputDeviceValue;
            }

            /// <summary>
            /// Only the device type and value come from the stored fields; activation type Hold,
            /// rising edge and a pulse duration of 30 are fixed for every instance.
            /// </summary>
            public void LoadDefaultSettings()
            {
                ActivationType = EActivationType.Hold;
                InputDeviceType = _inputDeviceTypeDefaultValue;
                InputDeviceValue = _inputDeviceValueDefaultValue;
                Edge = EActivationEdge.RisingEdge;
                PulseDuration = 30;
            }

            /// <summary>
            /// Compares all five public properties; the stored default fields are not part of
            /// equality.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (ReferenceEquals(this, obj))
                    return true;
                if (!(obj is Configuration cfg))
                    return false;
                return ActivationType == cfg.ActivationType
                    && InputDeviceType == cfg.InputDeviceType
                    && InputDeviceValue == cfg.InputDeviceValue
                    && Edge == cfg.Edge
                    && PulseDuration == cfg.PulseDuration;
            }
        }

        /// <summary>
        /// Disables the secondary function and sets a 500 interval. The primary side holds the
        /// given device and value with a rising edge and a pulse of 100. The secondary side is set
        /// to joystick button 1, hold, rising edge, pulse 100.
        /// </summary>
        public static DigitalInput SingleOutput(EDigitalInputId inputId, EInputDeviceType deviceType, ushort rawValue) {
            return new DigitalInput(inputId,
                                    ESecondaryFunctionType.Disabled,
                                    DefaultSecondaryFunctionDelay,
                                    EActivationType.Hold,
                                    deviceType,
                                    rawValue,
                                    EActivationEdge.RisingEdge,
                                    100,
                                    EActivationType.Hold,
                                    EInputDeviceType.JoystickButton,
                                    1,
                                    EActivationEdge.RisingEdge,
                                    100);
        }

        public static DigitalInput SingleJoystickButtonOutput(EDigitalInputId inputId, ushort buttonValue)
        {
            return SingleOutput(inputId, EInputDeviceType.JoystickButton, buttonValue);
        }

        /// <summary>
        /// Packs the hat-switch ID into the high byte and the direction into the low byte; e.g.
        /// hatSwitch casting to 1 and direction to 3 give 0x0103.
        /// </summary>
        public static DigitalInput SingleJoystickHatswitchOutput(EDigitalInputId inputId, EHatSwitchId hatSwitch, EHatswitchDirection direction)
        {
            return SingleOutput(inputId, EInputDeviceType.JoystickHatswitch, (ushort)(((byte)hatSwitch << 8) | (byte)direction));
        }

        public static DigitalInput SingleConsumerMediaOutput(EDigitalInputId inputId, ushort consumerMediaValue)
        {
            return SingleOutput(inputId, EInputDeviceType.Consumer, consumerMediaValue);
        }

        public static DigitalInput SingleKeyboardOutput(EDigitalInputId inputId, ushort keyboardOutputValue)
        {
            return SingleOutput(inputId, EInputDeviceType.Keyboard, keyboardOutputValue);
        }

        [XmlIgnore]
        public bool IsFnToggleOrFnHoldOrDisabled => SecondaryFunctionType == ESecondaryFunctionType.FnHold
                                                 || SecondaryFunctionType == ESecondaryFunctionType.FnToggle
                                                 || SecondaryFunctionType == ESecondaryFunctionType.Disabled;

        /// <summary>
        /// Overwrites every setting except InputId by assigning into the existing Configuration
        /// objects, which must therefore be non-null.
        /// </summary>
        public void Update(in ESecondaryFunctionType secondaryFunctionType, in ushort secondaryFunctionInterval, in byte inputFilterTime,
                           in EActivationType primaryType, in EActivationEdge primaryEdge, in ushort primaryPulseDuration, in EInputDeviceType primaryInputDeviceType, in ushort primaryInputDeviceValue,
                           in EActivationType secondaryType, in EActivationEdge secondaryEdge, in ushort secondaryPulseDuration, in EInputDeviceType secondaryInputDeviceType, in ushort secondaryInputDeviceValue) {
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

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
                return true;
            if (!(obj is DigitalInput item))
            {
                return false;
            }

            // InputFilterTime is not compared.
            var isEqual = InputId == item.InputId
                          && PrimaryInputConfiguration.Equals(item.PrimaryInputConfiguration)
                          && SecondaryFunctionType == item.SecondaryFunctionType;
            // The interval and secondary configuration only count for Or and And; in any other
            // mode, two inputs that differ only there are equal.
            if (SecondaryFunctionType.Equals(ESecondaryFunctionType.Or) || SecondaryFunctionType.Equals(ESecondaryFunctionType.And))
            {
                isEqual = isEqual && SecondaryFunctionInterval == item.SecondaryFunctionInterval
                          && SecondaryInputConfiguration.Equals(item.SecondaryInputConfiguration);
            }

            return isEqual;
        }
    }
}
