/*
 * Tests how SmartControlProfileController judges a Handbrake V2's profile against the database. A
 * profile is known when the device holds the id of a stored profile. It is different when the
 * device's settings stop matching that profile, and restored when RestoreProfile writes it back.
 * An id missing from the database counts as unknown only once a device is present. A helper sets
 * the brake force and waits for the read-back, so each comparison sees the device's current
 * values.
 */
using System;
using System.Diagnostics;
using System.Threading;
using EvremexDevices;
using LibEvremex;
using LibEvremex.Enum;
using SmartControl.Profile.Models;
using USBInterface;
using Xunit;

namespace Tests.SmartControl
{
    [Collection("Evremex devices")]
    public class SmartControlProfileControllerTests : IDisposable
    {
        private const ushort VendorId = 0x30B7;
        private readonly SimController _sim = new SimController();
        /// <summary>
        /// Built in the constructor after the database is initialised, on the same SimController
        /// the tests plug into.
        /// </summary>
        private readonly SmartControlProfileController _controller;

        public SmartControlProfileControllerTests()
        {
            TestDatabase.EnsureInitialized();
            _controller = new SmartControlProfileController(_sim);
        }

        public void Dispose()
        {
            _sim.StopScanning();
            HidStandIns.Unregister(VendorId, (ushort)EProductId.HandbrakeV2);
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
        /// Registers a LegacyPedalDevice as the handbrake, starts scanning, and returns once the
        /// device reports Normal status.
        /// </summary>
        private void PlugHandbrake()
        {
            HidStandIns.Register(VendorId, (ushort)EProductId.HandbrakeV2, new LegacyPedalDevice());
            _sim.StartScanning();
            WaitFor(() => _sim.SimHandbrakeV2.DeviceStatus == ESimDeviceStatus.Normal);
        }

        /// <summary>
        /// Changing the force alone does not update the host's copy. The settings are requested and
        /// the wait ends only when ActiveProfile holds exactly the given kilograms.
        /// </summary>
        private void SetBrakeForceAndReadBack(double kilogram)
        {
            var brake = _sim.SimHandbrakeV2.Brake;
            brake.SetBrakeForce(kilogram);
            brake.SendUsbMessageRequestSettings();
            WaitFor(() => brake.ActiveProfile.MaximumCalibratedForceInKilogram == kilogram);
        }

        [Fact]
        public void ActivatedProfileIsKnownThenReportedChangedAndRestored()
        {
            PlugHandbrake();
            var handbrake = _sim.SimHandbrakeV2;
            SetBrakeForceAndReadBack(20);
            var name = "Track " + Guid.NewGuid().ToString("N");
            // The stored profile is taken from the active profile after the force is set to 20 kg,
            // so it holds 20 kg.
            DAL.Instance.CreateSmartControlProfile(new SmartControlProfile { Name = name, SimProfile = _sim.SimProfileController.ActiveProfile });
            var stored = DAL.Instance.FindSmartControlProfileByName(name);

            // OfController limits the activation to the handbrake. The id is then requested, so
            // the controller can match the device to the stored name.
            _controller.ActivateProfile(stored, DeviceSelection.OfController(handbrake));
            handbrake.SendCommandRequestProfileId();
            WaitFor(() => _controller.FindSmartControlProfileOnDeviceOrNull(handbrake)?.Name == name);
            Assert.False(_controller.ProfileOnDeviceIsDifferentFromDatabaseProfile(handbrake));

            // At 10 kg the device no longer matches the stored 20 kg, but its id is still in the
            // database, so the profile stays known.
            SetBrakeForceAndReadBack(10);
            Assert.True(_controller.ProfileOnDeviceIsDifferentFromDatabaseProfile(handbrake));
            Assert.False(_controller.ProfileOnDeviceIsUnknown(handbrake));

            // After the restore the settings are read again. The comparison clears only once the
            // host has seen 20 kg back from the device.
            _controller.RestoreProfile(handbrake);
            handbrake.Brake.SendUsbMessageRequestSettings();
            WaitFor(() => !_controller.ProfileOnDeviceIsDifferentFromDatabaseProfile(handbrake));
            Assert.Equal(20, handbrake.Brake.ActiveProfile.MaximumCalibratedForceInKilogram);
        }

        [Fact]
        public void ProfileIdNotInTheDatabaseIsUnknownOnlyWhileTheDeviceIsThere()
        {
            // With no device plugged yet, even an empty profile id must not count as unknown.
            var handbrake = _sim.SimHandbrakeV2;
            Assert.False(_controller.ProfileOnDeviceIsUnknown(handbrake));

            PlugHandbrake();
            // A new Guid is certain not to be in the database. The wait makes sure the host has
            // read it back before the checks.
            var unknownId = Guid.NewGuid();
            handbrake.SendCommandSetProfileId(unknownId);
            handbrake.SendCommandRequestProfileId();
            WaitFor(() => handbrake.GetMyProfileId(_sim.SimProfileController.ActiveProfile) == unknownId);

            // An unknown id gives no stored profile and no difference to report, and
            // SaveChangesToActiveProfile returns null.
            Assert.True(_controller.ProfileOnDeviceIsUnknown(handbrake));
            Assert.Null(_controller.FindSmartControlProfileOnDeviceOrNull(handbrake));
            Assert.False(_controller.ProfileOnDeviceIsDifferentFromDatabaseProfile(handbrake));
            Assert.Null(_controller.SaveChangesToActiveProfile(handbrake));
        }
    }
}
