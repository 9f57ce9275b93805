/*
 * Thrown by GetFirmwareBinary when ExtractFileFromPackage returns false for an entry; it keeps the
 * package path and the entry path as public fields and puts both into the message.
 */
using System.CodeDom.Compiler;
using System.Linq;

namespace LibEvremex.FirmwareUpdate.Exceptions
{
    public class FailedToReadFirmwareBinaryException : FirmwareUpdateExceptionBase
    {
        public readonly string FirmwarePackageFilepath;
        public readonly string InternalFilepath;

        public FailedToReadFirmwareBinaryException(string firmwarePackageFilepath, string internalFilepath)
            : base($"Failed to read firmware binary '{internalFilepath}' from firmware package '{firmwarePackageFilepath}'")
        {
            FirmwarePackageFilepath = firmwarePackageFilepath;
            InternalFilepath = internalFilepath;
        }
    }
}
