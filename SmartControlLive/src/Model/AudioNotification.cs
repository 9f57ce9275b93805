using System.Collections.Generic;
using System.Linq;
using System.Speech.Synthesis;

namespace SmartControlLive.Model
{
    /// <summary>
    /// Speaks the messages of SendNotification when the setting is enabled, with the voice and
    /// speed the setting names. It listens from the moment it is constructed.
    /// </summary>
    public class AudioNotification
    {
        private AudioNotificationSetting _audioNotificationSetting;
        private SystemEvents _systemEvents;

        public AudioNotification(AudioNotificationSetting audioNotificationSetting)
        {
            Setting = audioNotificationSetting;

            _systemEvents = SystemEvents.GetInstance;
            _systemEvents.SendNotification.Subscribe(SendNotification);
        }

        public AudioNotificationSetting Setting
        {
            get => _audioNotificationSetting;
            private set => _audioNotificationSetting = value;
        }

        /// <summary>
        /// The names of the voices installed on this machine.
        /// </summary>
        public static List<string> GetInstalledVoiceNames()
        {
            using (var synthesizer = new SpeechSynthesizer())
            {
                return synthesizer.GetInstalledVoices().Select(voice => voice.VoiceInfo.Name).ToList();
            }
        }

        /// <summary>
        /// IsEnabled is read at send time, so toggling the setting applies to the next message.
        /// </summary>
        public void SendNotification(string message)
        {
            if (_audioNotificationSetting.IsEnabled)
            {
                Speak(message);
            }
        }

        /// <summary>
        /// Each message gets its own synthesizer, disposed when it has finished speaking. An empty
        /// voice name keeps the system's default voice; the speed is the synthesizer's rate, from
        /// -10 to 10.
        /// </summary>
        private void Speak(string message)
        {
            var synthesizer = new SpeechSynthesizer();
            if (!string.IsNullOrEmpty(_audioNotificationSetting.VoiceName))
            {
                synthesizer.SelectVoice(_audioNotificationSetting.VoiceName);
            }
            synthesizer.Rate = _audioNotificationSetting.VoiceSpeed;
            synthesizer.SetOutputToDefaultAudioDevice();
            synthesizer.SpeakCompleted += (sender, e) => synthesizer.Dispose();
            synthesizer.SpeakAsync(message);
        }
    }
}
