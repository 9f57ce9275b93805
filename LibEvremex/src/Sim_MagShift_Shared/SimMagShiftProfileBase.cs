/*
 * Serializable profile base that holds lever pull and push Settings and a profile Guid. Each
 * property setter ignores equal values, and otherwise stores the new value and then raises the
 * profile-wide change event, preceded by the matching lever event for the two settings. The events
 * and the Guid are marked XmlIgnore. With the parameterless constructor all three events stay
 * null, and the null-conditional calls turn raising into a no-op. Subclasses supply defaults and
 * cloning.
 */
#region

using LibEvremex.Framework;
using System;
using System.Xml.Serialization;
using LibEvremex.Sim_MagShift_Shared.Enum;

#endregion

namespace LibEvremex.Sim_MagShift_Shared
{
    [Serializable]
    public abstract class SimMagShiftProfileBase : ICloneable
    {
        [XmlIgnore]
        protected EventWrapper<object> _profileChanged;

        [XmlIgnore] private Guid _profileId;

        [XmlIgnore]
        public EventWrapper<object> InputLeverPullSettingsChanged;

        protected Settings _inputLeverPull;

        [XmlIgnore]
        public EventWrapper<object> InputLeverPushSettingsChanged;

        protected Settings _inputLeverPush;

        protected SimMagShiftProfileBase()
        {
            // Assigning Guid.Empty matches the field's default, so the setter returns early and
            // raises nothing.
            ProfileId = Guid.Empty;
            _inputLeverPull = new Settings(EInputId.LeverPull);
            _inputLeverPush = new Settings(EInputId.LeverPush);
        }

        /// <summary>
        /// this() runs first, so both Settings exist before the events are wired.
        /// </summary>
        protected SimMagShiftProfileBase(EventWrapper<object> profileChanged) : this()
        {
            _profileChanged = profileChanged;
            InputLeverPullSettingsChanged = new EventWrapper<object>();
            InputLeverPushSettingsChanged = new EventWrapper<object>();
        }

        [XmlIgnore]
        public Guid ProfileId
        {
            get => _profileId;
            set
            {
                if (value == _profileId)
                    return;
                _profileId = value;
                RaiseProfileChangedEvent();
            }
        }

        /// <summary>
        /// Exposed so subclasses can combine both levers' hashes, for example in an override of
        /// GetHashCode.
        /// </summary>
        protected int InputLeverPullHashCode => InputLeverPull.GetHashCode();

        public Settings InputLeverPull
        {
            get => _inputLeverPull;
            set
            {
                if (value.Equals(_inputLeverPull))
                    return;
                _inputLeverPull = value;
                // The lever-specific event is raised before the profile-wide one.
                InputLeverPullSettingsChanged?.Raise(new object());
                RaiseProfileChangedEvent();
            }
        }

        protected int InputLeverPushHashCode => InputLeverPush.GetHashCode();

        public Settings InputLeverPush
        {
            get => _inputLeverPush;
            set
            {
                if (value.Equals(_inputLeverPush))
                    return;
                _inputLeverPush = value;
                InputLeverPushSettingsChanged?.Raise(new object());
                RaiseProfileChangedEvent();
            }
        }

        /// <summary>
        /// The getter returns GetHashCode as a string, and this class does not override
        /// GetHashCode. The empty setter lets XmlSerializer treat the property as read/write, so
        /// the hash is written out, but a loaded value is discarded.
        /// </summary>
        public string Hash
        {
            get => GetHashCode().ToString();
            set { }
        }

        public abstract void LoadDefaultSettings();

        protected void RaiseProfileChangedEvent()
        {
            _profileChanged?.Raise(new object());
        }

        public abstract object Clone();
    }
}
