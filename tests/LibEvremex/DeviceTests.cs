using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using EvremexDevices;
using LibEvremex;
using LibEvremex.Enum;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.Protocol.Models;
using LibEvremex.Sim_Pedals_Sprint.Enum;
using USBInterface;
using Xunit;
using Version = LibEvremex.Model.Version;

namespace Tests.LibEvremex
{
    /// <summary>
    /// Stand-ins are registered process-wide and every SimController scans for all of them, so
    /// these tests never run side by side.
    /// </summary>
    [CollectionDefinition("Evremex devices", DisableParallelization = true)]
    public class EvremexDevicesCollection
    {
    }

    [Collection("Evremex devices")]
    public class DeviceTests : IDisposable
    {
        /// <summary>
        /// Every registration pairs this vendor id with a product id cast from EProductId.
        /// </summary>
        private const ushort VendorId = 0x30B7;
        /// <summary>
        /// xUnit builds a new class instance per test, so each test gets its own controller and its
        /// own list of plugged ids.
        /// </summary>
        private readonly SimController _sim = new SimController();
        /// <summary>
        /// Product ids registered through Plug, so Dispose can unregister exactly those.
        /// </summary>
        private readonly List<EProductId> _plugged = new List<EProductId>();

        public void Dispose()
        {
            _sim.StopScanning();
            _plugged.ForEach(id => HidStandIns.Unregister(VendorId, (ushort)id));
        }

        private T Plug<T>(EProductId productId, T device) where T : IHidStandIn
        {
            HidStandIns.Register(VendorId, (ushort)productId, device);
            _plugged.Add(productId);
            return device;
        }

        /// <summary>
        /// The condition is checked before the first sleep, so one that already holds returns at
        /// once. Otherwise the loop polls every 5 ms, and the Assert fails with "timed out" once
        /// 20000 ms have passed.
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

        [Fact]
        public void SprintReachesNormalReportsPositionsAndItsBrakeForceReadsBack()
        {
            var device = Plug(EProductId.Sprint, new LegacyPedalDevice(1, 10, 3));
            _sim.StartScanning();
            var sprint = _sim.SimPedalsSprint;

            WaitFor(() => sprint.DeviceStatus == ESimDeviceStatus.Normal);
            Assert.Equal(new Version(1, 10, 3), sprint.FirmwareVersion.GetValue());

            Assert.Equal(40, sprint.Brake.SetBrakeForce(40));
            WaitFor(() => device[(int)SimPedalsSprintCommand.HID_CMD_BRAKE_DEADZONE_MAX] == 40 * 48);
            // Requesting the settings refreshes ActiveProfile from the device's reply. The
            // register value of 1920 comes back as 40 kg.
            sprint.Brake.SendUsbMessageRequestSettings();
            WaitFor(() => sprint.Brake.ActiveProfile.MaximumCalibratedForceInKilogram == 40);

            // The arguments are throttle, brake and clutch in that order, so brake reads 2000 and
            // clutch reads 4095.
            device.SendPosition(100, 2000, 4095);
            WaitFor(() => sprint.Brake.AdcOutputValue == 2000 && sprint.Clutch.AdcOutputValue == 4095);
        }

        [Fact]
        public void MagShiftReportsItsButtons()
        {
            var device = Plug(EProductId.MagShift, new MagShiftDevice());
            _sim.StartScanning();
            var magShift = _sim.SimMagShift;
            WaitFor(() => magShift.DeviceStatus == ESimDeviceStatus.Normal);
            // This stays null until the first button report arrives through the subscription.
            BitArray buttons = null;
            magShift.ButtonInputReportReceived.Subscribe(b => buttons = b);
            // Byte 0x02 has only its second-lowest bit set, so bit 1 of the BitArray is true.
            device.SendButtons(new byte[] { 0x02 });
            WaitFor(() => buttons != null && buttons[1]);
        }

