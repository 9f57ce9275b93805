/*
 * Holds the settings of one input: an input id, a secondary function type with its activation
 * time, and two InputConfiguration objects, one primary and one secondary. The public constructors
 * and the SingleOutput factories all chain into one private constructor. That constructor fills in
 * any missing configuration: the primary gets the value input id + 1, and the secondary gets its
 * default. Equals and GetHashCode compare the same fields, but only when SecondaryFunctionType is
 * Single do they ignore the secondary configuration and the activation time. Clone is a
 * MemberwiseClone, so a copy shares both InputConfiguration instances with the original.
 */
using System;
using LibEvremex.Framework;
using LibEvremex.Sim_MagShift_Shared.Enum;

namespace LibEvremex.Sim_MagShift_Shared
{
    public class Settings : ICloneable
    {
        /// <summary>
        /// Both helpers read the configuration directly, so GetHashCode throws
        /// NullReferenceException while either configuration is null.
        /// </summary>
        private int PrimaryInputConfigurationHashCode => PrimaryInputConfiguration.GetHashCode();
        private int SecondaryInputConfigurationHashCode => SecondaryInputConfiguration.GetHashCode();

        public EInputId InputId { get; set; }
        public EFunction SecondaryFunctionType { get; set; }
        public ushort SecondaryFunctionActivationTime { get; set; }
        public InputConfiguration PrimaryInputConfiguration { get; set; }
        public InputConfiguration SecondaryInputConfiguration { get; set; }

        private const ushort SECONDARY_FUNCTION_ACTIVATION_TIME_DEFAULT_VALUE = 100;
        private const EFunction SECONDARY_FUNCTION_TYPE_DEFAULT_VALUE = EFunction.Single;

        /// <summary>
        /// Leaves both configurations null and the enums at their zero values, so
        /// LoadDefaultSettings, Equals and GetHashCode throw until both configurations are
        /// assigned.
        /// </summary>
        public Settings()
        {
        }

        /// <summary>
        /// Passes null configurations to the private constructor, which builds them there; for
        /// example, input 3 gives a primary configuration with the value 4.
        /// </summary>
        public Settings(byte input) : this(input, SECONDARY_FUNCTION_TYPE_DEFAULT_VALUE, SECONDARY_FUNCTION_ACTIVATION_TIME_DEFAULT_VALUE, null)
        {
        }

        public Settings(EInputId input) : this((byte) input)
        {
            
        }

        /// <summary>
        /// Builds both configurations from the flat arguments. The primary's last argument is
        /// inputId + 1, computed as int before the ushort cast, so 255 becomes 256 and does not
        /// wrap. The secondary's last argument is always 1.
        /// </summary>
        public Settings(byte inputId,
                        EFunction secondaryFunctionType,
                        ushort secondaryFunctionActivationTime,
                        EMode primaryInputMode,
                        EInputDeviceType primaryInputInputDeviceType,
                        ushort primaryInputInputDeviceValue,
                        EInputEvent primaryInputActivationEdge,
                        ushort primaryInputPulseDuration,
                        EMode secondaryInputMode,
                        EInputDeviceType secondaryInputInputDeviceType,
                        ushort secondaryInputInputDeviceValue,
                        EInputEvent secondaryInputActivationEdge,
                        ushort secondaryInputPulseDuration) : this(inputId,
                                                                     secondaryFunctionType,
                                                                     secondaryFunctionActivationTime,
                                                                     new InputConfiguration(primaryInputMode,
                                                                                            primaryInputInputDeviceType,
                                                                                            primaryInputInputDeviceValue,
                                                                                            primaryInputActivationEdge,
                                                                                            primaryInputPulseDuration,
                                                                                            (ushort) (inputId + 1)),
                                                                     new InputConfiguration(secondaryInputMode,
                                                                                            secondaryInputInputDeviceType,
                                                                                            secondaryInputInputDeviceValue,
                                                                                            secondaryInputActivationEdge,
                                                                                            secondaryInputPulseDuration,
                                                                                            1))
        {
        }

        private Settings(byte inputId,
                         EFunction secondaryFunctionType,
                         ushort secondaryFunctionActivationTime,
                         InputConfiguration primaryInputConfiguration = null,
                         InputConfiguration secondaryInputConfiguration = null)
        {
            InputId = (EInputId) inputId;

            SecondaryFunctionType           = secondaryFunctionType;
            SecondaryFunctionActivationTime = secondaryFunctionActivationTime;

            // Applies the same input id + 1 rule as the public constructor, so settings built
            // either way agree on this value.
            PrimaryInputConfiguration   = primaryInputConfiguration ?? new InputConfiguration((ushort)((byte) InputId + 1));
            SecondaryInputConfiguration = secondaryInputConfiguration ?? new InputConfiguration();
        }

