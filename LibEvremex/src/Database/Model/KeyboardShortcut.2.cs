using LibEvremex.Framework;
using System;
using System.Xml.Serialization;

namespace LibEvremex.Database.Model
{
    /// <summary>
    /// Raises SettingsChanged on every key assignment, including those made by the XML
    /// deserializer.
    /// </summary>
    [Serializable]
    public class KeyboardShortcut
    {
        /// <summary>
        /// Not serialized. It is created in the parameterless constructor, so setters can raise it
        /// without a null check.
        /// </summary>
        [XmlIgnore]
        public EventWrapper<object> SettingsChanged;

        /// <summary>
        /// Starts empty, never null, so Id and HasShortcutTwoKeys work before any key is assigned.
        /// </summary>
        private string _firstKey = string.Empty;
        private string _secondKey = string.Empty;

        /// <summary>
        /// Needed for XML serialization
        /// </summary>
        public KeyboardShortcut()
        {
            SettingsChanged = new EventWrapper<object>();
        }

        /// <summary>
        /// Chains to this() so the event exists before the key setters raise it.
        /// </summary>
        public KeyboardShortcut(string firstKey, string secondKey = "")
            : this()
        {
            FirstKey = firstKey;
            SecondKey = secondKey;
        }

        /// <summary>
        /// Each shortcut should have an different Id.
        /// So can we can directly compare linked list items.
        /// </summary>
        [XmlIgnore]
        public virtual string Id { get { return this.FirstKey + this.SecondKey; } }

        /// <summary>
        /// FirstKey object that contains the first key and descriotopn.
        /// </summary>
        public string FirstKey
        {
            get => _firstKey;
            set
            {
                _firstKey = value;
                // Raised even when the new value equals the old one.
                SettingsChanged.Raise(new object());
            }
        }

        /// <summary>
        /// SecondKey object that contains the second key and descriotopn.
        /// </summary>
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
        /// Simple bool if the shortcut need two keys.
        /// </summary>
        [XmlIgnore]
        public bool HasShortcutTwoKeys => !string.IsNullOrEmpty(SecondKey);
    }
}
