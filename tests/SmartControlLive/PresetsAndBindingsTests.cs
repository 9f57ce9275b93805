/*
 * Drives the program's presets, keyboard bindings and game controller button bindings end to end,
 * through the same events the running program uses. The constructor resets the SystemEvents
 * singleton, prepares the shared test database and builds a name-to-id map of its profiles. It
 * then wires a settings file, UserBindings, an InputDeviceListener and a UserBindingsExecutor to
 * one SimController. Helpers register pedal device objects, raise key and button input, add a
 * joystick row and record button bindings through the binding dialog's view model. Every
 * notification sent on the hub is collected so that tests can assert which actions ran. Dispose
 * stops scanning and unregisters every product id a test plugged in.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using EvremexDevices;
using LibEvremex;
using LibEvremex.Database;
using LibEvremex.Database.Enum;
using LibEvremex.Database.Model;
using LibEvremex.Enum;
using LibEvremex.Framework;
using LibEvremex.Sim_Pedals_Sprint.Enum;
using SmartControlLive;
using SmartControlLive.Model;
using SmartControlLive.ViewModel;
using USBInterface;
using Xunit;

namespace Tests.SmartControlLive
{
    /// <summary>
    /// The program's model and executor as the application context builds them, on a fresh event
    /// hub (objects of earlier tests stay on the old one), the test database and stand-in devices.
    /// Keys and buttons are raised where the raw input and the controller listeners raise them.
    /// </summary>
    [Collection("SmartControlLive")]
    public class PresetsAndBindingsTests : IDisposable
    {
        private const ushort EvremexVendorId = 0x30B7;
        /// <summary>
        /// The same three joystick values are used for the database row, the listener lookup and
        /// every raised button event, so they must stay in step.
        /// </summary>
        private const string JoystickVendorId = "1234", JoystickProductId = "5678", JoystickPath = "vid_04d2&pid_162e&test";
        private readonly List<string> _notifications = new List<string>();
        private readonly List<EProductId> _plugged = new List<EProductId>();
        /// <summary>
        /// Each test instance gets its own temp directory, so a settings file saved by one test is
        /// never read by another.
        /// </summary>
        private readonly string _settingsPath = Path.Combine(Path.GetTempPath(), "smartcontrollive-" + Guid.NewGuid().ToString("N"), "Settings.xml");
        private readonly LowLevelKeyboardListener _keyboardListener;
        private readonly Setting _setting;
        private readonly SimController _sim = new SimController();
        private readonly UserBindings _userBindings;
        private readonly InputDeviceListener _inputDeviceListener;
        /// <summary>
        /// Profile name to profile id, used to choose a bound action's target profile by name.
        /// </summary>
        private readonly Dictionary<string, Guid> _profileIds;

        public PresetsAndBindingsTests()
        {
            // Setting the static field to null makes the next GetInstance call return a new hub.
            // Handlers that earlier tests left on the old hub then no longer react to events
            // raised here.
            typeof(SystemEvents).GetField("_systemEvents", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            TestDatabase.EnsureInitialized();
            // Grouping by name and taking the first id in each group keeps ToDictionary from
            // throwing when two profiles share a name.
            _profileIds = DatabaseAccess.GetSmartControlProfileNames().GroupBy(p => p.Value).ToDictionary(g => g.Key, g => g.First().Key);

            // The listener needs the WPF window for its raw input, so it is made without its
            // constructor; its two events are what the raw input drives.
            _keyboardListener = (LowLevelKeyboardListener)FormatterServices.GetUninitializedObject(typeof(LowLevelKeyboardListener));
            // GetUninitializedObject leaves every field null, so both events must be assigned
            // before anything subscribes to them.
            _keyboardListener.OnKeyboardShurtcutPressed = new EventWrapper<KeyboardShortcut>();
            _keyboardListener.OnKeyboardKeyDown = new EventWrapper<string>();

            _setting = new Setting(_settingsPath);
            // With a new temp path this creates the file, so later reloads in a test read back
            // what the executor and view models saved.
            _setting.LoadFromDiskOrCreateFileIfNotExists();
            _userBindings = new UserBindings();
            _inputDeviceListener = new InputDeviceListener(_userBindings);
            // The executor is not kept in a field; the tests reach it only by raising events on
            // the objects it was built with.
            new UserBindingsExecutor(_setting, _userBindings, _keyboardListener, _inputDeviceListener, _sim);
            // Subscribed after construction, so the list holds only notifications sent while a
            // test runs.
            SystemEvents.GetInstance.SendNotification.Subscribe(_notifications.Add);
        }

        public void Dispose()
        {
            // Scanning is stopped before the devices are unregistered, and only ids added through
            // Plug are removed.
            _sim.StopScanning();
            _plugged.ForEach(id => HidStandIns.Unregister(EvremexVendorId, (ushort)id));
        }

        private void Plug(EProductId productId, IHidStandIn device)
        {
            // Recording the id is what lets Dispose unregister it even when the test fails partway
            // through.
            HidStandIns.Register(EvremexVendorId, (ushort)productId, device);
            _plugged.Add(productId);
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Checks the condition before the first sleep, polls every 5 ms and fails after 5 s.
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 5000, "timed out");
                Thread.Sleep(5);
            }
        }

        private SmartControlLiveProfile AddAndActivatePreset(string name)
        {
            SystemEvents.GetInstance.SmartControlLiveProfileAddRequest.Raise(new SmartControlLiveProfile { Name = name });
            // Last picks the newest preset with this name, because the shared database can already
            // hold one from an earlier test.
            var preset = _userBindings.SmartControlLiveProfiles.Profiles.Last(p => p.Name == name);
            SystemEvents.GetInstance.SetActiveSmartControlLiveProfile.Raise(preset);
            return preset;
        }

        private void PressKeys(string firstKey, string secondKey = "")
        {
            // Raises the key-downs first and then the combined shortcut. An empty second key means
            // a single-key shortcut, so its key-down is skipped and the shortcut carries an empty
            // second key.
            _keyboardListener.OnKeyboardKeyDown.Raise(firstKey);
            if (secondKey != "") _keyboardListener.OnKeyboardKeyDown.Raise(secondKey);
            _keyboardListener.OnKeyboardShurtcutPressed.Raise(new KeyboardShortcut(firstKey, secondKey));
        }

        private void Button(string button, ButtonState state) =>
            _inputDeviceListener.GetInputEventsFromDevice(JoystickVendorId, JoystickProductId, JoystickPath).Raise(Tuple.Create(
                new InputDevice { VendorId = JoystickVendorId, ProductId = JoystickProductId, DeviceId = JoystickPath },
                new ButtonShortcut { FirstKey = button, IsFirstKeyUp = state }));

        /// <summary>
        /// The game controller as AddInputDeviceViewModel stores it after the scan.
        /// </summary>
        private void AddJoystick()
        {
            // Stored under the active preset, so a preset must be activated first. BindButton
            // expects exactly one entry in InputDeviceBindings, so it has to run after this.
            DatabaseAccess.AddJoystick(SmartControlLiveProfile.ActiveProfileId, "Test wheel", JoystickVendorId, JoystickProductId, JoystickPath);
            SystemEvents.GetInstance.InputDeviceListChanged.Raise(new object());
        }

        private void BindButton(string button, ButtonState state, EActionType actionType, string profileName)
        {
            var dialog = new SetDeviceInputBindingViewModel(_userBindings.InputDeviceBindings.Single().Bindings.ToList(),
                JoystickVendorId, JoystickProductId, JoystickPath, _inputDeviceListener, _sim);
            // Recording is started before the button is raised, so the dialog captures that button
            // and its state as the binding's input.
            dialog.RecordButtonCommand.Execute(null);
            Button(button, state);
            dialog.SelectedActionType = actionType;
            dialog.SelectedProfileId = _profileIds[profileName];
            dialog.SaveCommand.Execute(null);
        }

        [Fact]
        public void PresetsAreAddedRenamedSwitchedByShortcutRememberedAndDeletedWithTheirBindings()
        {
            var add = new SetSmartControlLiveProfileViewModel(_keyboardListener, _userBindings) { Name = "Wet track" };
            add.RecordShortcutCommand.Execute(null);
            _keyboardListener.OnKeyboardKeyDown.Raise("LCONTROL");
            _keyboardListener.OnKeyboardKeyDown.Raise("W");
            add.SaveCommand.Execute(null);
            var preset = _userBindings.SmartControlLiveProfiles.Profiles.Last(p => p.Name == "Wet track");
            // The two recorded key-downs are joined into the id, LCONTROL followed by W giving
            // "LCONTROLW".
            Assert.Equal("LCONTROLW", preset.ShortcutId);

            // This constructor takes the existing preset, so saving renames it in place and keeps
            // its Id; the lookup below therefore goes by Id, not by name.
            var rename = new SetSmartControlLiveProfileViewModel(_keyboardListener, preset, _userBindings) { Name = "Dry track" };
            rename.SaveCommand.Execute(null);
            preset = _userBindings.SmartControlLiveProfiles.Profiles.Single(p => p.Id == preset.Id);
            Assert.Equal("Dry track", preset.Name);

            var overview = new SmartControlLiveProfileOverviewViewModel(new InputBindingsViewModel(_userBindings, _keyboardListener, _inputDeviceListener, _sim), _setting);
            // Switching to the "(empty)" preset first makes the shortcut's effect visible as a
            // change of ActiveProfileId.
            overview.ActiveProfile = overview.Profiles.Single(p => p.Name == "(empty)");
            PressKeys("LCONTROL", "W");
            Assert.Equal(preset.Id, SmartControlLiveProfile.ActiveProfileId);

            // Starts from an empty binding list; the saved binding goes to the preset that is
            // active at that moment, the renamed one.
            var bind = new SetKeyboardBindingViewModel(new List<KeyboardBinding>(), overview.Profiles.ToList(), _keyboardListener, _sim);
            bind.RecordShortcutCommand.Execute(null);
            _keyboardListener.OnKeyboardKeyDown.Raise("NUMPAD5");
            bind.SelectedProfileId = _profileIds["Rain"];
            bind.SaveCommand.Execute(null);
            // The action value is the target profile's Guid in "N" format, 32 hex digits without
            // hyphens.
            Assert.Equal(_profileIds["Rain"].ToString("N"), DatabaseAccess.LoadKeyboardBinding(preset.Id.Value).Single(b => b.Id == "NUMPAD5").Action.Value);

            // The next start: the saved settings activate the preset again, and its binding loads.
            SmartControlLiveProfile.ActiveProfileId = -1;
            var setting = new Setting(_settingsPath);
            setting.LoadFromDiskOrCreateFileIfNotExists();
            new SmartControlLiveProfileOverviewViewModel(new InputBindingsViewModel(_userBindings, _keyboardListener, _inputDeviceListener, _sim), setting);
            Assert.Equal(preset.Id, SmartControlLiveProfile.ActiveProfileId);
            Assert.Contains(_userBindings.KeyboardBindings.Bindings, b => b.Id == "NUMPAD5");

            // Deleting the active preset also clears the overview's selection and the loaded
            // keyboard bindings, as the three asserts below check.
            new ConfirmDeleteActionDialogWindowViewModel(preset).Delete.Execute(null);
            Assert.DoesNotContain(_userBindings.SmartControlLiveProfiles.Profiles, p => p.Id == preset.Id);
            Assert.Null(overview.ActiveProfile);
            Assert.Empty(_userBindings.KeyboardBindings.Bindings);
        }

        [Fact]
        public void KeyBindingsSetTheBoundProfileAndStepTheBrakeForceOnAStandInSprint()
        {
            var device = new LegacyPedalDevice();
            Plug(EProductId.Sprint, device);
            _sim.StartScanning();
            var sprint = _sim.SimPedalsSprint;
            // Commands are only sent once the device reports Normal; the brake force is then set
            // to 30 to give a known starting value.
            WaitFor(() => sprint.DeviceStatus == ESimDeviceStatus.Normal);
            Func<double> brakeForce = () => _sim.SimProfileController.ActiveProfile.SimPedalsSprint.BrakeProfile.MaximumCalibratedForceInKilogram;
            sprint.Brake.SetBrakeForce(30);
            WaitFor(() => brakeForce() == 30);

            AddAndActivatePreset("Sprint keys");
            // Each press of NUMPAD8 raises the brake force by the action's "5": 30 becomes 35,
            // then 40. The waits between presses keep the two steps from overlapping.
            SystemEvents.GetInstance.KeyboardBindingAddRequest.Raise(new KeyboardBinding { Shortcut = new KeyboardShortcut("NUMPAD8"), Action = new UserAction(EActionType.IncreaseBrakeForceSimPedalsSprint, "5") });
            SystemEvents.GetInstance.KeyboardBindingAddRequest.Raise(new KeyboardBinding { Shortcut = new KeyboardShortcut("LSHIFT", "NUMPAD7"), Action = new UserAction(EActionType.SetProfile, _profileIds["Default"].ToString("N")) });

            PressKeys("NUMPAD8");
            WaitFor(() => brakeForce() == 35);
            PressKeys("NUMPAD8");
            WaitFor(() => brakeForce() == 40);
            // Comparing in order checks both that one notification was sent per step and that they
            // came in sequence.
            Assert.Equal(new[] { "Brakeforce set to 35 kg.", "Brakeforce set to 40 kg." }, _notifications.Where(n => n.StartsWith("Brakeforce")));

            PressKeys("LSHIFT", "NUMPAD7");
            // The profile id goes out first; the brake's last curve point ends its settings.
            WaitFor(() => sprint.GetMyProfileId(_sim.SimProfileController.ActiveProfile) == _profileIds["Default"]
                          && device[(int)SimPedalsSprintCommand.HID_CMD_BRAKE_PROFILE_100] == Converter.PercentageToTwelveBit(100));
            Assert.Contains("Profile Default set.", _notifications);

            // The seeded profile holds the Sprint brake's defaults: 30 kg, a 5 % dead zone and a linear curve.
            Assert.Equal(30 * 48, (int?)device[(int)SimPedalsSprintCommand.HID_CMD_BRAKE_DEADZONE_MAX]);
            Assert.Equal(Converter.PercentageToTwelveBit(5), (int?)device[(int)SimPedalsSprintCommand.HID_CMD_BRAKE_DEADZONE_MIN]);
            // The six curve points 0, 20, …, 100 % are read from six consecutive command ids
            // starting at PROFILE_0. A register that was never written reads as 0.
            Assert.Equal(new[] { 0, 20, 40, 60, 80, 100 }.Select(p => Converter.PercentageToTwelveBit(p)),
                Enumerable.Range((int)SimPedalsSprintCommand.HID_CMD_BRAKE_PROFILE_0, 6).Select(id => (int)(device[id] ?? 0)));
        }

        [Fact]
        public void ButtonBindingsRunOnTheirPressOrReleaseAndNoLongerOnceTheControllerIsRemoved()
        {
            AddAndActivatePreset("Wheel buttons");
            AddJoystick();
            // Button3 acts on its press and Button4 on its release, so a press and a release of
            // each are raised to show that only the bound state triggers.
            BindButton("Button3", ButtonState.Down, EActionType.SetProfile, "Rain");
            BindButton("Button4", ButtonState.Up, EActionType.SetProfile, "LightBrake");

            Button("Button3", ButtonState.Down);
            Button("Button3", ButtonState.Up);
            Button("Button4", ButtonState.Down);
            // The whole list is compared, which also shows that adding the preset, the joystick
            // and the bindings sent no notification.
            Assert.Equal(new[] { "Profile Rain set." }, _notifications);
            Button("Button4", ButtonState.Up);
            Assert.Equal(new[] { "Profile Rain set.", "Profile LightBrake set." }, _notifications);

            // Deleting the device matches on vendor, product and device id. Afterwards neither
            // binding fires, so the count stays at 2, and the joystick row is gone from the
            // database.
            new ConfirmDeleteActionDialogWindowViewModel(new InputDevice { Name = "Test wheel", VendorId = JoystickVendorId, ProductId = JoystickProductId, DeviceId = JoystickPath }).Delete.Execute(null);
            Button("Button3", ButtonState.Down);
            Button("Button4", ButtonState.Up);
            Assert.Equal(2, _notifications.Count);
            Assert.Empty(DatabaseAccess.LoadJoystickDevices(SmartControlLiveProfile.ActiveProfileId));
        }

        [Fact]
        public void AMomentaryProfileIsActiveWhileTheButtonIsHeldAndTheSnapshotIsRestoredOnRelease()
        {
            Plug(EProductId.Sprint, new LegacyPedalDevice());
            _sim.StartScanning();
            var sprint = _sim.SimPedalsSprint;
            WaitFor(() => sprint.DeviceStatus == ESimDeviceStatus.Normal);
            // A random id can be no seeded profile's id, so seeing it again on release proves that
            // the device's earlier state was restored.
            var before = Guid.NewGuid();
            sprint.SendCommandSetProfileId(before);
            WaitFor(() => sprint.GetMyProfileId(_sim.SimProfileController.ActiveProfile) == before);

            AddAndActivatePreset("Momentary");
            AddJoystick();
            BindButton("Button1", ButtonState.Down, EActionType.ActivateProfileWhilePressingButton, "HeavyBrake");

            Button("Button1", ButtonState.Down);
            // While Button1 is held, the device carries HeavyBrake's id. Release sends "Profile
            // restored." and the device returns to the earlier id.
            WaitFor(() => sprint.GetMyProfileId(_sim.SimProfileController.ActiveProfile) == _profileIds["HeavyBrake"]);

            Button("Button1", ButtonState.Up);
            WaitFor(() => _notifications.Contains("Profile restored."));
            WaitFor(() => sprint.GetMyProfileId(_sim.SimProfileController.ActiveProfile) == before);
        }
    }
}
