// A replacement for the third-party USBInterface HID wrapper, handing on to HidSharp.
// Written from its callers in LibEvremex.
using System;
using System.Diagnostics;
using System.Threading;
using HidSharp;

namespace USBInterface
{
    /// <summary>
    /// One HID device, opened in the constructor (check <see cref="IsOpen"/>): feature reports go
    /// out through HidSharp's SetFeature, input reports come in on a background read loop. A
    /// registered stand-in (<see cref="HidStandIns"/>) is opened in place of the real device.
    /// </summary>
    public class USBDevice : IUsbDevice
    {
        private const int StopJoinTimeoutMs = 1000;

        private readonly object _lock = new object();
        private readonly int _minimumReportLength;
        private HidStream _stream;
        private IHidStandIn _standIn;
        private int _maxInputReportLength;
        private int _maxFeatureReportLength;
        private Thread _readThread;
        private CancellationTokenSource _readCancellation;
        private bool _reading;
        private volatile bool _isOpen;

        /// <summary>
        /// Opens the device's first HID interface. Input reports shorter than bufferSize bytes
        /// after the report ID are padded with zeros, so Data[1..bufferSize] can always be read.
        /// </summary>
        public USBDevice(ushort vendorId, ushort productId, int bufferSize)
            : this(UsbHelpers.FindDevicePath(vendorId, productId), bufferSize)
        {
        }

        /// <summary>
        /// Opens the device's HID interface whose top-level usage is usage on usagePage (see
        /// <see cref="UsbHelpers.FindDevicePath(ushort, ushort, int, int)"/>).
        /// </summary>
        public USBDevice(ushort vendorId, ushort productId, int usage, int usagePage)
            : this(UsbHelpers.FindDevicePath(vendorId, productId, usage, usagePage), 0)
        {
        }

        internal USBDevice(string devicePath, int bufferSize)
        {
            _minimumReportLength = bufferSize > 0 ? bufferSize + 1 : 0;
            if (devicePath == null)
            {
                return;
            }

            if (HidStandIns.IsStandInPath(devicePath))
            {
                OpenStandIn(devicePath);
            }
            else
            {
                OpenHidDevice(devicePath);
            }
        }

        /// <summary>
        /// Raised once when the device is lost while open; not raised by Dispose.
        /// </summary>
        public event EventHandler DeviceDisconnectedEvent;

        /// <summary>
        /// Raised on the reading thread for every input report.
        /// </summary>
        public event EventHandler<ReportEventArgs> InputReportArrivedEvent;

        public bool IsOpen => _isOpen;

        /// <summary>
        /// Pause after each report read, in milliseconds (0: none).
        /// </summary>
        public int ReadIntervalMs { get; set; }

        /// <summary>
        /// How long one read waits for a report, in milliseconds; taken when reading starts.
        /// </summary>
        public int ReadTimeoutMs { get; set; } = 100;

        public EUsbProtocolMode UsbProtocolMode { get; set; } = EUsbProtocolMode.Normal;

        public void StartAsyncRead()
        {
            lock (_lock)
            {
                if (!_isOpen || _reading)
                {
                    return;
                }

                _reading = true;
                if (_standIn != null)
                {
                    _standIn.InputReport += HandleStandInInputReport;
                    return;
                }

                if (_maxInputReportLength <= 0)
                {
                    return;
                }

                var stream = _stream;
                var cancellation = new CancellationTokenSource();
                stream.ReadTimeout = ReadTimeoutMs > 0 ? ReadTimeoutMs : Timeout.Infinite;
                _readCancellation = cancellation;
                _readThread = new Thread(() => ReadLoop(stream, cancellation.Token))
                {
                    IsBackground = true,
                    Name = "USBDevice read loop"
                };
                _readThread.Start();
            }
        }

        /// <summary>
        /// Stops reading; waits up to a second for a running read to end (not when called from
        /// the reading thread itself, e.g. from an event handler).
        /// </summary>
        public void StopAsyncRead()
        {
            Thread readThread;
            lock (_lock)
            {
                readThread = StopReading();
            }

            if (readThread != null && readThread != Thread.CurrentThread)
            {
                readThread.Join(StopJoinTimeoutMs);
            }
        }

        public bool SendFeatureReport(byte[] report)
        {
            return SendFeatureReport(report, -1);
        }

