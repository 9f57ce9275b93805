using System;
using System.Xml.Serialization;

namespace LibEvremex.Database.Model
{
    /// <summary>
    /// XML-serializable pairing of a shortcut with the action it triggers. Both parts are always
    /// non-null after either constructor unless a setter assigns null.
    /// </summary>
    [Serializable]
    public class KeyboardBinding
    {
        private KeyboardShortcut _keyboardShortcut;
        private UserAction _userAction;

        /// <summary>
        /// Needed for XML serialization
        /// </summary>
        public KeyboardBinding()
        {
            // Filled with empty objects so that Id and the deserializer never meet null parts.
            _keyboardShortcut = new KeyboardShortcut();
            _userAction = new UserAction();
        }

        /// <summary>
        /// GlobalUniqueIdentifier can only be set here. The parameterless constructor leaves it 0,
        /// and the property is not serialized, so it is never restored from XML.
        /// </summary>
        public KeyboardBinding(KeyboardShortcut keyboardShortcut, UserAction userAction, int globalUniqueIdentifier)
        {
            _keyboardShortcut = keyboardShortcut;
            _userAction = userAction;
            GlobalUniqueIdentifier = globalUniqueIdentifier;
        }

        /// <summary>
        /// Id is used to store information in each table
        /// </summary>
        [XmlIgnore]
        public string Id
        {
            get
            {
                // An unset shortcut gives an empty id rather than null, so callers can use it as a
                // table key directly.
                return _keyboardShortcut.Id ?? "";
            }
        }

        /// <summary>
        /// Action object that rules this shortcuts behavior.
        /// </summary>
        public UserAction Action
        {
            get => _userAction;
            set
            {
                _userAction = value;
            }
        }

        /// <summary>
        /// Shortcut object that contains the two keys and two key id.
        /// </summary>
        public KeyboardShortcut Shortcut
        {
            get => _keyboardShortcut;
            set
            {
                _keyboardShortcut = value;
            }
        }

        /// <summary>
        /// Id that is globaly unique for this keyboard binding
        /// Only used to ignore events that already send ones a button up event
        /// </summary>
        [XmlIgnore]
        public int GlobalUniqueIdentifier { get; private set; }
    }
}
