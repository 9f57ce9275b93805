using LibEvremex.Framework;
using LibEvremex.Sim_Wheel_One.Protocol.Common;
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading;
using USBInterface;

namespace LibEvremex.Common.USB
{
    // Used as runtime interface to SIM device controllers
    public abstract class UsbDeviceController
    {
        // UsbDeviceController as base class because helper methods might be shared between different controllers,
        // which is not doable with a interface. Hence, it has to be an abstract class.
        #region Thread shared functions and variables
        private volatile bool _shouldTransmit;
        private Thread _transmitThread;

        private readonly BlockingCollection<byte[]> _transmitBuffer = new BlockingCollection<byte[]>();

        private IUsbDevice _usbDevice = null;

        protected EventWrapper<bool> IsUsbDeviceConnectedHasChanged { get; } = new EventWrapper<bool>();
        protected EventWrapper<byte[]> MessageRejected { get; } = new EventWrapper<byte[]>();

        // This method must be overridden, otherwise a compiler error will be thrown. Hence, no default is provided.
        protected abstract void HandleUsbDeviceInputReport(object sender, ReportEventArgs e);

        /// <summary>
        /// Shared teardown for device loss and CloseConnection, which passes null sender and args.
        /// The writer is stopped before the device is disposed and set to null, so the worker's
        /// SendFeatureReport never runs against a disposed or null device.
        /// </summary>
        private void HandleDisconnected(object s, EventArgs a)
        {
            StopAsyncWrite();
            // Reports still queued at disconnect are dropped here, not kept for the next device.
            ClearBuffer();

            _usbDevice?.StopAsyncRead();

            _usbDevice?.Dispose();
            _usbDevice = null;

            IsUsbDeviceConnectedHasChanged.Raise(false);
        }

        /// <summary>
        /// A device already set is torn down first. Null then only stores null and raises no further
        /// event. Otherwise read starts, the queue is emptied, then the writer starts, so reports
        /// queued while no device was set are discarded.
        /// </summary>
        public void SetUsbDevice(IUsbDevice usbDevice)
        {
            if (_usbDevice != null)
            {
                _usbDevice.DeviceDisconnectedEvent -= HandleDisconnected;
                _usbDevice.InputReportArrivedEvent -= HandleUsbDeviceInputReport;
                HandleDisconnected(null, null);
            }

            _usbDevice = usbDevice;

            if (_usbDevice == null)
            {
                return;
            }

            _usbDevice.DeviceDisconnectedEvent += HandleDisconnected;
            _usbDevice.InputReportArrivedEvent += HandleUsbDeviceInputReport;
            _usbDevice.StartAsyncRead();

            ClearBuffer();
            StartAsyncWrite();
            IsUsbDeviceConnectedHasChanged.Raise(true);
        }

        private void StartAsyncWrite()
        {
            _shouldTransmit = true;
            // A background thread does not keep the process alive. The invariant culture makes any
            // formatting on this thread independent of the user's locale.
            _transmitThread = new Thread(TransmitThreadWork)
            {
                IsBackground = true,
                CurrentCulture = CultureInfo.InvariantCulture,
                CurrentUICulture = CultureInfo.InvariantCulture
            };
            _transmitThread.Start();
        }

        private void StopAsyncWrite()
        {
            _shouldTransmit = false;
            // Join returns once the loop sees the cleared flag: at most one 1 ms wait plus a send
            // already under way.
            _transmitThread?.Join();
            _transmitThread = null;
        }

        private void TransmitThreadWork()
        {
            while (_shouldTransmit)
            {
                // The 1 ms timeout lets the loop notice _shouldTransmit turning false instead of
                // blocking on an empty queue.
                if (_transmitBuffer.TryTake(out byte[] report, millisecondsTimeout: 1))
                {
                    const string logMessage = "Sending (worker)";
                    ReportHelpers.DumpRawReport(logMessage, report);

                    _usbDevice.SendFeatureReport(report);
                }
            }
        }

        private void ClearBuffer()
        {
            // Non-blocking drain; ends as soon as the queue is empty.
            while (_transmitBuffer.TryTake(out _))
            {
            }
        }

        public void CloseConnection()
        {
            HandleDisconnected(null, null);
        }

        /// <summary>
        /// Only enqueues. The array itself is queued, not a copy, so the caller must not change it
        /// before it is sent.
        /// </summary>
        public void SendReport(in byte[] report)
        {
            _transmitBuffer.Add(report);
        }
        #endregion
    }
}
