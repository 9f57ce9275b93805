/*
 * Checks that pausing stops keyboard bindings from running, using the seeded "Default" preset's
 * NUMPAD1 binding. Unlike the presets tests, it keeps the existing SystemEvents hub and only sets
 * the active preset id. It builds a UserBindingsExecutor on a keyboard listener that has only its
 * shortcut event, then raises the active-preset change so the executor takes up the preset.
 * Dispose unsubscribes the collector and re-enables user events, so a pause cannot carry over into
 * later tests on the shared hub.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using LibEvremex;
using LibEvremex.Database;
using LibEvremex.Database.Model;
using LibEvremex.Framework;
using SmartControlLive;
using SmartControlLive.Model;
using Xunit;

namespace Tests.SmartControlLive
{
    /// <summary>
    /// The seeded "Default" preset binds NUMPAD1 to the SmartControl profile "Default".
    /// </summary>
    [Collection("SmartControlLive")]
    public class UserBindingsExecutorTests : IDisposable
    {
        private readonly List<string> _notifications = new List<string>();
        private readonly LowLevelKeyboardListener _keyboardListener;
        private readonly Setting _setting;

        public UserBindingsExecutorTests()
        {
            TestDatabase.EnsureInitialized();
            // Single throws unless exactly one preset named "Default" is in the test database.
            SmartControlLiveProfile.ActiveProfileId = DatabaseAccess.LoadSmartcontrolLiveProfiles().Single(p => p.Name == "Default").Id.Value;

            // The listener needs the WPF window for its raw input; here only its shortcut event is
            // used, so it is made without its constructor.
            _keyboardListener = (LowLevelKeyboardListener)FormatterServices.GetUninitializedObject(typeof(LowLevelKeyboardListener));
            _keyboardListener.OnKeyboardShurtcutPressed = new EventWrapper<KeyboardShortcut>();

            // This Setting is never loaded from disk, so the executor starts from the model's
            // in-memory defaults.
            _setting = new Setting(Path.Combine(Path.GetTempPath(), "smartcontrollive-" + Guid.NewGuid().ToString("N"), "Settings.xml"));
            var userBindings = new UserBindings();
            new UserBindingsExecutor(_setting, userBindings, _keyboardListener, new InputDeviceListener(userBindings), new SimController());
            // The change event is raised as it would be at start-up.
            SystemEvents.GetInstance.ActiveSmartControlLiveProfileChanged.Raise(new object());

            // Subscribed last, so notifications raised during setup are not counted.
            SystemEvents.GetInstance.SendNotification.Subscribe(_notifications.Add);
        }

        public void Dispose()
        {
            // The hub outlives this instance, so the handler is removed.
            SystemEvents.GetInstance.SendNotification.Unsubscribe(_notifications.Add);
            // Re-enables user events after each test, so a pause left by a test does not reach
            // later tests on the same hub.
            SystemEvents.GetInstance.EnableUserEvents.Raise(new object());
        }

        private void PressNumpad1() => _keyboardListener.OnKeyboardShurtcutPressed.Raise(new KeyboardShortcut("NUMPAD1", ""));

        [Fact]
        public void PausingFromTheTrayStopsTheBindingsAndResumingBringsThemBack()
        {
            SystemEvents.GetInstance.DisableUserEvents.Raise(new object());
            PressNumpad1();
            Assert.Empty(_notifications);

            SystemEvents.GetInstance.EnableUserEvents.Raise(new object());
            PressNumpad1();
            Assert.Equal(new[] { "Profile Default set." }, _notifications);
        }

        [Fact]
        public void ASavedPauseKeepsTheProfileFromBeingSet()
        {
            _setting.SmartControlLive.IsSmartControlDisabled = true;
            // The pause is set on the executor's own Setting, and the active-preset change is
            // raised again, as at start-up.
            SystemEvents.GetInstance.ActiveSmartControlLiveProfileChanged.Raise(new object());
            PressNumpad1();
            Assert.Empty(_notifications);
        }
    }
}
