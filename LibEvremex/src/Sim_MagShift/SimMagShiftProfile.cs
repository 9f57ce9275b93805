/*
 * Adds three button inputs to the two lever inputs of the shared base profile, for five input
 * settings in all. Each button setter stores a value only when it differs by Equals, then raises
 * that input's own event and then the profile-wide changed event. SetInputSettings builds a
 * Settings object from decoded report values and sends it to the matching setter by input id, so
 * events fire only on real changes. Equals and GetHashCode both use the five settings and nothing
 * else.
 */
using System;
using System.Xml.Serialization;
using LibEvremex.Common;
using LibEvremex.Framework;
using LibEvremex.Sim_MagShift_Shared;
using LibEvremex.Sim_MagShift_Shared.Enum;

namespace LibEvremex.Sim_MagShift
{
    [Serializable]
    public class SimMagShiftProfile : SimMagShiftProfileBase
    {
        #region Field(s)

        /// <summary>
        /// LoadDefaultSettings changes these backing fields directly and skips the setters, so it
        /// must raise the matching events itself.
        /// </summary>
        private Settings _inputLeftButton;
        private Settings _inputMiddleButton;
        private Settings _inputRightButton;

        #endregion

        #region Member(s)

        /// <summary>
        /// Combined in GetHashCode with the lever hash codes from the base class.
        /// </summary>
        private int InputLeftButtonHashCode => InputLeftButton.GetHashCode();
        private int InputMiddleButtonHashCode => InputMiddleButton.GetHashCode();
        private int InputRightButtonHashCode => InputRightButton.GetHashCode();

        /// <summary>
        /// Left out of XML serialization; created in the constructor and raised by the button
        /// setters and LoadDefaultSettings.
        /// </summary>
        [XmlIgnore] public EventWrapper<object> InputLeftButtonSettingsChanged;
        [XmlIgnore] public EventWrapper<object> InputMiddleButtonSettingsChanged;
        [XmlIgnore] public EventWrapper<object> InputRightButtonSettingsChanged;
        #endregion

        #region Constructor(s)

        /// <summary>
        /// Chains to the other constructor with a new wrapper, so the button fields and their
        /// events are always created.
        /// </summary>
        public SimMagShiftProfile()
            : this(new EventWrapper<object>())
        { }

        public SimMagShiftProfile(EventWrapper<object> profileChanged)
            : base(profileChanged)
        {
            _inputLeftButton = new Settings(2);
            _inputMiddleButton = new Settings(3);
            _inputRightButton = new Settings(4);

            InputLeftButtonSettingsChanged = new EventWrapper<object>();
            InputMiddleButtonSettingsChanged = new EventWrapper<object>();
            InputRightButtonSettingsChanged = new EventWrapper<object>();
        }

        #endregion

        #region Properties
        /// <summary>
        /// The input's own event is raised before the profile-wide event, and both run only after
        /// the field holds the new value.
        /// </summary>
        public Settings InputLeftButton
        {
            get => _inputLeftButton;

            set
            {
                if (value.Equals(_inputLeftButton)) return;

                _inputLeftButton = value;

                InputLeftButtonSettingsChanged?.Raise(new object());
                RaiseProfileChangedEvent();
            }
        }

        public Settings InputMiddleButton
        {
            get => _inputMiddleButton;

            set
            {
                if (value.Equals(_inputMiddleButton)) return;

                _inputMiddleButton = value;

                InputMiddleButtonSettingsChanged?.Raise(new object());
                RaiseProfileChangedEvent();
            }
        }

        public Settings InputRightButton
        {
            get => _inputRightButton;

            set
            {
                if (value.Equals(_inputRightButton)) return;

                _inputRightButton = value;

                InputRightButtonSettingsChanged?.Raise(new object());
                RaiseProfileChangedEvent();
            }
        }

        #endregion

