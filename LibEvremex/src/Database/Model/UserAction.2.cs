/*
 * Models the action a binding runs as an action type plus a string value, and raises
 * SettingsChanged with a placeholder object whenever either one is set, so observers can react to
 * edits.
 */
using LibEvremex.Database.Enum;
using LibEvremex.Framework;
using System;
using System.Xml.Serialization;

namespace LibEvremex.Database.Model
{
    [Serializable]
    public class UserAction
    {
        private EActionType _type;
        private string _value;

        [XmlIgnore]
        public EventWrapper<string> Event;

        [XmlIgnore]
        public EventWrapper<object> SettingsChanged;

        /// <summary>
        /// Needed for XML serialization
        /// </summary>
        public UserAction()
        {
            Event = new EventWrapper<string>();
            SettingsChanged = new EventWrapper<object>();
            // Assigning through the setter raises SettingsChanged, so both wrappers must already
            // exist or the setter would throw a NullReferenceException.
            Value = string.Empty;
        }

        public UserAction(EActionType actionType, string value)
            : this()
        {
            // The chained constructor and both lines here raise SettingsChanged, three raises in
            // all, but no handler can be attached yet, so they have no effect.
            Type = actionType;
            Value = value;
        }

        public EActionType Type
        {
            get => _type;
            set
            {
                _type = value;
                SettingsChanged.Raise(new object());
            }
        }

        public string Value
        {
            get => _value;
            set
            {
                _value = value;
                SettingsChanged.Raise(new object());
            }
        }

    }
}
