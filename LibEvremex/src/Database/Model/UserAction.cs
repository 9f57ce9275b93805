/*
 * Pairs an action type with a string value and raises SettingsChanged whenever either is assigned.
 * Both wrappers are created before Value is first set, because its setter raises the event. The
 * two-argument constructor chains to the parameterless one, so building an action that way raises
 * SettingsChanged three times.
 */
using System;
using System.Xml.Serialization;
using LibEvremex.Database.Enum;
using LibEvremex.Framework;

namespace LibEvremex.Database.Model
{
    [Serializable]
    public class UserAction
    {
        private EActionType _type;
        private string _value;
        /// <summary>
        /// Excluded from XML and not raised anywhere in this class; only SettingsChanged is raised
        /// here.
        /// </summary>
        [XmlIgnore] public EventWrapper<string> Event;

        [XmlIgnore] public EventWrapper<object> SettingsChanged;

        public UserAction()
        {
            Event = new EventWrapper<string>();
            SettingsChanged = new EventWrapper<object>();
            // Gives Value an empty string rather than null when an action is built or
            // deserialized.
            Value = string.Empty;
        }

        public UserAction(EActionType actionType, string value) : this()
        {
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
