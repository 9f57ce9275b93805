/*
 * Captures the settings active on six controller devices (a handbrake, three pedal sets, a
 * MagShift and a MagShift Mini) so they can be restored later. Take builds a snapshot under a
 * static lock, recording for each device whether it was available, the profile id from the profile
 * controller and the objects returned by Clone() on its live input profiles. Apply later pushes
 * those values back under the same lock, skipping any device that was unavailable either at
 * capture time or at restore time.
 */
using System;
using LibEvremex;
using LibEvremex.Sim_MagShift_Shared;

namespace SmartControlLive.Model.MomentaryProfiles;

/// <summary>
/// Instances come only from Take, so every per-device field below is assigned exactly once there
/// and is then only read by Apply.
/// </summary>
internal class ProfileSnapshot
{
    /// <summary>
    /// Holds the state that every device snapshot shares; each subclass adds the profile data for
    /// one kind of device.
    /// </summary>
    private abstract class SnapshotProfileBase
    {
        /// <summary>
        /// When <see langword="true" />, it means that the device was connected during the snapshot was taken.
        /// </summary>
        public bool DeviceWasConnectedWhenSnapshotWasTaken;

        /// <summary>
        /// Read from the profile controller's active profile entry for the device, not from the
        /// device's own profile objects, so it can be captured and sent separately from the
        /// settings.
        /// </summary>
        public Guid ProfileId;
    }

    private class HandbrakeSnapshotProfile : SnapshotProfileBase
    {
        public BrakeProfileBase? BrakeProfile;
    }

    /// <summary>
    /// Used for all three pedal sets, which share the brake, throttle and clutch layout.
    /// </summary>
    private class PedalSetSnapshotProfile : SnapshotProfileBase
    {
        public BrakeProfileBase? BrakeProfile;
        public PedalProfileBase? ThrottleProfile, ClutchProfile;
    }
    /// <summary>
    /// Set by the field initializer when Take constructs the instance, so it records local time at
    /// capture and is never changed afterwards.
    /// </summary>
    public readonly DateTime Moment = DateTime.Now;

    /// <summary>
    /// Static, so one Take or Apply at a time runs across every snapshot instance, and a capture
    /// cannot interleave with a restore.
    /// </summary>
    private static readonly object _profileReadWriteLock = new();
    private HandbrakeSnapshotProfile? SimHandbrakeV2Snapshot;
    /// <summary>
    /// One field per pedal model, each captured and restored independently.
    /// </summary>
    private PedalSetSnapshotProfile? SimPedalsSprintSnapshot, SimPedalsUltimateSnapshot, SimPedalsRacecenterSnapshot;
    private MagShiftSnapshotProfile? SimMagShiftSnapshot;
    private MagShiftMiniSnapshotProfile? SimMagShiftMiniSnapshot;

    /// <summary>
    /// Private so that callers must go through Take, which fills every field; Apply relies on this
    /// and reads the fields without null checks.
    /// </summary>
    private ProfileSnapshot()
    {
    }

