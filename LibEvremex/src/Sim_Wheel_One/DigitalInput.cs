/*
 * Describes how one digital input maps to output: an input id, a secondary-function mode with its
 * interval and a filter time, plus a primary and a secondary Configuration, each holding
 * activation type, output device type and value, edge and pulse duration. The static Single*
 * factories all funnel into SingleOutput, which builds an input whose secondary function is
 * disabled. Update overwrites the settings in place, while LoadDefaultSettings resets the mode and
 * interval and asks each Configuration to restore its own remembered device type and value.
 * Equality ignores the secondary half unless the mode is Or or And, and never looks at
 * InputFilterTime.
 */
using System;
using System.Xml.Serialization;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.Protocol.Common;

namespace LibEvremex.Sim_Wheel_One
{
    /// <summary>
    /// Public settable properties and a public parameterless constructor let XmlSerializer
    /// round-trip this type; the derived flag below is kept out of the XML with XmlIgnore.
    /// </summary>
    [Serializable]
    public class DigitalInput
    {
        /// <summary>
        /// Stores both Configuration objects as given; InputFilterTime is not set here and stays 0.
        /// </summary>
        private DigitalInput(EDigitalInputId inputId, ESecondaryFunctionType secondaryFunctionType, ushort secondaryFunctionInterval,
            Configuration primaryInputConfiguration, Configuration secondaryInputConfiguration)
        {
            InputId = inputId;
            SecondaryFunctionType = secondaryFunctionType;
            SecondaryFunctionInterval = secondaryFunctionInterval;
            PrimaryInputConfiguration = primaryInputConfiguration;
            SecondaryInputConfiguration = secondaryInputConfiguration;
        }
        /// <summary>
        /// Builds each Configuration with its five-argument constructor, so each one remembers the
        /// given device type and value as what its LoadDefaultSettings later restores; here the
        /// order is activation type, device type, device value, edge, pulse duration.
        /// </summary>
        public DigitalInput(EDigitalInputId inputId, ESecondaryFunctionType secondaryFunctionType, ushort secondaryFunctionInterval,
            EActivationType primaryActivationType, EInputDeviceType primaryInputDeviceType, ushort primaryInputDeviceValue, EActivationEdge primaryEdge, ushort primaryPulseDuration,
            EActivationType secondaryActivationType, EInputDeviceType secondaryInputDeviceType, ushort secondaryInputDeviceValue, EActivationEdge secondaryEdge, ushort secondaryPulseDuration)
            : this(inputId, secondaryFunctionType, secondaryFunctionInterval,
            new Configuration(primaryActivationType, primaryInputDeviceType, primaryInputDeviceValue, primaryEdge, primaryPulseDuration),
            new Configuration(secondaryActivationType, secondaryInputDeviceType, secondaryInputDeviceValue, secondaryEdge, secondaryPulseDuration))
        {
        }
        /// <summary>
        /// Leaves both Configuration properties null until they are assigned, and
        /// LoadDefaultSettings, Update and Equals dereference them, so they must be set before
        /// those are called.
        /// </summary>
        public DigitalInput()
        {
        }

        public EDigitalInputId InputId { get; set; }
        public ESecondaryFunctionType SecondaryFunctionType { get; set; }
        public ushort SecondaryFunctionInterval { get; set; }
        /// <summary>
        /// No constructor or LoadDefaultSettings writes this, only Update or the setter, and Equals
        /// does not compare it.
        /// </summary>
        public byte InputFilterTime { get; set; }

        public Configuration PrimaryInputConfiguration { get; set; }
        
        public Configuration SecondaryInputConfiguration { get; set; }

        /// <summary>
        /// Computed from SecondaryFunctionType, so it is not serialized; true for FnHold, FnToggle
        /// and Disabled, false for the other modes such as Single, Or and And.
        /// </summary>
        [XmlIgnore]
        public bool IsFnToggleOrFnHoldOrDisabled =>
            SecondaryFunctionType == ESecondaryFunctionType.FnHold ||
            SecondaryFunctionType == ESecondaryFunctionType.FnToggle ||
            SecondaryFunctionType == ESecondaryFunctionType.Disabled;

        /// <summary>
        /// Leaves InputId and InputFilterTime unchanged; each Configuration goes back to Hold,
        /// RisingEdge and pulse 30 with the device type and value it stored when it was
        /// constructed.
        /// </summary>
        public void LoadDefaultSettings()
        {
            SecondaryFunctionType = ESecondaryFunctionType.Single;
            SecondaryFunctionInterval = DefaultSecondaryFunctionDelay;

            PrimaryInputConfiguration.LoadDefaultSettings();
            SecondaryInputConfiguration.LoadDefaultSettings();
        }

        /// <summary>
        /// Builds an input with the secondary function disabled and joystick button value 1 as its
        /// secondary output. The pulse durations here are 100, but Configuration.LoadDefaultSettings
        /// later resets them to 30.
        /// </summary>
        public static DigitalInput SingleOutput(EDigitalInputId inputId, EInputDeviceType deviceType, ushort rawValue)
        {
            // The secondary half is filled only so the object is complete; with mode Disabled,
            // Equals ignores it.
            return new DigitalInput(inputId, ESecondaryFunctionType.Disabled, DefaultSecondaryFunctionDelay,
                EActivationType.Hold, deviceType, rawValue, EActivationEdge.RisingEdge, 100,
                EActivationType.Hold, EInputDeviceType.JoystickButton, 1, EActivationEdge.RisingEdge, 100);
        }

