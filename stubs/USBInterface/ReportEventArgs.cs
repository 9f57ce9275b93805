// A replacement for the third-party USBInterface HID wrapper, handing on to HidSharp.
// Written from its callers in LibEvremex.
using System;

namespace USBInterface
{
    /// <summary>
    /// One input report as it arrived from the device.
    /// </summary>
    public class ReportEventArgs : EventArgs
    {
        public ReportEventArgs(byte[] data)
        {
            Data = data;
        }

        /// <summary>
        /// The report bytes; Data[0] is the report ID (0 for devices without report IDs).
        /// </summary>
        public byte[] Data { get; }
    }
}