    /// <summary>
    /// Reads each device's availability flag, profile id and active profiles, storing what Clone()
    /// returns rather than the live reference. Each cast throws InvalidCastException if Clone()
    /// returns an object of another type, and then no snapshot is returned.
    /// </summary>
    public static ProfileSnapshot Take(SimController simController)
    {
        lock (_profileReadWriteLock)
        {
            // All six device entries are built even for devices that are currently unavailable;
            // their availability flag is what Apply checks later.
            return new ProfileSnapshot
            {
                SimHandbrakeV2Snapshot = new HandbrakeSnapshotProfile
                {
                    DeviceWasConnectedWhenSnapshotWasTaken = simController.SimHandbrakeV2.IsNormallyAvailable,

                    ProfileId = simController.SimProfileController.ActiveProfile.SimHandbrakeV2.ProfileId,
                    BrakeProfile = (BrakeProfileBase)simController.SimHandbrakeV2.Brake.ActiveProfile.Clone()
                },
                SimPedalsSprintSnapshot = new PedalSetSnapshotProfile
                {
                    DeviceWasConnectedWhenSnapshotWasTaken = simController.SimPedalsSprint.IsNormallyAvailable,
                    ProfileId = simController.SimProfileController.ActiveProfile.SimPedalsSprint.ProfileId,
                    BrakeProfile = (BrakeProfileBase)simController.SimPedalsSprint.Brake.ActiveProfile.Clone(),
                    ThrottleProfile = (PedalProfileBase)simController.SimPedalsSprint.Throttle.ActiveProfile.Clone(),
                    ClutchProfile = (PedalProfileBase)simController.SimPedalsSprint.Clutch.ActiveProfile.Clone()
                },
                SimPedalsUltimateSnapshot = new PedalSetSnapshotProfile
                {
                    DeviceWasConnectedWhenSnapshotWasTaken = simController.SimPedalsUltimate.IsNormallyAvailable,
                    ProfileId = simController.SimProfileController.ActiveProfile.SimPedalsUltimate.ProfileId,
                    BrakeProfile = (BrakeProfileBase)simController.SimPedalsUltimate.Brake.ActiveProfile.Clone(),
                    ThrottleProfile = (PedalProfileBase)simController.SimPedalsUltimate.Throttle.ActiveProfile.Clone(),
                    ClutchProfile = (PedalProfileBase)simController.SimPedalsUltimate.Clutch.ActiveProfile.Clone()
                },
                SimPedalsRacecenterSnapshot = new PedalSetSnapshotProfile
                {
                    DeviceWasConnectedWhenSnapshotWasTaken = simController.SimPedalsRacecenter.IsNormallyAvailable,
                    ProfileId = simController.SimProfileController.ActiveProfile.SimPedalsRacecenter.ProfileId,
                    BrakeProfile = (BrakeProfileBase)simController.SimPedalsRacecenter.Brake.ActiveProfile.Clone(),
                    ThrottleProfile = (PedalProfileBase)simController.SimPedalsRacecenter.Throttle.ActiveProfile.Clone(),
                    ClutchProfile = (PedalProfileBase)simController.SimPedalsRacecenter.Clutch.ActiveProfile.Clone()
                },
                SimMagShiftSnapshot = new MagShiftSnapshotProfile
                {
                    DeviceWasConnectedWhenSnapshotWasTaken = simController.SimMagShift.IsNormallyAvailable,
                    ProfileId = simController.SimProfileController.ActiveProfile.SimMagShift.ProfileId,

                    LeverPull = (Settings)simController.SimMagShift.ActiveProfile.InputLeverPull.Clone(),
                    LeverPush = (Settings)simController.SimMagShift.ActiveProfile.InputLeverPush.Clone(),
                    LeftButton = (Settings)simController.SimMagShift.ActiveProfile.InputLeftButton.Clone(),
                    MiddleButton = (Settings)simController.SimMagShift.ActiveProfile.InputMiddleButton.Clone(),
                    RightButton = (Settings)simController.SimMagShift.ActiveProfile.InputRightButton.Clone()
                },
                SimMagShiftMiniSnapshot = new MagShiftMiniSnapshotProfile
                {
                    DeviceWasConnectedWhenSnapshotWasTaken = simController.SimMagShiftMini.IsNormallyAvailable,
                    ProfileId = simController.SimProfileController.ActiveProfile.SimMagShiftMini.ProfileId,

                    LeverPull = (Settings)simController.SimMagShiftMini.ActiveProfile.InputLeverPull.Clone(),
                    LeverPush = (Settings)simController.SimMagShiftMini.ActiveProfile.InputLeverPush.Clone()
                }
            };
        }
    }

    /// <summary>
    /// One Settings object per physical input: both lever directions and three buttons.
    /// </summary>
    private class MagShiftSnapshotProfile : SnapshotProfileBase
    {
        public Settings? LeverPull, LeverPush, LeftButton, MiddleButton, RightButton;
    }

    /// <summary>
    /// The MagShift Mini has only the two lever directions.
    /// </summary>
    private class MagShiftMiniSnapshotProfile : SnapshotProfileBase
    {
        /// <summary>
        /// Only the two lever settings are kept, matching the two SendCommandSetInputSettings calls
        /// made for this device in Apply.
        /// </summary>
        public Settings? LeverPull, LeverPush;
    }

