using System.Collections.Generic;
using LibMvvm;
using SmartControlLive.Model;

namespace SmartControlLive.ViewModel
{
    /// <summary>
    /// The settings tab. Every change is written to the setting and saved at once through
    /// SaveSettings; changes made from the tray menu are shown here through the settings' Changed
    /// events.
    /// </summary>
    public class SettingsViewModel : ObservableObject
    {
        private readonly Setting _setting;
        private readonly UserNotification _userNotification;
        private List<string> _voiceNames;

        public SettingsViewModel(Setting setting, UserNotification userNotification)
        {
            _setting = setting;
            _userNotification = userNotification;

            _userNotification.Visual.Setting.Changed.Subscribe(() => RaisePropertyChangedEvent(nameof(IsNotificationEnabled)));
            _userNotification.Audio.Setting.Changed.Subscribe(HandleAudioNotificationSettingChanged);
        }

        public bool IsNotificationEnabled
        {
            get => _userNotification.Visual.Setting.IsEnabled;
            set
            {
                _userNotification.Visual.Setting.IsEnabled = value;
                SystemEvents.GetInstance.SaveSettings.Raise();
            }
        }

        public bool IsAudioNotificationEnabled
        {
            get => _userNotification.Audio.Setting.IsEnabled;
            set
            {
                _userNotification.Audio.Setting.IsEnabled = value;
                SystemEvents.GetInstance.SaveSettings.Raise();
            }
        }

        /// <summary>
        /// Read from the system once, when first shown.
        /// </summary>
        public List<string> VoiceNames => _voiceNames ?? (_voiceNames = AudioNotification.GetInstalledVoiceNames());

        public string VoiceName
        {
            get => _userNotification.Audio.Setting.VoiceName;
            set
            {
                _userNotification.Audio.Setting.VoiceName = value;
                SystemEvents.GetInstance.SaveSettings.Raise();
            }
        }

        /// <summary>
        /// The speaking rate, from -10 (slowest) to 10 (fastest); 0 is the voice's normal rate.
        /// </summary>
        public int VoiceSpeed
        {
            get => _userNotification.Audio.Setting.VoiceSpeed;
            set
            {
                _userNotification.Audio.Setting.VoiceSpeed = value;
                SystemEvents.GetInstance.SaveSettings.Raise();
            }
        }

        /// <summary>
        /// Starts SmartControl Live in the tray without showing the window.
        /// </summary>
        public bool IsWindowMinimized
        {
            get => _setting.SmartControlLive.IsWindowMinimized;
            set
            {
                _setting.SmartControlLive.IsWindowMinimized = value;
                RaisePropertyChangedEvent();
                SystemEvents.GetInstance.SaveSettings.Raise();
            }
        }

        private void HandleAudioNotificationSettingChanged()
        {
            RaisePropertyChangedEvent(nameof(IsAudioNotificationEnabled));
            RaisePropertyChangedEvent(nameof(VoiceName));
            RaisePropertyChangedEvent(nameof(VoiceSpeed));
        }
    }
}
