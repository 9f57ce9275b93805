/*
 * Writes and reloads the application settings file, and checks that an empty database path comes
 * back as SettingsBase.DefaultDatabasePath. It also runs a first start of MainViewModel in a
 * separate AppDomain. Before the start, the default settings and database paths are redirected to
 * a new folder under the temp path. The test then checks that a database file was created with the
 * expected number of profiles.
 */
using System;
using System.IO;
using System.Reflection;
using LibEvremex.Database;
using LibEvremex.Framework;
using SmartControl.Models;
using SmartControl.ViewModels;
using Xunit;

namespace Tests.SmartControl
{
    public class SettingsTests
    {
        [Fact]
        public void SettingsAreWrittenAndReadBackAndAnEmptyDatabasePathGetsTheDefault()
        {
            // The folder does not exist yet, so loading must create both the folder and the file.
            var path = Path.Combine(Path.GetTempPath(), "smartcontrol-" + Guid.NewGuid().ToString("N"), "Settings.xml");
            var settings = new Settings(path);
            settings.LoadFromDiskOrCreateFileIfNotExists();
            Assert.True(File.Exists(path));
            // A newly created settings file has AutomaticallyActivateConnectedDeviceTab on.
            Assert.True(settings.SmartControl.AutomaticallyActivateConnectedDeviceTab);

            settings.SmartControl.AutomaticallyActivateConnectedDeviceTab = false;
            // An empty path is saved on purpose; loading must replace it with the default.
            settings.SmartControl.DatabasePath = "";
            settings.SaveSettingsToFile();

            var loaded = new Settings(path);
            loaded.LoadFromDiskOrCreateFileIfNotExists();
            Assert.False(loaded.SmartControl.AutomaticallyActivateConnectedDeviceTab);
            Assert.Equal(SettingsBase.DefaultDatabasePath, loaded.SmartControl.DatabasePath);
        }

        [Fact]
        public void TheFirstStartOnACleanMachineOpensANewDatabase()
        {
            var folder = Path.Combine(Path.GetTempPath(), "smartcontrol-" + Guid.NewGuid().ToString("N"));
            // DatabaseAccess initialises once per process, so this start runs in a domain of its own.
            var domain = AppDomain.CreateDomain("clean machine", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // Data crosses the domain boundary only through SetData and GetData. The folder
                // goes in, and the profile count comes back under "profiles".
                domain.SetData("folder", folder);
                domain.DoCallBack(StartOnACleanMachine);
                // A fresh database is expected to hold four profile names.
                Assert.Equal(4, domain.GetData("profiles"));
            }
            finally
            {
                // Unloading happens in finally, so a failed assertion does not leave the domain
                // loaded.
                AppDomain.Unload(domain);
            }
            Assert.True(File.Exists(Path.Combine(folder, "Database", "Evremex.db")));
        }

        private static void StartOnACleanMachine()
        {
            // The default settings file and database lie under the common application data folder;
            // here under a folder that does not exist yet.
            var folder = (string)AppDomain.CurrentDomain.GetData("folder");
            // DefaultSettingsFilepath is private and static, so it is set by reflection on the
            // type with a null target. This must happen before MainViewModel is built.
            typeof(Settings).GetField("DefaultSettingsFilepath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Path.Combine(folder, "Settings.xml"));
            // DefaultDatabasePath is a public static field and is set the same way, so the
            // database lands in the test folder.
            typeof(SettingsBase).GetField(nameof(SettingsBase.DefaultDatabasePath)).SetValue(null, Path.Combine(folder, "Database", "Evremex.db"));

            // After the database the start calls WPF (MessageBox, Application), which Mono lacks.
            Record.Exception(() => new MainViewModel(null));
            AppDomain.CurrentDomain.SetData("profiles", DatabaseAccess.GetSmartControlProfileNames().Count);
        }
    }
}
