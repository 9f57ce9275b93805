using LibEvremex.Enum;
using System;

namespace LibEvremex.Interface
{
    public interface IProfileDevice : IEvremexDevice
    {
        /// <summary>
        /// Returns object, so the caller must cast it to the device's own profile type.
        /// </summary>
        object GetMyProfile(SimProfile simProfile);
        Guid GetMyProfileId(SimProfile simProfile);
        /// <summary>
        /// Argument order is target first, then source.
        /// </summary>
        void UpdateMyProfile(SimProfile simProfileTarget, SimProfile simProfileSource);
        void ResetToDefaultSettings();
        // this seem to be a service not device responsibility
        void SaveProfileToEeprom(SimProfile simProfile);
    }
}
