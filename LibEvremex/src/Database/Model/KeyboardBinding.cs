/*
 * Links a keyboard shortcut to a user action under an integer identifier, in a form XmlSerializer
 * can write and read back. Action and Shortcut round-trip through XML, while Id and
 * GlobalUniqueIdentifier are skipped. A deserialized binding therefore has identifier 0 and an Id
 * derived only from its shortcut's keys.
 */
using System;
using System.Xml.Serialization;
using LibEvremex.Database.Model;

namespace LibEvremex.Database.Model
{
    [Serializable]
    public class KeyboardBinding
    {
        private KeyboardShortcut _keyboardShortcut;
        private UserAction _userAction;

        /// <summary>
        /// Only used by XmlSerializer to deserialize file
        /// </summary>
        public KeyboardBinding()
        {
            _keyboardShortcut = new KeyboardShortcut();
            _userAction = new UserAction();
        }

        /// <summary>
        /// Stores the given shortcut and action objects themselves, so later edits to them show
        /// through this binding.
        /// </summary>
        public KeyboardBinding(KeyboardShortcut keyboardShortcut, UserAction userAction, int globalUniqueIdentifier)
        {
            _keyboardShortcut = keyboardShortcut;
            _userAction = userAction;
            GlobalUniqueIdentifier = globalUniqueIdentifier;
        }

        /// <summary>
        /// Falls back to an empty string when the shortcut's Id is null; that Id joins FirstKey and
        /// SecondKey.
        /// </summary>
        [XmlIgnore]
        public string Id => _keyboardShortcut.Id ?? "";

        public UserAction Action
        {
            get => _userAction;
            set => _userAction = value;
        }

        public KeyboardShortcut Shortcut
        {
            get => _keyboardShortcut;
            set => _keyboardShortcut = value;
        }

        [XmlIgnore]
        public int GlobalUniqueIdentifier { get; private set; }
    }
}
