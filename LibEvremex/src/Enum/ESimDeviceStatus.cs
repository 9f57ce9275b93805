/*
 * Connection and firmware states of a device, each with display text in its Description attribute;
 * NotConnected is 0 and so is the default.
 */
using System.ComponentModel;

namespace LibEvremex.Enum
{
    public enum ESimDeviceStatus
    {
        [Description("Not connected.")]
        NotConnected,
        [Description("Disconnected.")]
        Disconnected,
        [Description("Detected.")]
        Detected,
        [Description("Normal.")]
        Normal,
        [Description("Unsupported firmware detected.")]
        UnsupportedFirmwareDetected
    }
}