        [Fact]
        public void UnpluggingSetsDisconnected()
        {
            Plug(EProductId.Sprint, new LegacyPedalDevice());
            _sim.StartScanning();
            WaitFor(() => _sim.SimPedalsSprint.DeviceStatus == ESimDeviceStatus.Normal && _sim.SimPedalsSprint.AmountOfMessagesInTransmitQueue == 0);

            // Unregistered directly rather than through Plug's list. The id stays in _plugged, so
            // Dispose unregisters it again.
            HidStandIns.Unregister(VendorId, (ushort)EProductId.Sprint);

            WaitFor(() => _sim.SimPedalsSprint.DeviceStatus == ESimDeviceStatus.Disconnected);
        }

        /// <summary>
        /// The dongle asks for its device information on detection; it then follows its wheel (peer
        /// Connected, configuration database Ready), whose settings are confirmed by correlation id.
        /// </summary>
        [Fact]
        public void WheelOneDongleReportsItsFirmwareAndTheWheelTakesAProfileId()
        {
            Plug(EProductId.OneDongleApp, new WheelOneDongleDevice(2, 1, 0));
            _sim.StartScanning();
            var dongle = _sim.SimWheelOneDongle;
            WaitFor(() => dongle.FirmwareVersion.GetValue() == new Version(2, 1, 0));
            // This becomes true only once the wheel behind the dongle is Connected and its
            // configuration database is Ready.
            WaitFor(() => dongle.IsTransmissionToWheelPossible);

            // A fresh Guid means a stale value cannot make the final check pass.
            var profileId = Guid.NewGuid();
            dongle.SteerConfigurationInterface.SetGuid(profileId);
            dongle.SteerConfigurationInterface.RequestGuid();

            // Guid holds the new value only after the reply to RequestGuid has been read.
            WaitFor(() => dongle.SteerConfigurationInterface.Guid.GetValue() == profileId);
        }

        /// <summary>
        /// A version 1 encoder message is written as it is read: decrement input first.
        /// </summary>
        [Fact]
        public void AVersionOneEncoderMessageIsReadBackAsItWasWritten()
        {
            // No device is involved; Serialize and Deserialize are checked against each other.
            var message = new EncoderConfigurationMessageV1(EEncoderId.TopLeft);
            message.PrimaryLayer.IncrementInputDeviceType = 1;
            message.PrimaryLayer.IncrementInputDeviceValue = 0x0203;
            message.PrimaryLayer.DecrementInputDeviceType = 4;
            message.PrimaryLayer.DecrementInputDeviceValue = 0x0506;
            var report = message.Serialize();

            // Byte 7 holds the decrement type 4, which shows the decrement input is written before
            // the increment input.
            Assert.Equal(4, report[7]);
            // Assert.Equal relies on the message type's own equality to compare the two messages.
            Assert.Equal(message, EncoderConfigurationMessageV1.Deserialize(new BinaryReader(new MemoryStream(report))));
        }

        /// <summary>
        /// Legacy devices need major 1 and at least 1.9.2; MagShifts any major from their API number
        /// (1) up.
        /// </summary>
        [Theory]
        [InlineData(EProductId.Sprint, 2, 0, 0)]
        [InlineData(EProductId.Sprint, 1, 9, 1)]
        [InlineData(EProductId.MagShift, 0, 9, 9)]
        public void FirmwareOutsideTheSupportedRangeIsReportedUnsupported(EProductId productId, int major, int minor, int revision)
        {
            // 2.0.0 fails the Sprint rule because its major is not 1. 1.9.1 is below 1.9.2. 0.9.9
            // is below the MagShift's minimum major of 1.
            UsbDeviceInformationBase controller;
            if (productId == EProductId.MagShift)
            {
                Plug(productId, new MagShiftDevice((ushort)major, (ushort)minor, (ushort)revision));
                controller = _sim.SimMagShift;
            }
            else
            {
                Plug(productId, new LegacyPedalDevice((ushort)major, (ushort)minor, (ushort)revision));
                controller = _sim.SimPedalsSprint;
            }

            _sim.StartScanning();

            WaitFor(() => controller.DeviceStatus == ESimDeviceStatus.UnsupportedFirmwareDetected);
            // The rejected firmware's version is still reported.
            Assert.Equal(new Version(major, minor, revision), controller.FirmwareVersion.GetValue());
        }

