/*
 * Defines what a device exposes: its name, availability, status with a change event and firmware
 * version as an observable value. It also defines profile lookup, update, reset and saving against
 * a SimProfile.
 */
namespace LibEvremex
{
    using LibEvremex.Enum;
    using LibEvremex.Framework;
    using System;

    public interface IEvremexDevice
    {
        string DeviceName { get; }

        bool IsNormallyAvailable { get; }

        ESimDeviceStatus DeviceStatus { get; }

        EventWrapper<ESimDeviceStatus> DeviceStatusChanged { get; }

        object GetMyProfile(SimProfile simProfile);

        Guid GetMyProfileId(SimProfile simProfile);

        void UpdateMyProfile(SimProfile simProfileTarget, SimProfile simProfileSource);

        void ResetToDefaultSettings();

        void SaveProfileToEeprom(SimProfile simProfile);

        ObservableValue<string> FirmwareVersion { get; }
    }
}
