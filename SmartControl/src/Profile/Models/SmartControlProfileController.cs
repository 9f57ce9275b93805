using System.Threading.Tasks;
using LibEvremex;
using LibEvremex.Interface;
using NLog;
using SmartControl.Profile.Entities;

namespace SmartControl.Profile.Models
{
    /// <summary>
    /// Compares the profile on each device (the active profile, which the devices report into)
    /// with the profiles stored in the database, and writes stored profiles to the devices. A
    /// device's profile is known when the profile id it reports is stored in the database.
    /// </summary>
    public class SmartControlProfileController
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private readonly SimController _simController;
        private readonly SimProfileController _simProfileController;
        private readonly DAL _dal;

        public SmartControlProfileController(SimController simController)
        {
            _simController = simController;
            _simProfileController = simController.SimProfileController;
            _dal = DAL.Instance;
        }

        /// <summary>
        /// Null when the device reports no profile id or one the database does not hold.
        /// </summary>
        public SmartControlProfileEntity FindSmartControlProfileOnDeviceOrNull(IProfileDevice device)
        {
            var storedProfile = FindStoredProfileOfDeviceOrNull(device);
            return storedProfile == null ? null : new SmartControlProfileEntity { Id = storedProfile.Id, Name = storedProfile.Name };
        }

        /// <summary>
        /// True when an available device runs a known profile whose settings differ from the
        /// stored ones; an unknown profile is not "different" (see ProfileOnDeviceIsUnknown).
        /// </summary>
        public bool ProfileOnDeviceIsDifferentFromDatabaseProfile(IProfileDevice device)
        {
            if (!device.IsNormallyAvailable)
            {
                return false;
            }

            var storedProfile = FindStoredProfileOfDeviceOrNull(device);
            if (storedProfile == null)
            {
                return false;
            }

            return !device.GetMyProfile(_simProfileController.ActiveProfile).Equals(device.GetMyProfile(storedProfile.SimProfile));
        }

        /// <summary>
        /// True when an available device runs a profile the database does not hold.
        /// </summary>
        public bool ProfileOnDeviceIsUnknown(IProfileDevice device)
        {
            return device.IsNormallyAvailable && FindStoredProfileOfDeviceOrNull(device) == null;
        }

        /// <summary>
        /// Writes the stored profile to each selected device; no selection means every connected
        /// device.
        /// </summary>
        public void ActivateProfile(SmartControlProfile smartControlProfile, DeviceSelection? deviceSelection)
        {
            deviceSelection ??= DeviceSelection.OfAllConnectedDevices(_simController);
            _logger.Info("Activating profile {profile} on {devices}", smartControlProfile, deviceSelection);

            deviceSelection.GetSelectedDeviceControllers(_simController)
                           .ForEach(device => device.SaveProfileToEeprom(smartControlProfile.SimProfile));
        }

        /// <summary>
        /// Writes the stored settings of the device's profile back to the device, dropping the
        /// unsaved changes. A device with an unknown profile is left as it is.
        /// </summary>
        public void RestoreProfile(IProfileDevice device)
        {
            var storedProfile = FindStoredProfileOfDeviceOrNull(device);
            if (storedProfile == null)
            {
                return;
            }

            _logger.Info("Restoring profile {profile} on {device}", storedProfile, device.DeviceName);
            device.SaveProfileToEeprom(storedProfile.SimProfile);
        }

        /// <summary>
        /// No selection means every connected device.
        /// </summary>
        public void RestoreProfiles(DeviceSelection? deviceSelection)
        {
            (deviceSelection ?? DeviceSelection.OfAllConnectedDevices(_simController))
                .GetSelectedDeviceControllers(_simController)
                .ForEach(RestoreProfile);
        }

        /// <summary>
        /// Stores the device's current settings into its profile in the database; the returned
        /// task saves them to the device's EEPROM. Null when there is nothing to save.
        /// </summary>
        public Task? SaveChangesToActiveProfile(IProfileDevice device)
        {
            if (!ProfileOnDeviceIsDifferentFromDatabaseProfile(device))
            {
                return null;
            }

            var activeProfile = _simProfileController.ActiveProfile;
            var storedProfile = FindStoredProfileOfDeviceOrNull(device)!;

            _logger.Info("Saving changes of {device} to profile {profile}", device.DeviceName, storedProfile);
            device.UpdateMyProfile(storedProfile.SimProfile, activeProfile);
            _dal.UpdateSmartControlProfile(storedProfile);

            return Task.Run(() => device.SaveProfileToEeprom(activeProfile));
        }

        private SmartControlProfile? FindStoredProfileOfDeviceOrNull(IProfileDevice device)
        {
            return _dal.FindSmartControlProfileById(device.GetMyProfileId(_simProfileController.ActiveProfile));
        }
    }
}
