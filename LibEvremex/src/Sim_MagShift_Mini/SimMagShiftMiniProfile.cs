/*
 * Holds only the two lever inputs inherited from the base profile and adds no fields of its own.
 * SetInputSettings builds a Settings object from decoded report values and sends it to
 * InputLeverPull or InputLeverPush, whose setters raise events only on a change.
 * LoadDefaultSettings, Equals and GetHashCode all cover just these two inputs.
 */
using System;
using System.Xml.Serialization;
using LibEvremex.Common;
using LibEvremex.Framework;
using LibEvremex.Sim_MagShift_Shared;
using LibEvremex.Sim_MagShift_Shared.Enum;

namespace LibEvremex.Sim_MagShift_Mini
{
    [Serializable]
    public class SimMagShiftMiniProfile : SimMagShiftProfileBase
    {
        #region Constructor(s)
        /// <summary>
        /// Leaves setup of the change event to the base class's parameterless constructor.
        /// </summary>
        public SimMagShiftMiniProfile() { }

        public SimMagShiftMiniProfile(EventWrapper<object> profileChanged) : base(profileChanged) { }
        #endregion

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
            // The parameters come in the order the Mini controller reads them from a report.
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

            // An id that matches neither lever, including a button id, is ignored.
            switch (inputId)
            {
                case EInputId.LeverPull:
                    InputLeverPull = inputSettings;
                    break;
                case EInputId.LeverPush:
                    InputLeverPush = inputSettings;
                    break;
            }
        }

        /// <summary>
        /// Resets both lever settings in place, skipping the setters, so both input events fire
        /// unconditionally, followed by one profile-wide event.
        /// </summary>
        public override void LoadDefaultSettings()
        {
            _inputLeverPull.LoadDefaultSettings();
            InputLeverPullSettingsChanged?.Raise(new object());

            _inputLeverPush.LoadDefaultSettings();
            InputLeverPushSettingsChanged?.Raise(new object());

            RaiseProfileChangedEvent();
        }

        /// <summary>
        /// Hashes the same two settings that Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            return new { InputLeverPullHashCode, InputLeverPushHashCode }.GetHashCode();
        }

        /// <summary>
        /// Makes the same two-lever comparison as Equals; ProfileId is not part of it.
        /// </summary>
        public bool EqualsFOo(object obj)
        {
            if (!(obj is SimMagShiftMiniProfile profile))
            {
                return false;
            }

            return _inputLeverPull.Equals(profile.InputLeverPull)
                && _inputLeverPush.Equals(profile.InputLeverPush);
        }
        public override bool Equals(object obj)
        {
            if (!(obj is SimMagShiftMiniProfile profile))
            {
                return false;
            }

            return _inputLeverPull.Equals(profile.InputLeverPull)
                   && _inputLeverPush.Equals(profile.InputLeverPush);
        }

        /// <summary>
        /// MemberwiseClone copies each field as it is, so fields of reference type stay shared with
        /// the original.
        /// </summary>
        public override object Clone()
        {
            return MemberwiseClone();
        }
        }
}
