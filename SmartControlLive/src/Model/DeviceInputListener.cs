/*
 * Watches one HID device and turns button, hat and accel/brake input changes into ButtonShortcut
 * events raised on the supplied EventWrapper. The constructor starts a background thread right
 * away. A handler on the local device list's Changed event starts a new thread whenever the list
 * changes and no thread is alive. The thread finds the device by vendor and product ID plus a path
 * segment, opens it, and reads and parses input reports. It stops when StopListening clears the
 * shared volatile flag or when the receiver stops running.
 */
using System;
using System.Linq;
using System.Threading;
using HidSharp;
using HidSharp.Reports;
using HidSharp.Reports.Input;
using LibEvremex.Database.Model;
using LibEvremex.Framework;

namespace SmartControlLive.Model
{
    public class DeviceInputListener
    {
        private readonly DeviceList _deviceList;
        private readonly EventWrapper<Tuple<InputDevice, ButtonShortcut>> _eventWrapper;
        private readonly InputDevice _targetDevice;
        private Thread _listeningThread;
        /// <summary>
        /// Volatile so the worker thread's loop sees the false written by StopListening on another
        /// thread.
        /// </summary>
        private volatile bool _shouldBeListening = true;
        private readonly EventHandler<DeviceListChangedEventArgs> _deviceListChangedHandler;

        public DeviceInputListener(in InputDevice targetDevice,
            in EventWrapper<Tuple<InputDevice, ButtonShortcut>> eventWrapper,
            in DeviceList deviceList = null)
        {
            _targetDevice = targetDevice;
            _eventWrapper = eventWrapper;
            _deviceList = deviceList ?? DeviceList.Local;
            StartListening();

            // Kept in a field so StopListening can detach this exact delegate; a list change
            // restarts the thread only if the previous one has ended, e.g. because the device was
            // absent.
            _deviceListChangedHandler = (_, __) => StartListening();
            DeviceList.Local.Changed += _deviceListChangedHandler;
        }

        private bool IsListening => _listeningThread is {IsAlive: true};

        private void StartListening()
        {
            // Prevents a second reader on the same device when the device list changes while a
            // thread is still running.
            if (IsListening) return;

            _listeningThread = new Thread(ListeningThread_Body)
                {Name = "DeviceInputListener vendorID:" + _targetDevice.VendorId +" productID: " + _targetDevice.ProductId, IsBackground = true};
            _listeningThread.Start();
        }

        /// <summary>
        ///     Block until the listening thread stops (after 250ms or the thread
        ///     is abandonned)
        /// </summary>
        public void StopListening()
        {
            // Cleared before joining so the loop exits at its next wake-up, at most 50ms later.
            _shouldBeListening = false;
            DeviceList.Local.Changed -= _deviceListChangedHandler;
            try
            {
                // Try to let the thread die, but if it doesn't react
                // after 250ms kill it
                if (!_listeningThread.Join(TimeSpan.FromMilliseconds(250)))
                {
                    _listeningThread.Abort();
                    _listeningThread.Join(TimeSpan.FromMilliseconds(250));
                }
            }
            catch
            {
                //ignored
            }
            finally
            {
                _listeningThread = null;
            }
        }

        private void ListeningThread_Body()
        {
            // The IDs are stored as strings and parsed as decimal integers, e.g. "123" becomes
            // 123.
            var vendorId = int.Parse(_targetDevice.VendorId);
            var productId = int.Parse(_targetDevice.ProductId);
            // Among devices matching both IDs, the first whose path segment equals DeviceId is
            // chosen; if none matches, Find returns null and the thread ends.
            var device = _deviceList.GetHidDevices(vendorId, productId)
                .ToList().Find(WhereDevicePathEqualsTargetPath);

            if (device is null) return;

            if (!device.TryOpen(out var hidStream))
                return;

            var inputBuffer = new byte[device.GetMaxInputReportLength()];
            var reportDescriptor = device.GetReportDescriptor();
            var deviceItem = reportDescriptor.DeviceItems.First();

            var reportParser = deviceItem.CreateDeviceItemInputParser();

            using (hidStream)
            {
                var inputReceiver = reportDescriptor.CreateHidDeviceInputReceiver();
                inputReceiver.Start(hidStream);
                while (_shouldBeListening && inputReceiver.IsRunning)
                {
                    // The bounded wait lets the flag be rechecked at least every 50ms even without
                    // input; all queued reports are then drained before waiting again.
                    inputReceiver.WaitHandle.WaitOne(TimeSpan.FromMilliseconds(50));
                    while (inputReceiver.TryRead(inputBuffer, 0, out var report))
                        if (reportParser.TryParseReport(inputBuffer, 0, report))
                            ProcessChanges(reportParser);
                }
            }
        }
        
        #region helper functions

        private bool WhereDevicePathEqualsTargetPath(HidDevice candidate)
        {
            // The path is split on '#' and only the second segment is compared, so text before the
            // first '#' never affects the match.
            return candidate.DevicePath.Split('#')[1] == _targetDevice.DeviceId;
        }

        private void ProcessChanges(DeviceItemInputParser reportParser)
        {
            while (reportParser.HasChanged)
            {
                var changedIndex = reportParser.GetNextChangedIndex();
                var previousValue = reportParser.GetPreviousValue(changedIndex);
                // Changes whose previous value is NaN raise nothing.
                if (double.IsNaN(previousValue.GetPhysicalValue())) continue;

                var dataValue = reportParser.GetValue(changedIndex);
                // Zero when the value has no usages, which matches none of the cases below.
                var firstUsageNumber = dataValue.Usages.FirstOrDefault();
                
                var specialCaseAccelBrake = firstUsageNumber == 65597 || firstUsageNumber == 65598;
                
                var specialCaseHat = firstUsageNumber == 65680 || firstUsageNumber == 65681 ||
                    firstUsageNumber == 65682 || firstUsageNumber == 65683;
                // A range of 128 consecutive usages; subtracting 589824 maps 589825 to 1 and
                // 589952 to 128.
                var buttonCase = firstUsageNumber >= 589825 && firstUsageNumber <= 589952;

                if (specialCaseAccelBrake || specialCaseHat || buttonCase)
                {
                    // Buttons become "Button" plus that offset formatted through the Usage enum;
                    // hat and accel/brake usages use the Usage enum name of the full number.
                    var button = buttonCase ? $"Button{(Usage) (firstUsageNumber - 589824)}" : ((Usage) firstUsageNumber).ToString();
                    // Exactly zero counts as Up and any other value as Down, so an accel/brake
                    // axis at any nonzero position reports Down.
                    var buttonState = dataValue.GetPhysicalValue() == 0
                        ? ButtonState.Up
                        : ButtonState.Down;

                    _eventWrapper.Raise(new Tuple<InputDevice, ButtonShortcut>(_targetDevice,
                        new ButtonShortcut
                        {
                            FirstKey = button,
                            IsFirstKeyUp = buttonState
                        }));
                }
            }
        }
        #endregion
    }
}
