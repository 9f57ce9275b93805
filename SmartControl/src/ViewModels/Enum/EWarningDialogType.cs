/*
 * Kinds of warning dialog: a disconnection, a calibration or update in progress, or a firmware
 * problem.
 */
namespace SmartControl.ViewModels.Enum
{
    public enum EWarningDialogType
    {
        Disconnected,
        CalibrationInProgress,
        FirmwareUpdateInProgress,
        UnsupportedFirmware,
        DeviceNeedsFirmwareUpdate
    }
}
