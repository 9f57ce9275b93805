using System;
using System.IO;
using LibEvremex.Framework;
using SmartControl.Models;
using Xunit;

namespace Tests.SmartControl
{
    public class SettingsTests
    {
        [Fact]
        public void SettingsAreWrittenAndReadBackAndAnEmptyDatabasePathGetsTheDefault()
        {
            var path = Path.Combine(Path.GetTempPath(), "smartcontrol-" + Guid.NewGuid().ToString("N"), "Settings.xml");
            var settings = new Settings(path);
            settings.LoadFromDiskOrCreateFileIfNotExists();
            Assert.True(File.Exists(path));
            Assert.True(settings.SmartControl.AutomaticallyActivateConnectedDeviceTab);

            settings.SmartControl.AutomaticallyActivateConnectedDeviceTab = false;
            settings.SmartControl.DatabasePath = "";
            settings.SaveSettingsToFile();

            var loaded = new Settings(path);
            loaded.LoadFromDiskOrCreateFileIfNotExists();
            Assert.False(loaded.SmartControl.AutomaticallyActivateConnectedDeviceTab);
            Assert.Equal(SettingsBase.DefaultDatabasePath, loaded.SmartControl.DatabasePath);
        }
    }
}
