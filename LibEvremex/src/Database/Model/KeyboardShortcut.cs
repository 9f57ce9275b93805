/*
 * Models a one- or two-key shortcut whose key setters raise SettingsChanged on every assignment,
 * so listeners can react to edits. ButtonShortcut adds an up or down state per key, and those
 * setters raise the same event. The wrapper is created in the parameterless constructor, which the
 * key constructor chains to, so it exists before any setter runs.
 */
using System;
using System.Xml.Serialization;
using LibEvremex.Framework;

namespace LibEvremex.Database.Model
{
    [Serializable]
    public class KeyboardShortcut
    {
        /// <summary>
        /// Excluded from XML; each construction, including deserialization, builds a new wrapper.
        /// </summary>
        [XmlIgnore] public EventWrapper<object> SettingsChanged;
        private string _firstKey = string.Empty;
        private string _secondKey = string.Empty;

        public KeyboardShortcut()
        {
            SettingsChanged = new EventWrapper<object>();
        }

        /// <summary>
        /// Chains to this() so SettingsChanged exists first; setting both keys raises the event
        /// twice.
        /// </summary>
        public KeyboardShortcut(string firstKey, string secondKey = "") : this()
        {
            FirstKey = firstKey;
            SecondKey = secondKey;
        }

        /// <summary>
        /// Joins both keys, e.g. "Ctrl" and "A" give "CtrlA"; a single-key shortcut's Id is just
        /// its first key, since SecondKey defaults to "".
        /// </summary>
        [XmlIgnore]
        public virtual string Id => FirstKey + SecondKey;

        public string FirstKey
        {
            get => _firstKey;
            set
            {
                _firstKey = value;
                SettingsChanged.Raise(new object());
            }
        }

        public string SecondKey
        {
            get => _secondKey;
            set
            {
                _secondKey = value;
                SettingsChanged.Raise(new object());
            }
        }

        /// <summary>
        /// True only when SecondKey is neither null nor empty.
        /// </summary>
        [XmlIgnore] public bool HasShortcutTwoKeys => !string.IsNullOrEmpty(SecondKey);
    }

    public class ButtonShortcut : KeyboardShortcut
    {
        private ButtonState _isFirstKeyUp;
        private ButtonState _isSecondKeyUp;

        /// <summary>
        /// Same concatenation as the base, so the button states take no part in the Id.
        /// </summary>
        public override string Id => FirstKey + SecondKey;

        public ButtonState IsFirstKeyUp
        {
            get => _isFirstKeyUp;
            set
            {
                _isFirstKeyUp = value;
                SettingsChanged.Raise(new object());
            }
        }

        public ButtonState IsSecondKeyUp
        {
            get => _isSecondKeyUp;
            set
            {
                _isSecondKeyUp = value;
                SettingsChanged.Raise(new object());
            }
        }
    }
}
