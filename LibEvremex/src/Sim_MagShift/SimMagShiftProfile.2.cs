/*
 * Holds the settings for the three buttons next to the two lever inputs kept by the base class.
 * Each setter raises its own per-input event and then the profile-wide event, but only when the
 * value differs. SetInputSettings assembles one Settings from the fields the controller reads out
 * of an input settings report and routes it by input id through those same setters, so device
 * reports notify listeners like any other edit. Equality and hashing cover all five inputs.
 * LoadDefaultSettings resets each input in place and raises every event.
 */
using System;
using System.Xml.Serialization;
using LibEvremex.Framework;
using LibEvremex.Sim_MagShift_Shared;
using LibEvremex.Sim_MagShift_Shared.Enum;


namespace LibEvremex.Sim_MagShift
{
    /// <summary>
    /// Settings for the SimMagShift.
    /// These are the settings that will be loaded from the profile.
    /// </summary>
    [Serializable]
    public class SimMagShiftProfile : SimMagShiftProfileBase
    {
        private Settings _inputLeftButton;

        private Settings _inputMiddleButton;

        private Settings _inputRightButton;

        [XmlIgnore]
        public EventWrapper<object> InputLeftButtonSettingsChanged;

        [XmlIgnore]
        public EventWrapper<object> InputMiddleButtonSettingsChanged;

        [XmlIgnore]
        public EventWrapper<object> InputRightButtonSettingsChanged;

        /// <summary>
        /// These feed GetHashCode and read through the properties, so each setting must be non-null
        /// when hashing.
        /// </summary>
        private int InputLeftButtonHashCode { get { return InputLeftButton.GetHashCode(); } }
        private int InputMiddleButtonHashCode { get { return InputMiddleButton.GetHashCode(); } }
        private int InputRightButtonHashCode { get { return InputRightButton.GetHashCode(); } }

        public Settings InputLeftButton
        {
            get { return _inputLeftButton; }
            set
            {
                // Equals is called on the incoming value, so it must not be null. An equal value
                // returns early and raises no events.
                if (value.Equals(_inputLeftButton))
                    return;
                _inputLeftButton = value;
                // The per-input event fires before the profile-wide one, so input listeners see
                // the new value first.
                InputLeftButtonSettingsChanged?.Raise(new object());
                RaiseProfileChangedEvent();
            }
        }

        public Settings InputMiddleButton
        {
            get { return _inputMiddleButton; }
            set
            {
                if (value.Equals(_inputMiddleButton))
                    return;
                _inputMiddleButton = value;
                InputMiddleButtonSettingsChanged?.Raise(new object());
                RaiseProfileChangedEvent();
            }
        }

        public Settings InputRightButton
        {
            get { return _inputRightButton; }
            set
            {
                if (value.Equals(_inputRightButton))
                    return;
                _inputRightButton = value;
                InputRightButtonSettingsChanged?.Raise(new object());
                RaiseProfileChangedEvent();
            }
        }



        /// <summary>
        /// Builds a profile with no arguments by supplying its own profile-changed wrapper.
        /// </summary>
        public SimMagShiftProfile()
            : this(new EventWrapper<object>())
        {
        }

        public SimMagShiftProfile(EventWrapper<object> profileChanged)
            : base(profileChanged)
        {
            // Set the default values
            _inputLeftButton = new Settings((byte)2);
            _inputMiddleButton = new Settings((byte)3);
            _inputRightButton = new Settings((byte)4);

            // The wrappers are created here so the setters and LoadDefaultSettings have events to
            // raise from the start.
            InputLeftButtonSettingsChanged = new EventWrapper<object>();
            InputMiddleButtonSettingsChanged = new EventWrapper<object>();
            InputRightButtonSettingsChanged = new EventWrapper<object>();
        }

