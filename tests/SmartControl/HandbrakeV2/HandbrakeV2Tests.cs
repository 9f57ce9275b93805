/*
 * Drives the Handbrake V2 through SimController against a LegacyPedalDevice registered as the
 * handbrake. The first test follows a force edit on the profile page, through the device register,
 * back into the host's profile, and then through Save into the device and the database. The second
 * test walks the calibration model through its states with chosen sensor readings. It checks the
 * registers written at the end. The device's indexer, keyed by command, gives null until that
 * command has arrived, and the tests poll it with WaitFor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using EvremexDevices;
using LibEvremex;
using LibEvremex.Enum;
using LibEvremex.Sim_Handbrake_V2.Enum;
using SmartControl.Controller_Handbrake_V2.Models;
using SmartControl.Controller_Handbrake_V2.Models.Enums;
using SmartControl.Controller_Handbrake_V2.ViewModels;
using SmartControl.Profile.Models;
using USBInterface;
using Xunit;
using static LibEvremex.Sim_Handbrake_V2.Enum.ESimHandbrakeV2Command;

namespace Tests.SmartControl.HandbrakeV2
{
    /// <summary>
    /// The Handbrake V2 tab's jobs with a stand-in handbrake, through the classes under its views
    /// (its calibration view model holds WPF brushes, so the calibration model is driven here).
    /// </summary>
    [Collection("Evremex devices")]
    public class HandbrakeV2Tests : IDisposable
    {
        private const ushort VendorId = 0x30B7;
        private readonly SimController _sim = new SimController();
        private readonly LegacyPedalDevice _device = new LegacyPedalDevice();

        /// <summary>
        /// Each test starts only after the handbrake reports Normal status, so commands are not
        /// sent to a device that has not been set up yet.
        /// </summary>
        public HandbrakeV2Tests()
        {
            HidStandIns.Register(VendorId, (ushort)EProductId.HandbrakeV2, _device);
            _sim.StartScanning();
            WaitFor(() => _sim.SimHandbrakeV2.DeviceStatus == ESimDeviceStatus.Normal);
        }

        public void Dispose()
        {
            _sim.StopScanning();
            HidStandIns.Unregister(VendorId, (ushort)EProductId.HandbrakeV2);
        }

        /// <summary>
        /// Polls every 5 ms and fails after 20 s.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 20000, "timed out");
                Thread.Sleep(5);
            }
        }

        [Fact]
        public void ForceSetOnTheSettingsPageIsSavedToTheEepromFromTheProfileBar()
        {
            // The profile test needs the database that DAL.Instance uses; the calibration test
            // does not call this.
            TestDatabase.EnsureInitialized();
            var handbrake = _sim.SimHandbrakeV2;
            // A fresh Guid in the name keeps this profile apart from those of other tests and
            // earlier runs in the same database.
            var name = "Handbrake " + Guid.NewGuid().ToString("N");
            DAL.Instance.CreateSmartControlProfile(new SmartControlProfile { Name = name, SimProfile = new SimProfile() });
            var stored = DAL.Instance.FindSmartControlProfileByName(name);
            // The stored profile's id is written to the device and then requested back. The wait
            // until the active profile carries it makes the page below see the device as holding
            // that profile.
            handbrake.SendCommandSetProfileId(stored.Id);
            handbrake.SendCommandRequestProfileId();
            WaitFor(() => _sim.SimProfileController.ActiveProfile.SimHandbrakeV2.ProfileId == stored.Id);
            var profilePage = new ProfileViewModel(handbrake, new SmartControlProfileController(_sim));

            // Setting this property on the page's settings view model is what sends the force to
            // the device. 12 kg is expected in the register as 12 * 115 = 1380.
            profilePage.ViewModelHandBrakeProfileSettings.CalibratedMaximumKilogramValue = 12;
            WaitFor(() => _device[(int)HID_CMD_HANDBRAKE_CALIB_MAX] == 12 * 115);
            // The host's copy of the settings changes only after a fresh read, so settings are
            // requested before waiting for 12 kg in ActiveProfile.
            handbrake.Brake.SendUsbMessageRequestSettings();
            WaitFor(() => handbrake.Brake.ActiveProfile.MaximumCalibratedForceInKilogram == 12);
            profilePage.SaveProfileCommand.Execute(null);

            // Saving is finished on the device side once the save-settings command has arrived.
            // The register must still hold 1380, and the database profile must now hold 12 kg.
            WaitFor(() => _device[(int)HID_CMD_DEVICE_SETTINGS_SAVE] != null);
            Assert.Equal((ushort?)(12 * 115), _device[(int)HID_CMD_HANDBRAKE_CALIB_MAX]);
            Assert.Equal(12, (int)DAL.Instance.FindSmartControlProfileById(stored.Id).SimProfile.SimHandbrakeV2.HandbrakeProfile.MaximumCalibratedForceInKilogram);
        }

        [Fact]
        public void CalibrationStepsThroughRestAndMaximumThenSavesTheMeasuredRange()
        {
            var calibration = new Calibration(_sim.SimHandbrakeV2);
            var states = new List<EHandBrakeV2CalibrationState>();
            calibration.HandBrakeCalibrationStatusChanged.Subscribe(_ => states.Add(calibration.CalibrationState));

            // The reading of 300 is sent before calibration starts, so the rest position is
            // expected to be stored as the minimum of 300.
            _device.SendPosition(0, 0, 300);
            WaitFor(() => _sim.SimHandbrakeV2.Brake.RawAdcOutputValue == 300);
            calibration.StartCalibration();
            Assert.True(_sim.SimHandbrakeV2.IsCalibrating.GetValue());
            WaitFor(() => _device[(int)HID_CMD_CALIB_ENABLE] == 1);
            Thread.Sleep(250);
            // Moving on to the maximum step and sending 1500 should make 1500 the tracked maximum.
            calibration.NextCalibrationStep();
            _device.SendPosition(0, 0, 1500);
            WaitFor(() => calibration.HandBrakeMaximumValue == 1500);
            // Stepping back to rest and forward again appears in the expected state list as a
            // second HandBrakeInRestPosition and DetermineMaxValueHandBrake.
            calibration.PreviousCalibrationStep();
            calibration.NextCalibrationStep();
            _device.SendPosition(0, 0, 3000);
            // 3000 is sent, but the maximum the test waits for is 22 * 115 = 2530. The calibration
            // is expected to hold the maximum at that value.
            WaitFor(() => calibration.HandBrakeMaximumValue == 22 * 115);
            // The two steps lead through SendCalibrationValuesToControler to Done.
            calibration.NextCalibrationStep();
            calibration.NextCalibrationStep();

            Assert.Equal(new[]
            {
                EHandBrakeV2CalibrationState.Initialization, EHandBrakeV2CalibrationState.HandBrakeInRestPosition,
                EHandBrakeV2CalibrationState.DetermineMaxValueHandBrake, EHandBrakeV2CalibrationState.HandBrakeInRestPosition,
                EHandBrakeV2CalibrationState.DetermineMaxValueHandBrake, EHandBrakeV2CalibrationState.SendCalibrationValuesToControler,
                EHandBrakeV2CalibrationState.Done
            }, states.ToArray());
            // At the end calibration mode is switched off on the device. The maximum (2530) and
            // minimum (300) registers are written, and the save command carries 0.
            WaitFor(() => _device[(int)HID_CMD_CALIB_ENABLE] == 0);
            Assert.Equal((ushort?)(22 * 115), _device[(int)HID_CMD_HANDBRAKE_CALIB_MAX]);
            Assert.Equal((ushort?)300, _device[(int)HID_CMD_HANDBRAKE_CALIB_MIN]);
            Assert.Equal((ushort?)0, _device[(int)HID_CMD_HANDBRAKE_SAVE]);
        }
    }
}
