/*
 * Steps of a firmware update, from Landing through Done (values 0 to 6), followed by four failure
 * outcomes numbered 7 to 10.
 */
namespace SmartControl.FirmwareUpdate.ViewModel
{
    public enum EFirmwareUpdateStep
    {
        Landing,
        ExtractFirmwarePackage,
        ReadyForUpdate,
        WaitForBootloader,
        TransmitFirmware,
        RebootDevice,
        Done,
        DeviceBootloaderDetectionTimedOut,
        DeviceApplicationDetectionTimedOut,
        FailedToExtractPackage,
        GenericError
    }
}
