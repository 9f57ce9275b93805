using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using EvremexDevices;
using LibEvremex;
using LibEvremex.Enum;
using LibEvremex.Sim_MagShift_Shared;
using LibEvremex.Sim_MagShift_Shared.Enum;
using SmartControl.Controller_MagShift.Models;
using SmartControl.Controller_MagShift_Mini.Models;
using SmartControl.Controller_MagShift_Shared.Models;
using SmartControl.Controller_MagShift_Shared.ViewModels.Controls;
using SmartControl.Hid.Keyboard;
using USBInterface;
using Xunit;
using MagShiftInput = LibEvremex.Sim_MagShift.Enum.EGetInputSetting;

namespace Tests.SmartControl.MagShift
{
    /// <summary>
    /// The MagShift tabs' jobs with stand-in devices. The profile rows, the preset window and the
    /// outputs switches hold WPF types and do not load under Mono, so these tests send what those
    /// view models send.
    /// </summary>
    [Collection("Evremex devices")]
    public class MagShiftTests : IDisposable
    {
        private const ushort VendorId = 0x30B7;
        private readonly SimController _sim = new SimController();
        private readonly MagShiftDevice _device = new MagShiftDevice();
        private EProductId _plugged;

        public void Dispose()
        {
            _sim.StopScanning();
            HidStandIns.Unregister(VendorId, (ushort)_plugged);
        }

        private static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 5000, "timed out");
                Thread.Sleep(5);
            }
        }

        private void Plug(EProductId productId)
        {
            _plugged = productId;
            HidStandIns.Register(VendorId, (ushort)productId, _device);
            _sim.StartScanning();
        }

        [Fact]
        public void APresetsSettingsReachTheMagShift()
        {
            Plug(EProductId.MagShift);
            var magShift = _sim.SimMagShift;
            WaitFor(() => magShift.DeviceStatus == ESimDeviceStatus.Normal);

            // What ProfileViewModel's apply-preset handler sends.
            var preset = MagShiftPresets.DefaultPresets.Single(p => p.Display.EndsWith("Office Offender"));
            preset.Settings.ForEach(magShift.SendCommandSetInputSettings);
            magShift.SendCommandGetSettings(MagShiftInput.AllInputs);

            var profile = magShift.ActiveProfile;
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
            var output = popup.ApplyToKey(0x16);
            magShift.SendCommandSetInputSettings(Settings.SingleKeyboardOutput((byte)EInputId.LeverPush, output.Value));
            magShift.SendCommandGetSettings(MagShiftInput.AllInputs);

            WaitFor(() => magShift.ActiveProfile.InputLeverPush.PrimaryInputConfiguration.InputDeviceType == EInputDeviceType.Keyboard);
            var readBack = new KeyboardOutput(magShift.ActiveProfile.InputLeverPush.PrimaryInputConfiguration.InputDeviceValue);
            Assert.Equal(EModifierMasks.LeftCtrl | EModifierMasks.RightAlt, readBack.Modifiers);
            Assert.Equal("S", readBack.ToString());
            popup.CurrentFlags = readBack.Modifiers;
            Assert.True(popup.IsLeftControlChecked && popup.IsRightAltChecked && !popup.IsLeftAltChecked);
        }

        [Fact]
        public void OutputsAreDisabledAndEnabledAgain()
        {
            Plug(EProductId.MagShift);
            var magShift = _sim.SimMagShift;
            WaitFor(() => magShift.DeviceStatus == ESimDeviceStatus.Normal);

            // What EnableDisableOutputsViewModel sends with both boxes checked, then what the
            // profile page sends when the device is ready.
            magShift.SendCommandRequestOutputDisabled(EOutputState.PrimaryOutputDisabled | EOutputState.SecondaryOutputDisabled);
            WaitFor(() => _device[35] == 3);
            magShift.SendCommandRequestOutputDisabled(EOutputState.PrimaryAndSecondaryOutputEnabled);
            WaitFor(() => _device[35] == 0);
        }
    }

    public class MagShiftRuleTests
    {
        [Fact]
        public void KeysAndMediaKeysHaveTheirHidUsageCodes()
        {
            Assert.Equal(new ushort[] { 0x28, 0x29, 0x2C, 0x3D, 0x4A, 0x4D },
                new[] { KeyUsageCodes.Return, KeyUsageCodes.Escape, KeyUsageCodes.Spacebar, KeyUsageCodes.F4, KeyUsageCodes.Home, KeyUsageCodes.End }.Select(k => (ushort)k));
            Assert.Equal(new[] { "A", "Z", "1", "0", "Enter", "F4", "F13", "Delete", "Keypad 1", "Keypad =", "0x00" },
                new byte[] { 0x04, 0x1D, 0x1E, 0x27, 0x28, 0x3D, 0x68, 0x4C, 0x59, 0x67, 0x00 }.Select(Scancodes.GetName));
            Assert.Equal(0x0116, KeyboardOutput.KeyCodeOf('s', EModifierMasks.LeftCtrl));

            // The media keys a MediaOutput offers are the consumer-page codes the presets send.
            Assert.Equal((ushort)MediaOutput.MediaKeys.ScanNextTrack, (ushort)ConsumerControlUsageCodes.ScanNextTrack);
            Assert.Equal((ushort)MediaOutput.MediaKeys.PlayPause, (ushort)ConsumerControlUsageCodes.PlayPause);
            Assert.Equal((ushort)MediaOutput.MediaKeys.VolumeUp, (ushort)ConsumerControlUsageCodes.VolumeIncrement);
            Assert.Equal((ushort)MediaOutput.MediaKeys.VolumeDown, (ushort)ConsumerControlUsageCodes.VolumeDecrement);
        }

        [Fact]
        public void PresetTablesSetEachInputOnce()
        {
            foreach (var preset in MagShiftPresets.DefaultPresets)
            {
                var ids = preset.Settings.Select(s => s.InputId).ToList();
                Assert.Equal(ids.Distinct(), ids);
                Assert.Equal(preset.Display.EndsWith("Back on Track") ? 2 : 5, ids.Count);
                Assert.Equal(ids.Count == 5, preset.AltersLeverPull && preset.AltersLeverPush && preset.AltersLeftButton && preset.AltersMiddleButton && preset.AltersRightButton);
            }

            foreach (var preset in MagShiftMiniPresets.DefaultPresets)
            {
                Assert.True(preset.Settings.Select(s => s.InputId).SequenceEqual(new[] { EInputId.LeverPull, EInputId.LeverPush }));
                Assert.True(preset.AltersLeverPull && preset.AltersLeverPush);
            }
        }
    }
}
