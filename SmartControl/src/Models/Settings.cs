/*
 * Loads and saves the SmartControl settings as a single XML file, falling back to fresh defaults
 * and rewriting the file whenever reading fails.
 */
using System;
using LibEvremex.Framework;

namespace SmartControl.Models
{
    /// <summary>
    /// Settings are stored as XML under the common application data folder unless another path is
    /// given.
    /// </summary>
    public class Settings : SettingsBase
    {
        private static readonly string DefaultSettingsFilepath =
            $@"{Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)}\Fabrikam\SmartControl\Settings.xml";

        private readonly string _settingsFilepath;

        public Settings(string settingsFilePath = null)
        {
            _settingsFilepath = settingsFilePath ?? DefaultSettingsFilepath;
            // Defaults are set here, so SmartControl is never null even if
            // LoadFromDiskOrCreateFileIfNotExists is never called.
            SmartControl = new SmartControlSettings();
        }

        public SmartControlSettings SmartControl { get; private set; }

        public override void LoadFromDiskOrCreateFileIfNotExists()
        {
            AssertContainingDirectoryExists(_settingsFilepath);
            try
            {
                SmartControl = DeserializeXmlFile<SmartControlSettings>(_settingsFilepath);
            }
            catch (Exception)
            {
                // Any exception from reading the file replaces all settings with defaults, and the
                // next line writes those defaults back to the path.
                SmartControl = new SmartControlSettings();
                SaveSettingsToFile();
            }
            finally
            {
                // A file that stored an empty DatabasePath gets the default path back.
                if (string.IsNullOrEmpty(SmartControl.DatabasePath))
                {
                    // This runs after both the success and the failure path; the restored path
                    // stays in memory until the next SaveSettingsToFile.
                    SmartControl.DatabasePath = DefaultDatabasePath;
                }
            }
        }

        public override void SaveSettingsToFile()
        {
            AssertContainingDirectoryExists(_settingsFilepath);
            SerializeToXmlFile(SmartControl, _settingsFilepath);
        }
    }
}
