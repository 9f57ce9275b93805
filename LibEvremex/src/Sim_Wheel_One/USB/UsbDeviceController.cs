/*
 * Base class for a HID device link: a background thread started at construction drains TxQueue and
 * sends each byte array as a feature report, while derived classes handle incoming input reports.
 * SetUsbDevice attaches a device that is already open, hooks its events and starts asynchronous
 * reading. The disconnect handler undoes this and clears the device. The transmit thread and the
 * USB callbacks share _usbDevice without locking.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using LibEvremex.Framework;
using USBInterface;

namespace LibEvremex.Sim_Wheel_One.USB
{
    public abstract class UsbDeviceController
    {
        private USBDevice _usbDevice;

        /// <summary>
        /// Derived classes enqueue outgoing reports here; ConcurrentQueue lets them do so from any
        /// thread while the transmit thread dequeues.
        /// </summary>
        protected readonly ConcurrentQueue<byte[]> TxQueue = new ConcurrentQueue<byte[]>();

        private readonly Thread _communicationThread;

        protected LibEvremex.Framework.EventWrapper<bool> IsUsbDeviceConnectedHasChanged { get; } = new LibEvremex.Framework.EventWrapper<bool>();
        protected LibEvremex.Framework.EventWrapper<byte[]> MessageRejected { get; } = new LibEvremex.Framework.EventWrapper<byte[]>();

        /// <summary>
        /// Sends queued reports one after another and sleeps 1 ms only when the queue is empty; the
        /// continue statements skip the sleep so a full queue drains without pauses. A report that
        /// throws is dropped and passed to MessageRejected, and this includes reports queued while
        /// no device is set, because calling a method on the null _usbDevice throws inside the try.
        /// </summary>
        private void HidTransmitThread_Body()
        {
            while (true)
            {
                if (TxQueue.TryDequeue(out var queueElement))
                {
                    try
                    {
                        _usbDevice.SendFeatureReport(queueElement, -1);
                        continue;
                    }
                    catch (System.Exception)
                    {
                        MessageRejected.Raise(queueElement);
                        continue;
                    }
                }

                Thread.Sleep(1);
            }
        }

        protected UsbDeviceController()
        {
            // As a background thread it does not keep the process alive, and since its loop never
            // ends it runs for the lifetime of the process.
            _communicationThread = new Thread(HidTransmitThread_Body)
            {
                Name = "EvremexWheelTransmitThread",
                IsBackground = true
            };
            _communicationThread.Start();
        }

        /// <summary>
        /// Rejects a null or closed device. It then sets the read timing, subscribes the handlers
        /// before StartAsyncRead so the first reports reach HandleUsbDeviceInputReport, and only
        /// then reports the device as connected.
        /// </summary>
        public void SetUsbDevice(USBDevice usbDevice)
        {
            if (usbDevice == null)
            {
                throw new ArgumentNullException(nameof(usbDevice));
            }

            if (usbDevice.IsOpen == false)
            {
                throw new ArgumentException("Supplied USB device must be open");
            }

            _usbDevice = usbDevice;

            _usbDevice.ReadIntervalMs = 0;
            _usbDevice.ReadTimeoutMs = 1;

            _usbDevice.DeviceDisconnectedEvent += HandleUsbDeviceDisconnected;
            _usbDevice.InputReportArrivedEvent += HandleUsbDeviceInputReport;

            _usbDevice.StartAsyncRead();

            IsUsbDeviceConnectedHasChanged.Raise(true);
        }

        private void HandleUsbDeviceDisconnected(object sender, System.EventArgs e)
        {
            // Guards against the event firing after the device has already been cleared.
            if (_usbDevice == null) return;

            // Any exception during teardown is swallowed, and in that case _usbDevice may stay set
            // and no "false" connection event is raised.
            try
            {
                _usbDevice.DeviceDisconnectedEvent -= HandleUsbDeviceDisconnected;
                _usbDevice.InputReportArrivedEvent -= HandleUsbDeviceInputReport;
                _usbDevice.StopAsyncRead();

                _usbDevice.Dispose();
                _usbDevice = null;
                IsUsbDeviceConnectedHasChanged.Raise(false);
            }
            catch (System.Exception)
            {
                // Device is likely gone, can't do much.
            }
        }

        /// <summary>
        /// Called on the read thread that StartAsyncRead uses for each incoming report, so
        /// implementations must not assume they run on the caller's thread.
        /// </summary>
        protected abstract void HandleUsbDeviceInputReport(object sender, ReportEventArgs e);
    }
}
