/*
 * Checks that the settings file round-trips through the Setting model. The first test edits values
 * through SettingsViewModel and one value directly on the model, then reloads from the same path
 * to see that a save wrote the whole model. The second writes a file that is not XML and checks
 * that loading replaces it with defaults, including a database path.
 */
using System;
using System.IO;
using SmartControlLive.Model;
using SmartControlLive.ViewModel;
using Xunit;

namespace Tests.SmartControlLive
{
    [Collection("SmartControlLive")]
    public class SettingsTests
    {
        private static string TempSettingsFile() =>
            Path.Combine(Path.GetTempPath(), "smartcontrollive-" + Guid.NewGuid().ToString("N"), "Settings.xml");

        [Fact]
        public void ChangesInTheSettingsTabAreSavedAndReadBackWithThePausedFlag()
        {
            var path = TempSettingsFile();
            var setting = new Setting(path);
            setting.LoadFromDiskOrCreateFileIfNotExists();
            // The notification object is built from the same visual and audio settings, so the
            // view model's changes act on the saved model.
            var settings = new SettingsViewModel(setting, new UserNotification(setting.Notification.Visual, setting.Notification.Audio));

            // The tray menu's pause is saved with the next save.
            setting.SmartControlLive.IsSmartControlDisabled = true;
            // The view model setters save the file; the pause flag set on the model just before is
            // written too, as the reload shows.
            settings.VoiceSpeed = 3;
            settings.IsWindowMinimized = true;

            var loaded = new Setting(path);
            loaded.LoadFromDiskOrCreateFileIfNotExists();
            Assert.True(loaded.SmartControlLive.IsSmartControlDisabled);
            Assert.True(loaded.SmartControlLive.IsWindowMinimized);
            Assert.Equal(3, loaded.Notification.Audio.VoiceSpeed);
            // Visual notifications were not touched, so this is the default written when the file
            // was first created.
            Assert.False(loaded.Notification.Visual.IsEnabled);
        }

        [Fact]
        public void AnUnreadableSettingsFileIsReplacedByDefaults()
        {
            var path = TempSettingsFile();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // A file that exists but is not XML, as opposed to a missing file.
            File.WriteAllText(path, "not xml");

            var setting = new Setting(path);
            setting.LoadFromDiskOrCreateFileIfNotExists();

            Assert.False(setting.SmartControlLive.IsSmartControlDisabled);
            // The replacement carries a non-empty database path, and the file on disk is rewritten
            // as a settings document.
            Assert.False(string.IsNullOrEmpty(setting.SmartControlLive.DatabasePath));
            Assert.Contains("<Settings", File.ReadAllText(path));
        }
    }
}
