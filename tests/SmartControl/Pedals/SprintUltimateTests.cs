using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using EvremexDevices;
using LibEvremex;
using LibEvremex.Enum;
using LibEvremex.Framework;
using LibEvremex.Sim_Pedals_Sprint.Enum;
using LibEvremex.Sim_Pedals_Ultimate.Enum;
using SmartControl.Controller_Sprint_Pedal.Models;
using SmartControl.Controller_Sprint_Pedal.Models.Enums;
using SmartControl.Profile.Models;
using USBInterface;
using Xunit;
using SprintProfileViewModel = SmartControl.Controller_Sprint_Pedal.ViewModels.ProfileViewModel;
using UltimateCalibration = SmartControl.Controller_Ultimate.Models.Calibration;
using UltimateProfileViewModel = SmartControl.Controller_Ultimate.ViewModels.ProfileViewModel;

namespace Tests.SmartControl.Pedals
{
    /// <summary>
    /// The Sprint and Ultimate+ tabs' jobs with stand-in devices, through the view models under
    /// their views (the calibration view models hold WPF brushes, so the calibration models are
    /// driven directly).
    /// </summary>
    [Collection("Evremex devices")]
    public class SprintUltimateTests : IDisposable
    {
        private const ushort VendorId = 0x30B7;
        private readonly SimController _sim = new SimController();
        private readonly LegacyPedalDevice _device = new LegacyPedalDevice();
        /// <summary>
        /// Holds the one product id registered in this test, so Dispose can unregister it.
        /// </summary>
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
                Assert.True(watch.ElapsedMilliseconds < 20000, "timed out");
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// Takes a status getter because the Sprint and the Ultimate+ are read through different
        /// controller properties. Call it once per test, before anything talks to the device.
        /// </summary>
        private void Plug(EProductId productId, Func<ESimDeviceStatus> deviceStatus)
        {
            _plugged = productId;
            HidStandIns.Register(VendorId, (ushort)productId, _device);
            _sim.StartScanning();
            WaitFor(() => deviceStatus() == ESimDeviceStatus.Normal);
        }

        /// <summary>
        /// Reads six registers from HID_CMD_THROTTLE_PROFILE_0 upward as the throttle curve. A null
        /// register counts as 0.
        /// </summary>
        private int[] SprintThrottleCurveOnDevice() => Enumerable.Range((int)SimPedalsSprintCommand.HID_CMD_THROTTLE_PROFILE_0, 6)
            .Select(id => (int)(_device[id] ?? 0)).ToArray();

        [Fact]
        public void ASprintCurvePresetReachesTheDeviceAndStaysShown()
        {
            Plug(EProductId.Sprint, () => _sim.SimPedalsSprint.DeviceStatus);
            TestDatabase.EnsureInitialized();
            var throttle = new SprintProfileViewModel(_sim.SimPedalsSprint, new SmartControlProfileController(_sim)).ThrottlePedalSettingsViewModel;

            // The S shape preset is expected on the device as 0, 10, 30, 70, 90 and 100 percent,
            // each converted to twelve bits.
            throttle.SelectedItemCombobox = "S shape";
            var expected = new[] { 0, 10, 30, 70, 90, 100 }.Select(p => Converter.PercentageToTwelveBit(p)).ToArray();
            WaitFor(() => SprintThrottleCurveOnDevice().SequenceEqual(expected));

            // UpdateGui, run every 30 ms by the page, shows what the device's replies put into
            // the active profile.
            WaitFor(() => { throttle.UpdateGui(); return throttle.SelectedItemCombobox == "S shape"; });
            // The 60 percent point holds the preset's 70 percent, shown as the fraction 0.7.
            Assert.Equal(0.7, throttle.PedalOutputSixtyInPercentage);
        }

