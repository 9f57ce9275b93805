/*
 * Registers a recording DisplayDash with HidStandIns under the DisplayDash product id, then lets
 * SimController detect it by scanning. The test waits until the controller has read the device
 * info, and checks the status and the firmware version. It then checks that
 * DisplayDashFirmwareUpdater.RebootToBootloader sends the reboot feature report. Every report the
 * host sends passes through RecordingDisplayDash, which stores it before handing it on, so the
 * test can search what was sent.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using EvremexDevices;
using LibEvremex;
using LibEvremex.Enum;
using LibEvremex.Sim_DisplayDash.FirmwareUpdate;
using USBInterface;
using Xunit;

namespace Tests.SmartControl.DisplayDash
{
    /// <summary>
    /// The DisplayDash tab shows what the controller reads and offers the firmware update, whose
    /// wizard first asks the device to reboot into its bootloader (DisplayDashFirmwareUpdater).
    /// </summary>
    [Collection("Evremex devices")]
    public class DisplayDashTabTests : IDisposable
    {
        private const ushort VendorId = 0x30B7;
        private readonly SimController _sim = new SimController();
        private readonly RecordingDisplayDash _device = new RecordingDisplayDash();

        /// <summary>
        /// The device is registered before scanning starts, so the first scan can already find it.
        /// </summary>
        public DisplayDashTabTests()
        {
            HidStandIns.Register(VendorId, (ushort)EProductId.DisplayDashApp, _device);
            _sim.StartScanning();
        }

        /// <summary>
        /// Scanning stops before the registration is removed, so no scan runs against a device that
        /// has gone away.
        /// </summary>
        public void Dispose()
        {
            _sim.StopScanning();
            HidStandIns.Unregister(VendorId, (ushort)EProductId.DisplayDashApp);
        }

        [Fact]
        public void DetectedDisplayDashIsReadAndTheUpdateRebootsItIntoItsBootloader()
        {
            var displayDash = _sim.SimDisplayDash;
            // Detection and the info read happen after scanning, not during the constructor, so
            // the test polls until DeviceInfo has a value.
            WaitFor(() => displayDash.DeviceInfoGroup.DeviceInfo.GetValue() != null);
            Assert.Equal(ESimDeviceStatus.Normal, displayDash.DeviceStatus);
            // The expected "1.4.2" comes from the DisplayDashDevice built with 1, 4, 2 in
            // RecordingDisplayDash.
            Assert.Equal("1.4.2", displayDash.DeviceInfoGroup.DeviceInfo.GetValue().DeviceVersion.ToString());

            new DisplayDashFirmwareUpdater(displayDash).RebootToBootloader();

            // Group 0 (device info), message 2 (reboot), payload 1 (into the bootloader).
            WaitFor(() => _device.Received.Any(report => report[1] == 0x00 && report[2] == 0x02 && report[3] == 0x01));
        }

        /// <summary>
        /// Polls the condition every 5 ms and fails the test once 20 s have passed without it
        /// holding.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 20000, "timed out");
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// The stand-in DisplayDash, keeping every report the host sent it.
        /// </summary>
        private class RecordingDisplayDash : IHidStandIn
        {
            /// <summary>
            /// The version arguments 1, 4, 2 are what the controller reads back as DeviceVersion.
            /// </summary>
            private readonly DisplayDashDevice _device = new DisplayDashDevice(1, 4, 2);

            /// <summary>
            /// A ConcurrentQueue lets WaitFor enumerate Received while the host keeps sending
            /// reports.
            /// </summary>
            public ConcurrentQueue<byte[]> Received { get; } = new ConcurrentQueue<byte[]>();

            /// <summary>
            /// Subscriptions go straight through to the inner device, so its input reports reach
            /// the host unchanged.
            /// </summary>
            public event Action<byte[]> InputReport
            {
                add => _device.InputReport += value;
                remove => _device.InputReport -= value;
            }

            /// <summary>
            /// The report is stored first and then handed on, so the device still answers as it
            /// would without recording.
            /// </summary>
            public void ReceiveFeatureReport(byte[] report)
            {
                Received.Enqueue(report);
                _device.ReceiveFeatureReport(report);
            }
        }
    }
}
