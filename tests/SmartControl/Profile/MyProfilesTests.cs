/*
 * Exercises the stored-profile operations of DAL: create, copy, rename and delete. It also applies
 * a stored profile through SmartControlProfileController to the devices left selected in
 * ApplyProfileToDevicesViewModel. The database is initialised for every test instance. Dispose
 * unregisters both product ids whichever test ran, since only the second test registers devices.
 */
using System;
using System.Diagnostics;
using System.Threading;
using EvremexDevices;
using LibEvremex;
using LibEvremex.Enum;
using SmartControl.Profile.Models;
using SmartControl.Profile.ViewModels.Controls;
using USBInterface;
using Xunit;

namespace Tests.SmartControl.Profile
{
    /// <summary>
    /// The jobs of the My Profiles window under its view: the stored profiles (DAL) and applying a
    /// profile to the devices chosen in it.
    /// </summary>
    [Collection("Evremex devices")]
    public class MyProfilesTests : IDisposable
    {
        private const ushort VendorId = 0x30B7;
        private readonly SimController _sim = new SimController();

        public MyProfilesTests()
        {
            TestDatabase.EnsureInitialized();
        }

        public void Dispose()
        {
            _sim.StopScanning();
            HidStandIns.Unregister(VendorId, (ushort)EProductId.Sprint);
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

        [Fact]
        public void StoredProfileIsCopiedRenamedAndDeleted()
        {
            var dal = DAL.Instance;
            // A fresh Guid keeps the name unique in the shared database, so the lookups by name
            // find this test's rows only.
            var name = "Track " + Guid.NewGuid().ToString("N");
            var simProfile = new SimProfile { Description = "wet" };
            simProfile.SimPedalsSprint.BrakeProfile.DeadzoneBottomPercentage = 7;
            dal.CreateSmartControlProfile(new SmartControlProfile { Name = name, SimProfile = simProfile });
            var original = dal.FindSmartControlProfileByName(name);

            // The copy is expected under the original name with " (1)" appended, with a new id and
            // the same description and nested values.
            dal.CopySmartControlProfile(original);
            var copy = dal.FindSmartControlProfileByName(name + " (1)");
            Assert.NotEqual(original.Id, copy.Id);
            Assert.Equal("wet", copy.Description);
            Assert.Equal(7, copy.SimProfile.SimPedalsSprint.BrakeProfile.DeadzoneBottomPercentage);

            // Renaming through UpdateSmartControlProfile must keep the id; the lookup by the new
            // name proves this.
            copy.Name = name + " renamed";
            dal.UpdateSmartControlProfile(copy);
            Assert.Equal(copy.Id, dal.FindSmartControlProfileByName(name + " renamed").Id);

            // Deleting the copy must leave the original untouched.
            dal.DeleteSmartControlProfileById(copy.Id);
            Assert.Null(dal.FindSmartControlProfileById(copy.Id));
            Assert.NotNull(dal.FindSmartControlProfileById(original.Id));
        }

        [Fact]
        public void ProfileIsAppliedToTheChosenDeviceOnly()
        {
            // A Sprint and a Handbrake V2 are both registered, each with its own
            // LegacyPedalDevice, before scanning starts.
            HidStandIns.Register(VendorId, (ushort)EProductId.Sprint, new LegacyPedalDevice());
            HidStandIns.Register(VendorId, (ushort)EProductId.HandbrakeV2, new LegacyPedalDevice());
            _sim.StartScanning();
            var sprint = _sim.SimPedalsSprint;
            var handbrake = _sim.SimHandbrakeV2;
            WaitFor(() => sprint.IsNormallyAvailable && handbrake.IsNormallyAvailable);
            var name = "Track " + Guid.NewGuid().ToString("N");
            // The current active profile is stored as the profile to apply.
            DAL.Instance.CreateSmartControlProfile(new SmartControlProfile { Name = name, SimProfile = _sim.SimProfileController.ActiveProfile });
            var stored = DAL.Instance.FindSmartControlProfileByName(name);
            // The handbrake first gets an id of its own. If the apply reached it anyway, its id
            // would change to the stored one.
            var handbrakeProfileId = Guid.NewGuid();
            handbrake.SendCommandSetProfileId(handbrakeProfileId);

            var devices = new ApplyProfileToDevicesViewModel(_sim);
            // Deselecting the handbrake is what limits ActivateProfile to the Sprint.
            devices.SimHandbrakeV2.IsSelected = false;
            new SmartControlProfileController(_sim).ActivateProfile(stored, devices.DeviceSelection);

            // Both ids are requested, so the host's active profile reflects what each device now
            // holds.
            sprint.SendCommandRequestProfileId();
            handbrake.SendCommandRequestProfileId();
            var activeProfile = _sim.SimProfileController.ActiveProfile;
            WaitFor(() => sprint.GetMyProfileId(activeProfile) == stored.Id);
            // The wait accepts either id, so a wrong apply ends the wait at once. The following
            // assert then reports which id the handbrake holds.
            WaitFor(() => handbrake.GetMyProfileId(activeProfile) == handbrakeProfileId || handbrake.GetMyProfileId(activeProfile) == stored.Id);
            Assert.Equal(handbrakeProfileId, handbrake.GetMyProfileId(activeProfile));
        }
    }
}