        [Fact]
        public void CurvePointsAndDeadzonesAreClampedBeforeTheyAreSent()
        {
            Plug(EProductId.Sprint, () => _sim.SimPedalsSprint.DeviceStatus);
            TestDatabase.EnsureInitialized();
            var throttle = new SprintProfileViewModel(_sim.SimPedalsSprint, new SmartControlProfileController(_sim)).ThrottlePedalSettingsViewModel;
            var pedal = _sim.SimPedalsSprint.Throttle;
            // The 40 percent point and the bottom deadzone are set on the library pedal, then read
            // back. ActiveProfile therefore holds 40 and 10 before the view model clamps against
            // them.
            pedal.SendUsbMessageOutputValueWhenIputValueIsFourtyProcent(40);
            pedal.SendUsbMessageDeadzoneBottom(10);
            pedal.SendUsbMessageRequestSettings();
            WaitFor(() => pedal.ActiveProfile.FourtyPercentage == 40 && pedal.ActiveProfile.DeadzoneBottomPercentage == 10);

            // A point lies between its neighbours; the top deadzone leaves room for the bottom one
            // and goes out as its distance from full scale.
            throttle.PedalOutputTwentyInPercentage = 0.9;
            throttle.DeadzoneTopValueInPercentage = 0.97;
            WaitFor(() => _device[(int)SimPedalsSprintCommand.HID_CMD_THROTTLE_PROFILE_20] == Converter.PercentageToTwelveBit(40)
                          && _device[(int)SimPedalsSprintCommand.HID_CMD_THROTTLE_DEADZONE_MAX] == 4095 - Converter.PercentageToTwelveBit(90));

            // Six points that match no preset show as Custom.
            pedal.ActiveProfile.TwentyPercentage = 21;
            throttle.UpdateGui();
            Assert.Equal("Custom", throttle.SelectedItemCombobox);
        }

        [Fact]
        public void ABrakeForceARubberChangeAndADeadzoneReachTheUltimate()
        {
            Plug(EProductId.UltimatePlus, () => _sim.SimPedalsUltimate.DeviceStatus);
            TestDatabase.EnsureInitialized();
            var profile = new UltimateProfileViewModel(_sim.SimPedalsUltimate, new SmartControlProfileController(_sim));
            var brake = profile.BrakePedalSettingsViewModel;

            // 120 kg is expected as 120 * 25 = 3000 in the brake calibration maximum.
            brake.CalibratedMaximumKilogramValue = 120;
            WaitFor(() => _device[(int)ESimPedalsUltimateCommand.HID_CMD_BRAKE_CALIB_MAX] == 120 * 25);
            WaitFor(() => brake.CalibratedMaximumKilogramValue == 120);

            // The soft rubber takes at most 100 kg, so the force comes down with it.
            brake.SelectedBrakeRubberColor = "Soft";
            // Both the shown force and the register drop to 100 kg, which is 100 * 25 = 2500.
            WaitFor(() => brake.MaximumForceInKilogram == 100 && _device[(int)ESimPedalsUltimateCommand.HID_CMD_BRAKE_CALIB_MAX] == 100 * 25);

            // The top deadzone leaves room for the bottom one.
            profile.ThrottlePedalSettingsViewModel.DeadzoneBottomValueInPercentage = 0.2;
            // The bottom deadzone must reach ActiveProfile before the top is set, because the top
            // is clamped against it.
            WaitFor(() => _sim.SimPedalsUltimate.Throttle.ActiveProfile.DeadzoneBottomPercentage == 20);
            profile.ThrottlePedalSettingsViewModel.DeadzoneTopValueInPercentage = 0.9;
            // With a bottom of 20, a top of 0.9 is cut to 80 and sent as 4095 -
            // PercentageToTwelveBit(80).
            WaitFor(() => _device[(int)ESimPedalsUltimateCommand.HID_CMD_THROTTLE_DEADZONE_MAX] == 4095 - Converter.PercentageToTwelveBit(80));
            // The top deadzone's marker sits where the pedal takes it, down from full scale.
            profile.ThrottlePedalSettingsViewModel.DeadzoneTopValueInPercentage = 0.1;
            // 0.1 shows as 4095 - PercentageToTwelveBit(10).
            WaitFor(() => profile.ThrottlePedalSettingsViewModel.InvertedDeadzoneTopValueInAdc == 4095 - Converter.PercentageToTwelveBit(10));
        }

