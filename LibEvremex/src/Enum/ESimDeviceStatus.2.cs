/*
 * Lists device connection and maintenance states, each with a Description text for display.
 */
using System.ComponentModel;

namespace LibEvremex.Enum
{
    public enum ESimDeviceStatus
    {
        /// <summary>
        /// NotConnected is 0, so it is the default value of an unset status.
        /// </summary>
        [Description("Not connected.")] NotConnected,
        [Description("Disconnected.")] Disconnected,
        [Description("Detected.")] Detected,
        [Description("Normal.")] Normal,
        [Description("Calibration in progress.")] CalibrationInProgress,
        [Description("Firmware update in progress.")] FirmwareUpdateInProgress,
        [Description("Firmware update done.")] FirmwareUpdateDone,
        [Description("Unsupported firmware detected.")] UnsupportedFirmwareDetected,
        [Description("Booted in bootloader")] BootedToBootloader
    }
}