        /// <summary>
        /// The parameters come in the same order as the controller reads the fields from an input
        /// settings report.
        /// </summary>
        public void SetInputSettings(
            EInputId inputId,

            EFunction SecondaryFunctionType,
            ushort SecondaryFunctionActivationTime,

            EMode PrimaryInputConfigurationMode,
            EInputDeviceType PrimaryInputConfigurationInputDeviceType,
            ushort PrimaryInputConfigurationInputDeviceValue,
            EInputEvent PrimaryInputConfigurationActivationEdge,
            ushort PrimaryInputConfigurationPulseDuration,

            EMode SecondaryInputConfigurationMode,
            EInputDeviceType SecondaryInputConfigurationInputDeviceType,
            ushort SecondaryInputConfigurationInputDeviceValue,
            EInputEvent SecondaryInputConfigurationActivationEdge,
            ushort SecondaryInputConfigurationPulseDuration
        )
        {
            var inputSettings = new Settings((byte)inputId, SecondaryFunctionType, SecondaryFunctionActivationTime,

                PrimaryInputConfigurationMode,
                PrimaryInputConfigurationInputDeviceType,
                PrimaryInputConfigurationInputDeviceValue,
                PrimaryInputConfigurationActivationEdge,
                PrimaryInputConfigurationPulseDuration,

                SecondaryInputConfigurationMode,
                SecondaryInputConfigurationInputDeviceType,
                SecondaryInputConfigurationInputDeviceValue,
                SecondaryInputConfigurationActivationEdge,
                SecondaryInputConfigurationPulseDuration
                );

            // An id that matches none of these cases is dropped without an error, and a value
            // equal to the stored one raises no events because the setters compare first.
            switch (inputId)
            {
                case EInputId.LeverPull:
                    InputLeverPull = inputSettings;
                    break;
                case EInputId.LeverPush:
                    InputLeverPush = inputSettings;
                    break;

                case EInputId.LeftButton:
                    InputLeftButton = inputSettings;
                    break;
                case EInputId.MiddleButton:
                    InputMiddleButton = inputSettings;
                    break;
                case EInputId.RightButton:
                    InputRightButton = inputSettings;
                    break;
            }
        }

        /// <summary>
        /// Resets each settings object in place instead of going through the setters. No equality
        /// check runs, so every input event fires even when nothing changed, and the profile-wide
        /// event is raised once at the end.
        /// </summary>
        public override void LoadDefaultSettings()
        {
            _inputLeverPull.LoadDefaultSettings();
            InputLeverPullSettingsChanged?.Raise(new object());

            _inputLeverPush.LoadDefaultSettings();
            InputLeverPushSettingsChanged?.Raise(new object());

            _inputLeftButton.LoadDefaultSettings();
            InputLeftButtonSettingsChanged?.Raise(new object());

            _inputMiddleButton.LoadDefaultSettings();
            InputMiddleButtonSettingsChanged?.Raise(new object());

            _inputRightButton.LoadDefaultSettings();
            InputRightButtonSettingsChanged?.Raise(new object());

            RaiseProfileChangedEvent();
        }

        /// <summary>
        /// Combines the five per-input hashes through an anonymous type's GetHashCode, using the
        /// same fields that Equals compares; ProfileId is used by neither method.
        /// </summary>
        public override int GetHashCode()
        {
            return new
            {
                InputLeverPullHashCode,
                InputLeverPushHashCode,

                InputLeftButtonHashCode,
                InputMiddleButtonHashCode,
                InputRightButtonHashCode
            }.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is SimMagShiftProfile profile))
            {
                return false;
            }

            return _inputLeverPull.Equals(profile.InputLeverPull)
                   && _inputLeverPush.Equals(profile.InputLeverPush)

                   && _inputLeftButton.Equals(profile.InputLeftButton)
                   && _inputMiddleButton.Equals(profile.InputMiddleButton)
                   && _inputRightButton.Equals(profile.InputRightButton);
        }

        /// <summary>
        /// MemberwiseClone copies each field as it is, so fields of reference type, including the
        /// event wrappers, stay shared with the original.
        /// </summary>
        public override object Clone()
        {
            return MemberwiseClone();
        }
    }
}