        /// <summary>
        /// Uses activation time 1000, not the default 100, and fills the secondary with Gamepad
        /// value 1. Because the type is Single, Equals and GetHashCode ignore that secondary
        /// configuration.
        /// </summary>
        public static Settings SingleOutput(byte input, EInputDeviceType deviceType, ushort rawValue)
        {
            return new Settings(input, EFunction.Single, 1000, EMode.Pulse, deviceType, rawValue, EInputEvent.RisingEdge, 100, EMode.Pulse, EInputDeviceType.Gamepad, 1, EInputEvent.RisingEdge, 100);
        }

        /// <summary>
        /// This and the next two wrappers differ only in the device type they pass to SingleOutput.
        /// </summary>
        public static Settings SingleGamepadOutput(byte input, ushort buttonValue)
        {
            return SingleOutput(input, EInputDeviceType.Gamepad, buttonValue);
        }

        public static Settings SingleConsumerMediaOutput(byte input, ushort consumerMediaValue)
        {
            return SingleOutput(input, EInputDeviceType.ConsumerMedia, consumerMediaValue);
        }

        public static Settings SingleKeyboardOutput(byte input, ushort keyboardOutputValue)
        {
            return SingleOutput(input, EInputDeviceType.Keyboard, keyboardOutputValue);
        }

        /// <summary>
        /// Leaves InputId unchanged and resets the configurations in place instead of replacing
        /// them, so any clone sharing those instances sees the reset as well.
        /// </summary>
        public void LoadDefaultSettings()
        {
            SecondaryFunctionType           = SECONDARY_FUNCTION_TYPE_DEFAULT_VALUE;
            SecondaryFunctionActivationTime = SECONDARY_FUNCTION_ACTIVATION_TIME_DEFAULT_VALUE;

            PrimaryInputConfiguration.LoadDefaultSettings();
            SecondaryInputConfiguration.LoadDefaultSettings();
        }

        /// <summary>
        /// Hashes the fields Equals compares; the secondary ones are left out for Single, as
        /// Equals ignores them there.
        /// </summary>
        public override int GetHashCode()
        {
            var isSingle = SecondaryFunctionType.Equals(EFunction.Single);
            // An anonymous type derives its hash from all its property values. Zeroing the two
            // secondary entries makes Single settings that differ only there hash alike.
            var hashCode = new { InputId, SecondaryFunctionType, SecondaryFunctionActivationTime = isSingle ? (ushort) 0 : SecondaryFunctionActivationTime, primaryInputConfigurationHashCode = PrimaryInputConfigurationHashCode, secondaryInputConfigurationHashCode = isSingle ? 0 : SecondaryInputConfigurationHashCode };
            return hashCode.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Null, or any object that is not a Settings, compares unequal.
            if (!(obj is Settings objComparingTo))
            {
                return false;
            }

            var inputIdEquals = InputId.Equals(objComparingTo.InputId);
            // The primary configurations are compared only when the ids match, because &&
            // short-circuits.
            var primaryInputConfigurationEquals = inputIdEquals && PrimaryInputConfiguration.Equals(objComparingTo.PrimaryInputConfiguration);
            var secondaryFunctionTypeEquals = SecondaryFunctionType.Equals(objComparingTo.SecondaryFunctionType);
            bool secondaryFunctionActivationTimeEquals;

            // Example: two Single settings with the same id and primary configuration but
            // activation times 100 and 1000 reach the return true and are equal.
            if (inputIdEquals && primaryInputConfigurationEquals && secondaryFunctionTypeEquals)
            {
                if (!SecondaryFunctionType.Equals(EFunction.Single))
                {
                    var secondaryInputConfigurationEquals = SecondaryInputConfiguration.Equals(objComparingTo.SecondaryInputConfiguration);
                    secondaryFunctionActivationTimeEquals = SecondaryFunctionActivationTime.Equals(objComparingTo.SecondaryFunctionActivationTime);
                    return secondaryInputConfigurationEquals && secondaryFunctionActivationTimeEquals;
                }

                return true;
            }

            return false;
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
