// A replacement for the third-party USBInterface HID wrapper, handing on to HidSharp.
// Written from its callers in LibEvremex.

namespace USBInterface
{
    /// <summary>
    /// The report protocol a device speaks. USBDevice only keeps the value for its caller, which
    /// chooses its report layout by it; reports go out the same way in both modes.
    /// </summary>
    public enum EUsbProtocolMode
    {
        /// <summary>Current firmware: command lists in one feature report.</summary>
        Normal,

        /// <summary>Older firmware: one command per feature report.</summary>
        Legacy
    }
}
