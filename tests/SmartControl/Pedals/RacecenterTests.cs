using System;
using System.Diagnostics;
using System.Threading;
using EvremexDevices;
using LibEvremex;
using LibEvremex.Enum;
using LibEvremex.Framework;
using LibEvremex.Sim_Pedals_Racecenter.Enum;
using SmartControl.Controller_Racecenter.Models;
using SmartControl.Controller_Racecenter.ViewModels;
using SmartControl.Profile.Models;
using USBInterface;
using Xunit;

namespace Tests.SmartControl.Pedals
{
    /// <summary>
    /// The Racecenter tab's jobs with a stand-in pedal set, through the profile view models and,
    /// under the calibration view model (it holds WPF brushes), the calibration model.
    /// </summary>
    [Collection("Evremex devices")]
    public class RacecenterTests : IDisposable
    {
        private const ushort VendorId = 0x30B7;
        private readonly SimController _sim = new SimController();
        private readonly LegacyPedalDevice _device = new LegacyPedalDevice();

        /// <summary>
        /// Registration comes before StartScanning so the first scan finds the pedals.
        /// </summary>
        public RacecenterTests()
        {
            HidStandIns.Register(VendorId, (ushort)EProductId.RaceCenterEdition, _device);
            _sim.StartScanning();
            WaitFor(() => _sim.SimPedalsRacecenter.DeviceStatus == ESimDeviceStatus.Normal);
        }

        public void Dispose()
        {
            _sim.StopScanning();
            HidStandIns.Unregister(VendorId, (ushort)EProductId.RaceCenterEdition);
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
        /// A null reading compares unequal to any number, so WaitFor keeps polling until the
        /// register is written.
        /// </summary>
        private ushort? this[ESimPedalsRacecenterCommand command] => _device[(int)command];

        [Fact]
        public void AStackABrakeForceAndACurvePointReachThePedalsAndAreShownBack()
        {
            // Runs before any profile view model is built.
            TestDatabase.EnsureInitialized();
            // The profile view model sits on the Racecenter controller and a profile controller
            // over the same SimController.
            var profile = new ProfileViewModel(_sim.SimPedalsRacecenter, new SmartControlProfileController(_sim));
            var brake = profile.BrakePedalSettingsViewModel;
            var throttle = profile.ThrottlePedalSettingsViewModel;

            brake.CalibratedMaximumKilogramValue = 50;
            // 50 kg is expected as 50 * 25 = 1250 in the brake calibration maximum. The view model
            // must also read 50 back.
            WaitFor(() => this[ESimPedalsRacecenterCommand.HID_CMD_BRAKE_CALIB_MAX] == 50 * 25 && brake.CalibratedMaximumKilogramValue == 50);

            // Two soft elastomers take at most 30 kg, so the force comes down with them.
            brake.SelectedElastomerStack = "Two_Soft";
            // View model percentages are fractions, so 0.85 is sent as PercentageToTwelveBit(85).
            throttle.PedalOutputHundredInPercentage = 0.85;
            // The reduced force of 30 kg reaches both the rubber maximum and the calibration
            // maximum, as 30 * 25 = 750.
            WaitFor(() => this[ESimPedalsRacecenterCommand.HID_CMD_BRAKE_RUBBER_MAX_FORCE] == 30
                          && this[ESimPedalsRacecenterCommand.HID_CMD_BRAKE_CALIB_MAX] == 30 * 25
                          && this[ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_PROFILE_100] == Converter.PercentageToTwelveBit(85));

            // UpdateGui, run every 30 ms by the page, reads the stack and the rest back from what
            // the replies put into the pedals.
            WaitFor(() =>
            {
                brake.UpdateGui();
                throttle.UpdateGui();
                // Exact equality with 0.85 holds only if the value read back converts to the same
                // double.
                return brake.SelectedElastomerStack == "Two_Soft" && brake.CalibratedMaximumKilogramValue == 30 && throttle.PedalOutputHundredInPercentage == 0.85;
            });
            // Checked once UpdateGui has shown the lowered force.
            Assert.Equal(30, brake.MaximumForceInKilogram);

            // The top deadzone's marker sits where the pedal takes it, down from full scale.
            throttle.DeadzoneTopValueInPercentage = 0.1;
            // 0.1 is stored as 4095 - PercentageToTwelveBit(10), and the marker value is the same
            // number.
            WaitFor(() => this[ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_DEADZONE_MAX] == 4095 - Converter.PercentageToTwelveBit(10)
                          && throttle.InvertedDeadzoneTopValueInAdc == 4095 - Converter.PercentageToTwelveBit(10));
        }

        [Fact]
        public void TheCalibrationDetectsEachPedalAndSavesWhatItMeasured()
        {
            // The calibration model is driven directly, with all pedals at rest at throttle 300,
            // brake 200 and clutch 400.
            var calibration = new Calibration(_sim.SimPedalsRacecenter);
            _device.SendPosition(300, 200, 400);

            calibration.StartCalibration();
            // StartCalibration sets IsCalibrating at once, before any step is taken.
            Assert.True(_sim.SimPedalsRacecenter.IsCalibrating.GetValue());
            // The pauses after each step come before the next pedal press, so the press lands in
            // the new step.
            calibration.NextCalibrationStep();
            Thread.Sleep(250);
            // Each axis step moves on by itself once its pedal is pressed.
            calibration.NextCalibrationStep();
            Thread.Sleep(150);
            _device.SendPosition(3000, 200, 400);
            // Each maximum is taken from the position pushed while its step runs; the minimums
            // come from the rest position.
            WaitFor(() => calibration.ThrottleMaximumValue == 3000);
            calibration.NextCalibrationStep();
            Thread.Sleep(150);
            _device.SendPosition(300, 1500, 400);
            WaitFor(() => calibration.BrakeMaximumValue == 1500);
            calibration.NextCalibrationStep();
            Thread.Sleep(150);
            _device.SendPosition(300, 200, 3500);
            WaitFor(() => calibration.ClutchMaximumValue == 3500);
            // Two further steps send the values and finish.
            calibration.NextCalibrationStep();
            calibration.NextCalibrationStep();

            // The rest values 300, 200 and 400 become the minimums. Calibration mode ends with the
            // enable register at 0.
            WaitFor(() => this[ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_CALIB_MAX] == 3000
                          && this[ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_CALIB_MIN] == 300
                          && this[ESimPedalsRacecenterCommand.HID_CMD_BRAKE_CALIB_MAX] == 1500
                          && this[ESimPedalsRacecenterCommand.HID_CMD_BRAKE_CALIB_MIN] == 200
                          && this[ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_CALIB_MAX] == 3500
                          && this[ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_CALIB_MIN] == 400
                          && this[ESimPedalsRacecenterCommand.HID_CMD_CALIB_ENABLE] == 0);
            // IsCalibrating is already cleared once the registers hold the saved values.
            Assert.False(_sim.SimPedalsRacecenter.IsCalibrating.GetValue());
        }
    }
}