        [Fact]
        public void TheSprintCalibrationRunsItsStepsInOrderAndSavesWhatItMeasured()
        {
            Plug(EProductId.Sprint, () => _sim.SimPedalsSprint.DeviceStatus);
            var calibration = new Calibration(_sim.SimPedalsSprint);
            var states = new List<ECalibrationState>();
            // Records the state at each status change, so the whole sequence can be compared at
            // the end.
            calibration.CalibrationStatusChanged.Subscribe(_ => states.Add(calibration.CalibrationState));
            _device.SendPosition(300, 200, 400);

            calibration.StartCalibration();
            // StartCalibration sets the device status synchronously.
            Assert.Equal(ESimDeviceStatus.CalibrationInProgress, _sim.SimPedalsSprint.DeviceStatus);
            // This one step passes through Initialization into PedalsInRestPosition without
            // another call.
            calibration.NextCalibrationStep();
            Thread.Sleep(250);
            // Pressing the throttle while its axis is detected moves on by itself.
            calibration.NextCalibrationStep();
            Thread.Sleep(150);
            _device.SendPosition(3000, 200, 400);
            WaitFor(() => calibration.ThrottleMaximumValue == 3000);
            calibration.NextCalibrationStep();
            _device.SendPosition(300, 4000, 400);
            // The brake maximum comes out as 65 * 48, not as the 4000 pushed.
            WaitFor(() => calibration.BrakeMaximumValue == 65 * 48);
            calibration.NextCalibrationStep();
            _device.SendPosition(300, 200, 3500);
            WaitFor(() => calibration.ClutchMaximumValue == 3500);
            calibration.NextCalibrationStep();
            // The first of these two calls sends the values; the second reaches Done.
            calibration.NextCalibrationStep();

            Assert.Equal(new[]
            {
                ECalibrationState.SelectPedalsToCalibrate, ECalibrationState.Initialization, ECalibrationState.PedalsInRestPosition,
                ECalibrationState.DetectThrottleAxis, ECalibrationState.DetermineMaxValueThrottle, ECalibrationState.DetermineMaxValueBrake,
                ECalibrationState.DetermineMaxValueClutch, ECalibrationState.SendCalibrationValuesToPedalController, ECalibrationState.Done
            }, states.ToArray());
            // The Sprint brake's results land in its deadzone registers: the rest value 200 as the
            // minimum offset and 65 * 48 as the maximum.
            WaitFor(() => _device[(int)SimPedalsSprintCommand.HID_CMD_THROTTLE_CALIB_MAX] == 3000
                          && _device[(int)SimPedalsSprintCommand.HID_CMD_THROTTLE_CALIB_MIN] == 300
                          && _device[(int)SimPedalsSprintCommand.HID_CMD_BRAKE_DEADZONE_MIN_OFFSET] == 200
                          && _device[(int)SimPedalsSprintCommand.HID_CMD_BRAKE_DEADZONE_MAX] == 65 * 48
                          && _device[(int)SimPedalsSprintCommand.HID_CMD_CALIB_ENABLE] == 0);
            // Finishing the calibration returns the device to Normal.
            Assert.Equal(ESimDeviceStatus.Normal, _sim.SimPedalsSprint.DeviceStatus);
        }