        /// <summary>
        /// Single commands (Legacy mode, before the firmware is accepted) go out as 7 bytes: 0x02,
        /// command, value high byte, low byte. Command lists (Normal mode) go out as 64 bytes: 0x05,
        /// type 0x01, count, then command and big-endian value per entry, at most 20 per report.
        /// </summary>
        [Fact]
        public void CommandsGoOutAsSingleReportsThenAsListsOfAtMostTwenty()
        {
            // With no arguments the wrapped LegacyPedalDevice reports firmware the controller
            // accepts, since the test reaches Normal.
            var device = Plug(EProductId.Sprint, new RecordingDevice());
            _sim.StartScanning();
            var sprint = _sim.SimPedalsSprint;
            WaitFor(() => sprint.DeviceStatus == ESimDeviceStatus.Normal);
            // The first report is a single command, 16 with value 0, sent in Legacy mode as 7
            // bytes.
            Assert.Equal(new byte[] { 0x02, 16, 0, 0, 0, 0, 0 }, device.Reports[0]);

            // Waiting until command 200 has been applied means the queue has drained before the
            // hold is armed.
            sprint.SendCommand(200, 0);
            WaitFor(() => device[200] == 0);
            // With Hold reset, the report for command 201 parks the sending thread inside
            // ReceiveFeatureReport. The 25 commands below then queue up behind it.
            device.Hold.Reset();
            sprint.SendCommand(201, 0);
            WaitFor(() => device.Holding);
            for (var i = 0; i < 25; i++)
            {
                sprint.SendCommand(100 + i, 0x1234 + i);
            }

            // Once released, the queued commands go out as a list of 20 followed by a list of 5.
            device.Hold.Set();
            // Command 124 is the last one queued (100 + 24), so its value shows that every list
            // has arrived.
            WaitFor(() => device[124] == 0x1234 + 24);

            // Filtering on the first command id (100 to 124) leaves out the report for 201 and any
            // other list reports.
            var reports = device.Reports.FindAll(r => r[0] == 0x05 && r[3] >= 100 && r[3] < 125);
            Assert.Equal(new[] { 20, 5 }, reports.ConvertAll(r => (int)r[2]));
            Assert.All(reports, r => Assert.Equal(64, r.Length));
            // The header is 0x05, type 0x01 and count 20. Each entry follows as a command plus a
            // big-endian value: 100 carries 0x1234 as 0x12 0x34, and 101 carries 0x1235.
            Assert.Equal(new byte[] { 0x05, 0x01, 20, 100, 0x12, 0x34, 101, 0x12, 0x35 }, reports[0].Take(9));
            // Entries start at byte 3 and take 3 bytes each, so entry 19 sits at bytes 60 to 62.
            // That is command 119 with 0x1234 + 19 = 0x1247, and byte 63 stays 0.
            Assert.Equal(new byte[] { 119, 0x12, 0x47, 0 }, reports[0].Skip(60));
        }

        /// <summary>
        /// Records every report the host sends and can hold the host's sending thread.
        /// </summary>
        private sealed class RecordingDevice : IHidStandIn
        {
            /// <summary>
            /// Does the actual device work; register reads and input reports are forwarded to it.
            /// </summary>
            private readonly LegacyPedalDevice _device = new LegacyPedalDevice();

            /// <summary>
            /// Starts set, so reports pass straight through until a test resets it.
            /// </summary>
            public readonly ManualResetEventSlim Hold = new ManualResetEventSlim(true);
            /// <summary>
            /// Written under a lock from the host's sending thread.
            /// </summary>
            public readonly List<byte[]> Reports = new List<byte[]>();
            /// <summary>
            /// Volatile so the test thread polling it sees the sending thread's write.
            /// </summary>
            public volatile bool Holding;

            public event Action<byte[]> InputReport
            {
                add => _device.InputReport += value;
                remove => _device.InputReport -= value;
            }

            public ushort? this[int commandId] => _device[commandId];

            public void ReceiveFeatureReport(byte[] report)
            {
                // The report is recorded before any wait, so a held report already appears in
                // Reports.
                lock (Reports)
                {
                    Reports.Add(report);
                }

                // Holding is true only while the thread is about to wait on an unset Hold. The
                // report reaches the wrapped device only after release, so its registers change
                // only then.
                Holding = !Hold.IsSet;
                Hold.Wait();
                Holding = false;
                _device.ReceiveFeatureReport(report);
            }
        }
    }
}