    /// <summary>
    /// Restores each device in turn, first sending its profile id and then its saved profiles or
    /// input settings. A device is restored only when both flags agree: one connected at Take but
    /// unplugged now is skipped, and so is one plugged in after Take.
    /// </summary>
    public void Apply(SimController simController)
    {
        lock (_profileReadWriteLock)
        {
            // The handbrake snapshot holds only a brake profile, so a single SetLoadedProfile call
            // follows the id.
            if (SimHandbrakeV2Snapshot.DeviceWasConnectedWhenSnapshotWasTaken
                && simController.SimHandbrakeV2.IsNormallyAvailable)
            {
                simController.SimHandbrakeV2.SendCommandSetProfileId(SimHandbrakeV2Snapshot.ProfileId);
                simController.SimHandbrakeV2.Brake.SetLoadedProfile(SimHandbrakeV2Snapshot.BrakeProfile);
            }

            // The three pedal sets are handled the same way: the id first, then brake, throttle
            // and clutch, each passed to its own axis.
            if (SimPedalsSprintSnapshot.DeviceWasConnectedWhenSnapshotWasTaken
                && simController.SimPedalsSprint.IsNormallyAvailable)
            {
                simController.SimPedalsSprint.SendCommandSetProfileId(SimPedalsSprintSnapshot.ProfileId);

                simController.SimPedalsSprint.Brake.SetLoadedProfile(SimPedalsSprintSnapshot.BrakeProfile);
                simController.SimPedalsSprint.Throttle.SetLoadedProfile(SimPedalsSprintSnapshot.ThrottleProfile);
                simController.SimPedalsSprint.Clutch.SetLoadedProfile(SimPedalsSprintSnapshot.ClutchProfile);
            }

            if (SimPedalsUltimateSnapshot.DeviceWasConnectedWhenSnapshotWasTaken
                && simController.SimPedalsUltimate.IsNormallyAvailable)
            {
                simController.SimPedalsUltimate.SendCommandSetProfileId(SimPedalsUltimateSnapshot.ProfileId);

                simController.SimPedalsUltimate.Brake.SetLoadedProfile(SimPedalsUltimateSnapshot.BrakeProfile);
                simController.SimPedalsUltimate.Throttle.SetLoadedProfile(SimPedalsUltimateSnapshot.ThrottleProfile);
                simController.SimPedalsUltimate.Clutch.SetLoadedProfile(SimPedalsUltimateSnapshot.ClutchProfile);
            }

            if (SimPedalsRacecenterSnapshot.DeviceWasConnectedWhenSnapshotWasTaken
                && simController.SimPedalsRacecenter.IsNormallyAvailable)
            {
                simController.SimPedalsRacecenter.SendCommandSetProfileId(SimPedalsRacecenterSnapshot.ProfileId);

                simController.SimPedalsRacecenter.Brake.SetLoadedProfile(SimPedalsRacecenterSnapshot.BrakeProfile);
                simController.SimPedalsRacecenter.Throttle.SetLoadedProfile(SimPedalsRacecenterSnapshot.ThrottleProfile);
                simController.SimPedalsRacecenter.Clutch.SetLoadedProfile(SimPedalsRacecenterSnapshot.ClutchProfile);
            }

            // The MagShift receives its five saved input settings as separate commands after the
            // profile id, one command per input.
            if (SimMagShiftSnapshot.DeviceWasConnectedWhenSnapshotWasTaken
                && simController.SimMagShift.IsNormallyAvailable)
            {
                simController.SimMagShift.SendCommandSetProfileId(SimMagShiftSnapshot.ProfileId);
                simController.SimMagShift.SendCommandSetInputSettings(SimMagShiftSnapshot.LeverPull);
                simController.SimMagShift.SendCommandSetInputSettings(SimMagShiftSnapshot.LeverPush);
                simController.SimMagShift.SendCommandSetInputSettings(SimMagShiftSnapshot.LeftButton);
                simController.SimMagShift.SendCommandSetInputSettings(SimMagShiftSnapshot.MiddleButton);
                simController.SimMagShift.SendCommandSetInputSettings(SimMagShiftSnapshot.RightButton);
            }

            // Same pattern as the MagShift but with only the two lever settings.
            if (SimMagShiftMiniSnapshot.DeviceWasConnectedWhenSnapshotWasTaken
                && simController.SimMagShiftMini.IsNormallyAvailable)
            {
                simController.SimMagShiftMini.SendCommandSetProfileId(SimMagShiftMiniSnapshot.ProfileId);
                simController.SimMagShiftMini.SendCommandSetInputSettings(SimMagShiftMiniSnapshot.LeverPull);
                simController.SimMagShiftMini.SendCommandSetInputSettings(SimMagShiftMiniSnapshot.LeverPush);
            }
        }
    }
}