        [Fact]
        public void TheUltimateCalibrationDetectsEachPedalAndSavesWhatItMeasured()
        {
            Plug(EProductId.UltimatePlus, () => _sim.SimPedalsUltimate.DeviceStatus);
            // The rubber maximum force is set and confirmed before the calibration model is built.
            _sim.SimPedalsUltimate.Brake.SendUsbMessageRubberMaxForce(140);
            WaitFor(() => _sim.SimPedalsUltimate.Brake.RubberMaximumForce == 140);
            var calibration = new UltimateCalibration(_sim.SimPedalsUltimate);
            _device.SendPosition(300, 200, 400);

            calibration.StartCalibration();
            calibration.NextCalibrationStep();
            Thread.Sleep(250);
            // Each axis step moves on by itself once its pedal is pressed.
            calibration.NextCalibrationStep();
            Thread.Sleep(150);
            _device.SendPosition(3000, 200, 400);
            WaitFor(() => calibration.ThrottleMaximumValue == 3000);
            calibration.NextCalibrationStep();
            Thread.Sleep(150);
            _device.SendPosition(300, 2500, 400);
            WaitFor(() => calibration.BrakeMaximumValue == 2500);
            calibration.NextCalibrationStep();
            Thread.Sleep(150);
            _device.SendPosition(300, 200, 3500);
            WaitFor(() => calibration.ClutchMaximumValue == 3500);
            calibration.NextCalibrationStep();
            calibration.NextCalibrationStep();

            // The Ultimate+ brake's results land in the brake calibration registers, 2500 and 200.
            WaitFor(() => _device[(int)ESimPedalsUltimateCommand.HID_CMD_THROTTLE_CALIB_MAX] == 3000
                          && _device[(int)ESimPedalsUltimateCommand.HID_CMD_THROTTLE_CALIB_MIN] == 300
                          && _device[(int)ESimPedalsUltimateCommand.HID_CMD_BRAKE_CALIB_MAX] == 2500
                          && _device[(int)ESimPedalsUltimateCommand.HID_CMD_BRAKE_CALIB_MIN] == 200
                          && _device[(int)ESimPedalsUltimateCommand.HID_CMD_CLUTCH_CALIB_MAX] == 3500
                          && _device[(int)ESimPedalsUltimateCommand.HID_CMD_CLUTCH_CALIB_MIN] == 400
                          && _device[(int)ESimPedalsUltimateCommand.HID_CMD_CALIB_ENABLE] == 0);
            Assert.Equal(ESimDeviceStatus.Normal, _sim.SimPedalsUltimate.DeviceStatus);
        }

        [Fact]
        public void UncheckedPedalsAreSkippedPreviousStepsMapBackAndCancellingReloadsTheEeprom()
        {
            Plug(EProductId.Sprint, () => _sim.SimPedalsSprint.DeviceStatus);
            var calibration = new Calibration(_sim.SimPedalsSprint);

            calibration.StartCalibration();
            // Unchecking the throttle after start makes every later step skip it.
            calibration.IsThrottleCheckedForCalibration = false;
            calibration.NextCalibrationStep();
            Assert.Equal(ECalibrationState.PedalsInRestPosition, calibration.CalibrationState);
            // With the throttle skipped, the next step jumps from rest position straight to the
            // brake maximum.
            calibration.NextCalibrationStep();
            Assert.Equal(ECalibrationState.DetermineMaxValueBrake, calibration.CalibrationState);
            // Going back from the brake step skips the throttle states as well and lands on the
            // rest position.
            calibration.PreviousCalibrationStep();
            Assert.Equal(ECalibrationState.PedalsInRestPosition, calibration.CalibrationState);

            // Cancelling sets Aborted at once. It then writes 0 to the brake load and calibration
            // enable registers, and the device goes back to Normal.
            calibration.StopCalibration();
            Assert.Equal(ECalibrationState.Aborted, calibration.CalibrationState);
            WaitFor(() => _device[(int)SimPedalsSprintCommand.HID_CMD_BRAKE_LOAD] == 0 && _device[(int)SimPedalsSprintCommand.HID_CMD_CALIB_ENABLE] == 0);
            Assert.Equal(ESimDeviceStatus.Normal, _sim.SimPedalsSprint.DeviceStatus);
        }
    }
}