        /// <summary>
        /// Sends the first length bytes of report (-1: all of it) as a feature report; report[0] is
        /// the report ID. A real device gets it padded with zeros to its feature report length.
        /// Returns false instead of throwing when closed or when the transfer fails.
        /// </summary>
        public bool SendFeatureReport(byte[] report, int length)
        {
            if (report == null)
            {
                return false;
            }

            var count = length < 0 || length > report.Length ? report.Length : length;
            HidStream stream;
            IHidStandIn standIn;
            lock (_lock)
            {
                if (!_isOpen)
                {
                    return false;
                }

                stream = _stream;
                standIn = _standIn;
            }

            try
            {
                var buffer = new byte[standIn != null ? count : Math.Max(count, _maxFeatureReportLength)];
                Array.Copy(report, buffer, count);
                if (standIn != null)
                {
                    standIn.ReceiveFeatureReport(buffer);
                }
                else
                {
                    stream.SetFeature(buffer, 0, buffer.Length);
                }

                return true;
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("USBDevice: sending a feature report failed: {0}", ex);
                return false;
            }
        }

        public void Dispose()
        {
            Thread readThread;
            lock (_lock)
            {
                readThread = Close();
            }

            if (readThread != null && readThread != Thread.CurrentThread)
            {
                readThread.Join(StopJoinTimeoutMs);
            }
        }

        private void OpenStandIn(string devicePath)
        {
            lock (_lock)
            {
                // Subscribed before the look-up, so an unregistration right after it is not missed.
                HidStandIns.Unregistered += HandleStandInUnregistered;
                if (HidStandIns.TryGet(devicePath, out var standIn))
                {
                    _standIn = standIn;
                    _isOpen = true;
                }
                else
                {
                    HidStandIns.Unregistered -= HandleStandInUnregistered;
                }
            }
        }

        private void OpenHidDevice(string devicePath)
        {
            var device = UsbHelpers.FindHidDevice(devicePath);
            try
            {
                if (device == null || !device.TryOpen(out HidStream stream))
                {
                    return;
                }

                _stream = stream;
                _maxInputReportLength = device.GetMaxInputReportLength();
                _maxFeatureReportLength = device.GetMaxFeatureReportLength();
                _isOpen = true;
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("USBDevice: opening {0} failed: {1}", devicePath, ex.Message);
                _stream?.Dispose();
                _stream = null;
            }
        }

        private void ReadLoop(HidStream stream, CancellationToken cancellation)
        {
            var buffer = new byte[_maxInputReportLength];
            while (!cancellation.IsCancellationRequested)
            {
                int count;
                try
                {
                    count = stream.Read(buffer, 0, buffer.Length);
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch (Exception)
                {
                    // Closed by Stop/Dispose, or the device is gone.
                    if (!cancellation.IsCancellationRequested)
                    {
                        HandleDeviceLost();
                    }

                    return;
                }

                if (count > 0 && !cancellation.IsCancellationRequested)
                {
                    RaiseInputReport(buffer, count);
                }

                if (ReadIntervalMs > 0)
                {
                    Thread.Sleep(ReadIntervalMs);
                }
            }
        }

        private void HandleStandInInputReport(byte[] report)
        {
            if (report != null && report.Length > 0)
            {
                RaiseInputReport(report, report.Length);
            }
        }

        private void HandleStandInUnregistered(IHidStandIn standIn)
        {
            lock (_lock)
            {
                if (standIn != _standIn)
                {
                    return;
                }
            }

            HandleDeviceLost();
        }

        private void RaiseInputReport(byte[] buffer, int count)
        {
            var data = new byte[Math.Max(count, _minimumReportLength)];
            Array.Copy(buffer, data, count);
            try
            {
                InputReportArrivedEvent?.Invoke(this, new ReportEventArgs(data));
            }
            catch (Exception ex)
            {
                // A failing handler must not end the read loop.
                Trace.TraceError("USBDevice: an input report handler threw: {0}", ex);
            }
        }

        private void HandleDeviceLost()
        {
            lock (_lock)
            {
                if (!_isOpen)
                {
                    return;
                }

                Close();
            }

            DeviceDisconnectedEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Call under _lock. Returns the read thread to wait for, if any.
        /// </summary>
        private Thread StopReading()
        {
            var readThread = _readThread;
            _reading = false;
            _readThread = null;
            _readCancellation?.Cancel();
            _readCancellation = null;
            if (_standIn != null)
            {
                _standIn.InputReport -= HandleStandInInputReport;
            }

            return readThread;
        }

        /// <summary>
        /// Call under _lock. Returns the read thread to wait for, if any.
        /// </summary>
        private Thread Close()
        {
            _isOpen = false;
            var readThread = StopReading();
            if (_standIn != null)
            {
                HidStandIns.Unregistered -= HandleStandInUnregistered;
                _standIn = null;
            }

            // Closing the stream also ends a read that is waiting.
            _stream?.Dispose();
            _stream = null;
            return readThread;
        }
    }
}