        public static DigitalInput SingleJoystickButtonOutput(EDigitalInputId inputId, ushort buttonValue)
        {
            return SingleOutput(inputId, EInputDeviceType.JoystickButton, buttonValue);
        }

        public static DigitalInput SingleJoystickHatswitchOutput(EDigitalInputId inputId, 
            EHatSwitchId hatSwitch, EHatswitchDirection direction)
        {
            // Hat switch id goes into the high byte and direction into the low byte, each cast to
            // byte first; for example hat 1 with direction 3 gives (1 << 8) | 3 = 0x0103 = 259.
            return SingleOutput(inputId, EInputDeviceType.JoystickHatswitch, (ushort) ((byte) hatSwitch << 8 | (byte) direction));
        }

        public static DigitalInput SingleConsumerMediaOutput(EDigitalInputId inputId, ushort consumerMediaValue)
        {
            return SingleOutput(inputId, EInputDeviceType.Consumer, consumerMediaValue);
        }

        public static DigitalInput SingleKeyboardOutput(EDigitalInputId inputId, ushort keyboardOutputValue)
        {
            return SingleOutput(inputId, EInputDeviceType.Keyboard, keyboardOutputValue);
        }

        /// <summary>
        /// Writes into the existing Configuration objects instead of replacing them, so their
        /// remembered defaults survive; the order per half is activation type, edge, pulse, device
        /// type, device value, unlike the constructor.
        /// </summary>
        public void Update(in ESecondaryFunctionType secondaryFunctionType, in ushort secondaryFunctionInterval, in byte inputFilterTime, 
            in EActivationType primaryType, in EActivationEdge primaryEdge, in ushort primaryPulseDuration, in EInputDeviceType primaryInputDeviceType, in ushort primaryInputDeviceValue,
            in EActivationType secondaryType, in EActivationEdge secondaryEdge, in ushort secondaryPulseDuration, in EInputDeviceType secondaryInputDeviceType, in ushort secondaryInputDeviceValue)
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

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (!(obj is DigitalInput di))
            {
                return false;
            }

            // Id, primary configuration and mode are always compared; e.g. two inputs in mode
            // Single that differ only in interval or secondary configuration are equal.
            var result = InputId == di.InputId && PrimaryInputConfiguration.Equals(di.PrimaryInputConfiguration) && SecondaryFunctionType == di.SecondaryFunctionType;

            // The mode is read from this instance only, but result already requires both modes to
            // match, so either side gives the same answer.
            if (SecondaryFunctionType.Equals(ESecondaryFunctionType.Or) || SecondaryFunctionType.Equals(ESecondaryFunctionType.And))
            {
                result = result && SecondaryFunctionInterval == di.SecondaryFunctionInterval &&
                            SecondaryInputConfiguration.Equals(di.SecondaryInputConfiguration);
            }

            return result;
        }

        /// <summary>
        /// One output mapping: device type and value, activation type, edge and pulse duration,
        /// plus the device type and value that LoadDefaultSettings restores.
        /// </summary>
        [Serializable]
        public class Configuration
        {
            /// <summary>
            /// Defaults load at once, with the remembered device type and value still at the
            /// default values of their types.
            /// </summary>
            public Configuration()
            {
                LoadDefaultSettings();
            }

            /// <summary>
            /// this() runs LoadDefaultSettings before the two readonly fields below are set, so
            /// it is called again once they are, giving InputDeviceType and InputDeviceValue
            /// the given defaults.
            /// </summary>
            public Configuration(EInputDeviceType inputDeviceTypeDefaultValue, ushort inputDeviceValueDefaultValue)
                : this()
            {
                _inputDeviceTypeDefaultValue = inputDeviceTypeDefaultValue;
                _inputDeviceValueDefaultValue = inputDeviceValueDefaultValue;
                LoadDefaultSettings();
            }

            /// <summary>
            /// Stores the given device type and value as the reset target; it does not call
            /// LoadDefaultSettings, so the given activation type, edge and pulse stay until a
            /// reset.
            /// </summary>
            public Configuration(EActivationType type, EInputDeviceType inputDeviceType, ushort inputDeviceValue, EActivationEdge edge, ushort pulseDuration)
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

            /// <summary>
            /// The device type and value come from the readonly fields, so what a reset produces
            /// depends on which constructor built this object.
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
            /// Assigned only in constructors, so Update and the setters change the live mapping
            /// without moving the reset target.
            /// </summary>
            private readonly EInputDeviceType _inputDeviceTypeDefaultValue;
            private readonly ushort _inputDeviceValueDefaultValue;

            /// <summary>
            /// Compares the five live settings only; two mappings with different reset targets can
            /// still be equal.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (ReferenceEquals(this, obj))
                {
                    return true;
                }

                if (!(obj is Configuration c))
                {
                    return false;
                }

                return ActivationType == c.ActivationType &&
                       InputDeviceType == c.InputDeviceType &&
                       InputDeviceValue == c.InputDeviceValue &&
                       Edge == c.Edge &&
                       PulseDuration == c.PulseDuration;
            }
        }

        /// <summary>
        /// Interval that LoadDefaultSettings and SingleOutput give the secondary function.
        /// </summary>
        public const ushort DefaultSecondaryFunctionDelay = 500;
    }
}
