// A replacement for the third-party USBInterface HID wrapper, handing on to HidSharp.
// Written from its callers in LibEvremex.
using System;
using System.IO;

namespace USBInterface.HidSharp
{
    /// <summary>
    /// A HID device opened by device path (as UsbHelpers.FindDevicePath returns it, stand-in
    /// paths included). The constructor throws if the device cannot be opened.
    /// </summary>
    public class HidSharpUsbDevice : IUsbDevice
    {
        private readonly USBDevice _device;

        /// <exception cref="IOException">No device at this path, or it could not be opened.</exception>
        public HidSharpUsbDevice(string devicePath)
        {
            _device = new USBDevice(devicePath, 0);
            if (!_device.IsOpen)
            {
                throw new IOException($"Could not open the HID device '{devicePath ?? "(none found)"}'.");
            }

            _device.DeviceDisconnectedEvent += (s, e) => DeviceDisconnectedEvent?.Invoke(this, e);
            _device.InputReportArrivedEvent += (s, e) => InputReportArrivedEvent?.Invoke(this, e);
        }

        public event EventHandler DeviceDisconnectedEvent;

        public event EventHandler<ReportEventArgs> InputReportArrivedEvent;

        public void StartAsyncRead() => _device.StartAsyncRead();

        public void StopAsyncRead() => _device.StopAsyncRead();

        public bool SendFeatureReport(byte[] report) => _device.SendFeatureReport(report);

        public void Dispose() => _device.Dispose();
    }
}
