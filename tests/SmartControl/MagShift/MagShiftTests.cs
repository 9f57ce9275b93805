/*
 * Sends MagShift and MagShift Mini settings through SimController to a MagShiftDevice registered
 * under the product id each test picks. Each test waits for the values to come back in
 * ActiveProfile. The tests cover applying a whole preset, a key with modifiers built by the
 * modifier popup view model, and a single lever row on the Mini. Plug must run before anything
 * touches the controller's device objects, and Dispose unregisters whichever product id Plug
 * registered.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using EvremexDevices;
using LibEvremex;
using LibEvremex.Enum;
using LibEvremex.Sim_MagShift_Mini.Enum;
using LibEvremex.Sim_MagShift_Shared;
using LibEvremex.Sim_MagShift_Shared.Enum;
using SmartControl.Controller_MagShift.Models;
using SmartControl.Controller_MagShift_Shared.Models;
using SmartControl.Controller_MagShift_Shared.ViewModels.Controls;
using SmartControl.Hid.Keyboard;
using USBInterface;
using Xunit;

namespace Tests.SmartControl.MagShift
{
    /// <summary>
    /// The MagShift tabs' jobs with stand-in devices. The profile rows and the preset window hold
    /// WPF types and do not load under Mono, so these tests send what those view models send.
    /// </summary>
    [Collection("Evremex devices")]
    public class MagShiftTests : IDisposable
    {
        private const ushort VendorId = 0x30B7;
        private readonly SimController _sim = new SimController();
        private readonly MagShiftDevice _device = new MagShiftDevice();
        /// <summary>
        /// Holds the product id given to Plug, so Dispose can unregister the same one.
        /// </summary>
        private EProductId _plugged;

        public void Dispose()
        {
            _sim.StopScanning();
            HidStandIns.Unregister(VendorId, (ushort)_plugged);
        }

        /// <summary>
        /// Polls every 5 ms and fails after 5 s.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 5000, "timed out");
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// The same MagShiftDevice instance is registered under whichever product id is given, so
        /// each test plugs one id only.
        /// </summary>
        private void Plug(EProductId productId)
        {
            _plugged = productId;
            HidStandIns.Register(VendorId, (ushort)productId, _device);
            _sim.StartScanning();
        }

        [Fact]
        public void APresetsSettingsReachTheMagShiftAndComeBack()
        {
            Plug(EProductId.MagShift);
            var magShift = _sim.SimMagShift;
            WaitFor(() => magShift.DeviceStatus == ESimDeviceStatus.Normal);

            // What ProfileViewModel's apply-preset handler sends.
            var preset = MagShiftPresets.DefaultPresets.Single(p => p.Display.EndsWith("Office Offender"));
            // Single throws if no preset display, or more than one, ends in that text. Each of the
            // preset's Settings is sent on its own.
            preset.Settings.ForEach(magShift.SendCommandSetInputSettings);

            var profile = magShift.ActiveProfile;
            // The comparison is ordered: the preset's Settings must list lever pull, lever push,
            // left, middle and right button in that order to match the active profile.
            WaitFor(() => preset.Settings.SequenceEqual(new[]
                { profile.InputLeverPull, profile.InputLeverPush, profile.InputLeftButton, profile.InputMiddleButton, profile.InputRightButton }));
        }

        [Fact]
        public void AKeyWithModifiersIsReadBackFromTheDevice()
        {
            Plug(EProductId.MagShift);
            var magShift = _sim.SimMagShift;
            WaitFor(() => magShift.DeviceStatus == ESimDeviceStatus.Normal);

            var popup = new ModifierKeySelectionPopupViewModel { IsLeftControlChecked = true, IsRightAltChecked = true };
            // ApplyToKey joins the checked modifiers with key code 0x16. Its result is nullable,
            // hence the Value read, and the test expects it to read back as "S".
            var output = popup.ApplyToKey(0x16);
            magShift.SendCommandSetInputSettings(Settings.SingleKeyboardOutput((byte)EInputId.LeverPush, output.Value));

            // The type is awaited before the value is decoded, so the read does not pick up the
            // push row as it stood before the write.
            WaitFor(() => magShift.ActiveProfile.InputLeverPush.PrimaryInputConfiguration.InputDeviceType == EInputDeviceType.Keyboard);
            var readBack = new KeyboardOutput(magShift.ActiveProfile.InputLeverPush.PrimaryInputConfiguration.InputDeviceValue);
            Assert.Equal(EModifierMasks.LeftCtrl | EModifierMasks.RightAlt, readBack.Modifiers);
            Assert.Equal("S", readBack.ToString());
            // Setting CurrentFlags from the decoded modifiers must tick exactly the boxes that
            // were set. Left Alt, which was never set, must stay unticked.
            popup.CurrentFlags = readBack.Modifiers;
            Assert.True(popup.IsLeftControlChecked && popup.IsRightAltChecked && !popup.IsLeftAltChecked);
        }

        [Fact]
        public void ALeverSettingReachesTheMagShiftMiniAndComesBack()
        {
            Plug(EProductId.MagShiftMini);
            var mini = _sim.SimMagShiftMini;
            WaitFor(() => mini.DeviceStatus == ESimDeviceStatus.Normal);
            // Counts change notifications for the push row, so the wait also proves the UI would
            // have been told.
            var shown = 0;
            mini.ActiveProfile.InputLeverPushSettingsChanged.Subscribe(_ => shown++);

            // What the Mini's ProfileViewModel sends once the device is ready, then for an edit of
            // the push row; the read may overtake the write, so the value is awaited.
            mini.SendCommandRequestOutputDisabled(EOutputState.PrimaryAndSecondaryOutputEnabled);
            mini.SendCommandGetSettings(EGetInputSetting.AllInputs);
            // Primary and secondary configurations differ in every field (mode, device type,
            // value, edge and duration), so a mix-up between them would break the equality.
            var sent = new Settings((byte)EInputId.LeverPush, EFunction.And, 1500, EMode.Pulse, EInputDeviceType.Keyboard, 0x0116,
                EInputEvent.FallingEdge, 250, EMode.Hold, EInputDeviceType.ConsumerMedia, 0xE9, EInputEvent.RisingEdge, 300);
            mini.SendCommandSetInputSettings(sent);

            WaitFor(() => sent.Equals(mini.ActiveProfile.InputLeverPush) && shown > 0);
            // The pull row must differ, so the write is shown to have reached the push row only.
            Assert.NotEqual(sent, mini.ActiveProfile.InputLeverPull);
        }
    }
}
