// A replacement for the third-party USBInterface HID wrapper, handing on to HidSharp.
// This part is a seam of its own: an in-process device that stands in for real hardware.
using System;

namespace USBInterface
{
    /// <summary>
    /// An in-process stand-in for a HID device, registered through <see cref="HidStandIns"/>.
    /// Once registered it is found, opened and scanned exactly like a real device.
    /// </summary>
    public interface IHidStandIn
    {
        /// <summary>
        /// Receives a feature report the host sent: report[0] is the report ID, the length is
        /// what the host sent (no padding). Called on the host's sending thread; an answer may
        /// be raised through <see cref="InputReport"/> from here or from any other thread.
        /// </summary>
        void ReceiveFeatureReport(byte[] report);

        /// <summary>
        /// Raise to deliver an input report to the host (report[0] is the report ID). Reports
        /// raised while no opened device is reading are dropped.
        /// </summary>
        event Action<byte[]> InputReport;
    }
}