        public void SetInputSettings(EInputId inputId, EFunction SecondaryFunctionType,
            ushort SecondaryFunctionActivationTime, EMode PrimaryInputConfigurationMode,
            EInputDeviceType PrimaryInputConfigurationInputDeviceType,
            ushort PrimaryInputConfigurationInputDeviceValue,
            EInputEvent PrimaryInputConfigurationActivationEdge,
            ushort PrimaryInputConfigurationPulseDuration, EMode SecondaryInputConfigurationMode,
            EInputDeviceType SecondaryInputConfigurationInputDeviceType,
            ushort SecondaryInputConfigurationInputDeviceValue,
            EInputEvent SecondaryInputConfigurationActivationEdge,
            ushort SecondaryInputConfigurationPulseDuration)
        {
            // The id is passed to Settings as a byte, so the stored setting keeps the id it was
            // reported under.
            Settings setting = new Settings((byte)inputId, SecondaryFunctionType,
                 SecondaryFunctionActivationTime, PrimaryInputConfigurationMode,
                 PrimaryInputConfigurationInputDeviceType, PrimaryInputConfigurationInputDeviceValue,
                 PrimaryInputConfigurationActivationEdge, PrimaryInputConfigurationPulseDuration,
                 SecondaryInputConfigurationMode, SecondaryInputConfigurationInputDeviceType,
                 SecondaryInputConfigurationInputDeviceValue, SecondaryInputConfigurationActivationEdge,
                 SecondaryInputConfigurationPulseDuration);

            // An id that matches none of the five cases leaves the profile unchanged, and the
            // built setting is discarded.
            switch (inputId)
            {
                case EInputId.LeverPull: InputLeverPull = setting; break;
                case EInputId.LeverPush: InputLeverPush = setting; break;
                case EInputId.LeftButton: InputLeftButton = setting; break;
                case EInputId.MiddleButton: InputMiddleButton = setting; break;
                case EInputId.RightButton: InputRightButton = setting; break;
            }
        }

        /// <summary>
        /// Sets default values to the profile.
        /// </summary>
        public override void LoadDefaultSettings()
        {
            // Reset the default values
            _inputLeverPull.LoadDefaultSettings();
            // Defaults are loaded into the existing objects, which bypasses the setters' equality
            // check, so each event is raised explicitly here.
            InputLeverPullSettingsChanged?.Raise(new object());
            
            _inputLeverPush.LoadDefaultSettings();
            InputLeverPushSettingsChanged?.Raise(new object());

            _inputLeftButton.LoadDefaultSettings();
            InputLeftButtonSettingsChanged?.Raise(new object());
            _inputMiddleButton.LoadDefaultSettings();
            InputMiddleButtonSettingsChanged?.Raise(new object());
            _inputRightButton.LoadDefaultSettings();
            InputRightButtonSettingsChanged?.Raise(new object());

            // The profile-wide event is raised once, after all five inputs are reset.
            RaiseProfileChangedEvent();
        }

        public override int GetHashCode()
        {
            // The anonymous type combines the five hashes, which matches Equals comparing the same
            // five inputs.
            return new { InputLeverPullHashCode, InputLeverPushHashCode, 
                InputLeftButtonHashCode, InputMiddleButtonHashCode, InputRightButtonHashCode }.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            // A null or a different type is never equal.
            var settingsObj = obj as SimMagShiftProfile;
            if (settingsObj == null)
                return false;
            // Compares this profile's fields with the other profile's properties, input by input.
            // The first mismatch ends the check.
            return (_inputLeverPull.Equals(settingsObj.InputLeverPull) &&
                   _inputLeverPush.Equals(settingsObj.InputLeverPush) &&
                   _inputLeftButton.Equals(settingsObj.InputLeftButton) &&
                   _inputMiddleButton.Equals(settingsObj.InputMiddleButton) &&
                   _inputRightButton.Equals(settingsObj.InputRightButton));
        }

        public override object Clone()
        {
            // MemberwiseClone copies field references, so the clone shares its Settings objects
            // and event wrappers with this profile. An in-place reset such as LoadDefaultSettings
            // on one is therefore visible through the other.
            return this.MemberwiseClone();
        }
    }
}
