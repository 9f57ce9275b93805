/*
 * Describes the settings tree that is serialized to XML: general flags, the last preset, the
 * database path and the visual and audio notification options. Setters of observable values store
 * the new value and then raise their EventWrapper, so listeners react to every assignment,
 * including one that repeats the current value. The wrappers are marked XmlIgnore so they stay out
 * of the file.
 */
using System;
using System.Xml.Serialization;
using LibEvremex.Framework;

namespace SmartControlLive.Model
{
    [Serializable]
    [XmlType(TypeName = "Settings")]
    public class SmartControlLiveSettings
    {
        private bool _isSmartControlDisabled;
        /// <summary>
        /// Starts as true, so a new settings object allows web content until it is set otherwise.
        /// </summary>
        private bool _isWebContentAllowed = true;

        /// <summary>
        /// Created with each instance; a settings object read from disk is a new instance, so
        /// handlers attached to a previous object's wrappers do not carry over.
        /// </summary>
        [XmlIgnore] public EventWrapper<bool> AllowWebContentChanged = new EventWrapper<bool>();
        [XmlIgnore] public EventWrapper<bool> IsSmartControlDisabledChanged = new EventWrapper<bool>();

        public bool IsWindowMinimized { get; set; }

        public bool IsSmartControlDisabled
        {
            get => _isSmartControlDisabled;
            set
            {
                _isSmartControlDisabled = value;
                IsSmartControlDisabledChanged.Raise(_isSmartControlDisabled);
            }
        }

        public bool IsWebContentAllowed
        {
            get => _isWebContentAllowed;
            set
            {
                _isWebContentAllowed = value;
                AllowWebContentChanged.Raise(_isWebContentAllowed);
            }
        }

        public int LastUsedPresetId { get; set; }

        /// <summary>
        /// Starts at the shared default, and Setting restores that default whenever the loaded
        /// value is empty.
        /// </summary>
        public string DatabasePath { get; set; } = SettingsBase.DefaultDatabasePath;

        public NotificationSetting Notification { get; set; } = new NotificationSetting();
    }

    [Serializable]
    [XmlType(TypeName = "NotificationSetting")]
    public class NotificationSetting
    {
        public VisualNotificationSetting Visual { get; set; } = new VisualNotificationSetting();
        public AudioNotificationSetting Audio { get; set; } = new AudioNotificationSetting();
    }

    [Serializable]
    public class VisualNotificationSetting
    {
        private bool _isEnabled;

        /// <summary>
        /// Raised with no payload; listeners read IsEnabled themselves.
        /// </summary>
        [XmlIgnore] public EventWrapper Changed = new EventWrapper();

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                _isEnabled = value;
                Changed.Raise();
            }
        }
    }

    [Serializable]
    public class AudioNotificationSetting
    {
        private string _audioDevice;
        private bool _isEnabled;
        private string _voiceName;
        private int _voiceSpeed;

        /// <summary>
        /// One wrapper serves all four audio properties, so a handler cannot tell which of them
        /// changed.
        /// </summary>
        [XmlIgnore] public EventWrapper Changed = new EventWrapper();

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                _isEnabled = value;
                Changed.Raise();
            }
        }

        public string VoiceName
        {
            get => _voiceName;
            set
            {
                _voiceName = value;
                Changed.Raise();
            }
        }

        public int VoiceSpeed
        {
            get => _voiceSpeed;
            set
            {
                _voiceSpeed = value;
                Changed.Raise();
            }
        }

        public string AudioDevice
        {
            get => _audioDevice;
            set
            {
                _audioDevice = value;
                Changed.Raise();
            }
        }
    }
}
