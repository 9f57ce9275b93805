/*
 * Thrown by OpenFirmwarePackageFile when no device section in the package matches the device's
 * application vendor and product ids; it carries the package path and the DeviceSpec, whose Name
 * goes into the message.
 */
using System.CodeDom.Compiler;
using LibEvremex.Model;

namespace LibEvremex.FirmwareUpdate.Exceptions
{
    public class FirmwarePackageDoesNotContainFirmwareForDeviceException : FirmwareUpdateExceptionBase
    {
        public readonly DeviceSpec DeviceSpec;
        public readonly string FirmwarePackageFilepath;

        public FirmwarePackageDoesNotContainFirmwareForDeviceException(string filepath, DeviceSpec device)
            : base($"Firmware package '{filepath}' does not contain valid firmware for device '{device.Name}'")
        {
            FirmwarePackageFilepath = filepath;
            DeviceSpec = device;
        }
    }
}
