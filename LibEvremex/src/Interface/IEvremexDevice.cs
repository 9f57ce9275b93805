/*
 * Surface shared by every device: its name, its bootloader and spec, its status with a change
 * event, and its firmware version as an observable value.
 */
using LibEvremex.Enum;
using LibEvremex.Framework;
using LibEvremex.Model;

namespace LibEvremex.Interface
{
    public interface IEvremexDevice
    {
        Bootloader Bootloader { get; }
        string DeviceName { get; }
        bool IsNormallyAvailable { get; }
        ESimDeviceStatus DeviceStatus { get; }
        EventWrapper<ESimDeviceStatus> DeviceStatusChanged { get; }
        ObservableValue<Version> FirmwareVersion { get; }
        DeviceSpec DeviceSpec { get; }
    }
}
