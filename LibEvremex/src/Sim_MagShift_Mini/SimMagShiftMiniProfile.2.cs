/*
 * Holds the MagShift Mini's pull and push lever settings inside a shared profile. Decoded report
 * fields come in through SetInputSettings, which builds one Settings object and stores it on the
 * lever that matches the input id. LoadDefaultSettings resets both levers and raises their events
 * and then the profile event. Equality and hashing look only at the two levers.
 */
namespace LibEvremex.Sim_MagShift_Mini
{
    using System;
    using Sim_MagShift_Shared;
    using Framework;
    using Sim_MagShift_Shared.Enum;

    [Serializable]
    public class SimMagShiftMiniProfile : SimMagShiftProfileBase
    {
        public SimMagShiftMiniProfile()
        {
            
        }

        public SimMagShiftMiniProfile(EventWrapper<Object> profileChanged) : base(profileChanged)
        {
            
        }

        public void SetInputSettings(EInputId inputId, EFunction SecondaryFunctionType, ushort SecondaryFunctionActivationTime,
            EMode PrimaryInputConfigurationMode, EInputDeviceType PrimaryInputConfigurationInputDeviceType, ushort PrimaryInputConfigurationInputDeviceValue,
            EInputEvent PrimaryInputConfigurationActivationEdge, ushort PrimaryInputConfigurationPulseDuration,
            EMode SecondaryInputConfigurationMode, EInputDeviceType SecondaryInputConfigurationInputDeviceType, ushort SecondaryInputConfigurationInputDeviceValue,
            EInputEvent SecondaryInputConfigurationActivationEdge, ushort SecondaryInputConfigurationPulseDuration)
        {
            // The input id is stored as a byte inside Settings, while the enum value itself picks
            // the lever below.
            var inputSettings = new Settings(
                (byte)inputId,
                SecondaryFunctionType,
                SecondaryFunctionActivationTime,

                PrimaryInputConfigurationMode,
                PrimaryInputConfigurationInputDeviceType,
                PrimaryInputConfigurationInputDeviceValue,
                PrimaryInputConfigurationActivationEdge,
                PrimaryInputConfigurationPulseDuration,

                SecondaryInputConfigurationMode,
                SecondaryInputConfigurationInputDeviceType,
                SecondaryInputConfigurationInputDeviceValue,
                SecondaryInputConfigurationActivationEdge,
                SecondaryInputConfigurationPulseDuration);

            // Ids other than LeverPull and LeverPush match no case, so their settings are
            // discarded without error.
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

        public override void LoadDefaultSettings()
        {
            // Resets the existing lever objects through their fields rather than assigning new
            // ones, then raises each lever's event if one is attached, and finally the
            // profile-wide event.
            _inputLeverPull.LoadDefaultSettings();
            InputLeverPullSettingsChanged?.Raise(new Object());

            _inputLeverPush.LoadDefaultSettings();
            InputLeverPushSettingsChanged?.Raise(new Object());

            RaiseProfileChangedEvent();
        }

        public override int GetHashCode()
        {
            // Combines the two lever hashes through an anonymous type, consistent with Equals
            // comparing the same two levers.
            var hashCodeTuple = new
            {
                A = InputLeverPullHashCode,
                B = InputLeverPushHashCode
            };
            return (hashCodeTuple).GetHashCode();
        }

        public bool EqualsFOo(Object obj)
        {
            // Same comparison as Equals.
            if (!(obj is SimMagShiftMiniProfile other)) return false;

            return _inputLeverPull.Equals(other.InputLeverPull) &&
                   _inputLeverPush.Equals(other.InputLeverPush);
        }

        public override bool Equals(Object obj)
        {
            if (!(obj is SimMagShiftMiniProfile other)) return false;

            // Each lever is compared with its own Equals; ProfileId does not take part, so two
            // profiles with different ids can be equal.
            return _inputLeverPull.Equals(other.InputLeverPull) &&
                   _inputLeverPush.Equals(other.InputLeverPush);
        }

        public override object Clone()
        {
            // This is a shallow copy: reference-type members are shared with the copy rather than
            // duplicated.
            return MemberwiseClone();
        }
    }
}
