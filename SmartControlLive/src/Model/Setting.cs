/*
 * Holds the application settings and reads and writes them as XML, by default under the common
 * application data folder. Loading falls back to fresh defaults and rewrites the file when reading
 * fails, and each raise of the SaveSettings event writes the current values out.
 */
using System;
using LibEvremex.Framework;

namespace SmartControlLive.Model
{
    public class Setting : SettingsBase
    {
        private static readonly string DefaultSettingsFilepath =
            $@"{Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)}\Fabrikam\SmartControl Live\Settings.xml";

        private readonly string _settingsFilepath;
        private readonly SystemEvents _systemEvents;
        public Setting(string settingsFilePath = null)
        {
            // A null path selects the default file location.
            _settingsFilepath = settingsFilePath ?? DefaultSettingsFilepath;
            SmartControlLive = new SmartControlLiveSettings();

            _systemEvents = SystemEvents.GetInstance;
            _systemEvents.SaveSettings.Subscribe(SaveSettingsToFile);
        }

        public SmartControlLiveSettings SmartControlLive { get; private set; }

        public NotificationSetting Notification => SmartControlLive.Notification;

        public override void LoadFromDiskOrCreateFileIfNotExists()
        {
            AssertContainingDirectoryExists(_settingsFilepath);
            try
            {
                SmartControlLive = DeserializeXmlFile<SmartControlLiveSettings>(_settingsFilepath);
            }
            catch (Exception)
            {
                // Any exception, such as a missing or malformed file, replaces the settings with
                // defaults and writes them, so the file exists on the next load.
                SmartControlLive = new SmartControlLiveSettings();
                SaveSettingsToFile();
            }
            finally
            {
                // Runs after both paths, so an empty or absent DatabasePath from the file is
                // replaced by the default.
                if (string.IsNullOrEmpty(SmartControlLive.DatabasePath))
                {
                    SmartControlLive.DatabasePath = DefaultDatabasePath;
                }
            }
        }

        public override void SaveSettingsToFile()
        {
            AssertContainingDirectoryExists(_settingsFilepath);
            SerializeToXmlFile(SmartControlLive, _settingsFilepath);
        }
    }
}
