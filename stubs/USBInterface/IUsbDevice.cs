// A replacement for the third-party USBInterface HID wrapper, handing on to HidSharp.
// Written from its callers in LibEvremex.
using System;

namespace USBInterface
{
    /// <summary>
    /// An opened HID device: feature reports out, input reports in.
    /// </summary>
    public interface IUsbDevice : IDisposable
    {
        /// <summary>
        /// Raised once when the device goes away while open (read failure, removal, or an
        /// unregistered stand-in). Not raised by Dispose.
        /// </summary>
        event EventHandler DeviceDisconnectedEvent;

        /// <summary>
        /// Raised on the reading thread for every input report while reading.
        /// </summary>
        event EventHandler<ReportEventArgs> InputReportArrivedEvent;

        /// <summary>
        /// Starts delivering input reports; does nothing if already reading or not open.
        /// </summary>
        void StartAsyncRead();

        /// <summary>
        /// Stops delivering input reports.
        /// </summary>
        void StopAsyncRead();

        /// <summary>
        /// Sends one feature report; report[0] is the report ID. Returns false instead of
        /// throwing when the device is closed or the transfer fails.
        /// </summary>
        bool SendFeatureReport(byte[] report);
    }
}
