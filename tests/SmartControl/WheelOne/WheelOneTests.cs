using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using EvremexDevices;
using LibEvremex;
using LibEvremex.Enum;
using LibEvremex.Sim_Wheel_One;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.Lib;
using SmartControl.Common.Util;
using SmartControl.Controller_Wheel_One.ViewModels;
using USBInterface;
using Xunit;

namespace Tests.SmartControlWheelOne
{
    /// <summary>
    /// The Wheel One tab through the dongle controller and the tab's view models that touch no WPF
    /// type, with the stand-in dongle (its wheel paired) registered.
    /// </summary>
    [Collection("Evremex devices")]
    public class WheelOneTests : IDisposable
    {
        private const ushort VendorId = 0x30B7;
        private readonly SimController _sim = new SimController();
        private readonly RecordingDongle _device = new RecordingDongle();

        public void Dispose()
        {
            _sim.StopScanning();
            HidStandIns.Unregister(VendorId, (ushort)EProductId.OneDongleApp);
        }

        private SimWheelOneDongleController PlugDongle()
        {
            HidStandIns.Register(VendorId, (ushort)EProductId.OneDongleApp, _device);
            _sim.StartScanning();
            WaitFor(() => _sim.SimWheelOneDongle.IsTransmissionToWheelPossible);
            return _sim.SimWheelOneDongle;
        }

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
        /// Sent as DigitalInputConfigurationViewModel sends it: the input of the active profile,
        /// then Apply. Layout: 0x05, group 0x22, input id | layer &lt;&lt; 6, correlation id,
        /// command flag 1, then the fields little-endian with edge and activation type sharing a
        /// byte. Correlation ids count up per message; the echoes confirm them.
        /// </summary>
        [Fact]
        public void ADigitalInputsConfigurationReachesTheDongleAsTheInterfaceBuildsIt()
        {
            var dongle = PlugDongle();
            var input = dongle.ActiveProfile.GetDigitalInput(EDigitalInputId.CenterClusterTopLeftButton, ELayer.Fn);
            input.SecondaryFunctionType = ESecondaryFunctionType.And;
            input.SecondaryFunctionInterval = 1000;
            input.PrimaryInputConfiguration.Edge = EActivationEdge.RisingEdge;
            input.PrimaryInputConfiguration.ActivationType = EActivationType.Hold;
            input.PrimaryInputConfiguration.PulseDuration = 30;
            input.PrimaryInputConfiguration.InputDeviceType = EInputDeviceType.JoystickButton;
            input.PrimaryInputConfiguration.InputDeviceValue = 7;
            input.SecondaryInputConfiguration.Edge = EActivationEdge.FallingEdge;
            input.SecondaryInputConfiguration.ActivationType = EActivationType.Pulse;
            input.SecondaryInputConfiguration.PulseDuration = 50;
            input.SecondaryInputConfiguration.InputDeviceType = EInputDeviceType.Keyboard;
            input.SecondaryInputConfiguration.InputDeviceValue = 0x0204;

            dongle.SteerConfigurationInterface.SetDigitalInputConfiguration(input, ELayer.Fn).Apply();

            WaitFor(() => _device.Sent(0x21, 0) != null);
            var message = _device.Sent(0x22, 5 | 1 << 6);
            var cid = message[3];
            Assert.Equal(new byte[] { 0x05, 0x22, 0x45, cid, 1, 4, 0xE8, 0x03, 0, 0x00, 30, 0, 0, 7, 0, 0x11, 50, 0, 2, 0x04, 0x02, 0 },
                         message.Take(22));
            Assert.Equal((byte)(cid + 1), _device.Sent(0x21, 0)[3]);
            var watch = Stopwatch.StartNew();
            dongle.SteerConfigurationInterface.AwaitMessageConfirmation(TimeSpan.FromSeconds(30));
            Assert.True(watch.ElapsedMilliseconds < 25000);
        }

        /// <summary>
        /// A device the dongle reports during discovery is listed; connecting stops discovery and
        /// sends its address; once the dongle reports Connected the list is emptied.
        /// </summary>
        [Fact]
        public void APeerDiscoveredIsListedAndConnected()
        {
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            var dongle = PlugDongle();
            var viewModel = new PeerManagementViewModel(dongle, null);
            _device.Send(0x10, 8, 1, 0);
            WaitFor(() => viewModel.IsDiscoverButtonEnabled);

            viewModel.DiscoverDevicesCommand.Execute(null);
            var mac = new byte[] { 1, 2, 3, 4, 5, 6 };
            _device.Send(new byte[] { 0x10, 7 }.Concat(mac).Concat(new byte[] { (byte)'W', (byte)'h', (byte)'e', (byte)'e', (byte)'l' })
                                                .Concat(new byte[27]).Concat(new byte[] { 0xC4, 1, 2, 0, 0, 1, 0, 0 }).ToArray());
            WaitFor(() => viewModel.AvailableDevices.Count == 1);
            Assert.StartsWith("Wheel", viewModel.AvailableDevices[0].Device.Name);
            Assert.Equal(new byte[] { 0x05, 0x10, 1, 180, 0 }, _device.Sent(0x10, 1).Take(5));

            viewModel.SelectedDevice = viewModel.AvailableDevices[0];
            Assert.True(viewModel.IsConnectButtonEnabled);
            viewModel.ConnectCommand.Execute(null);

            WaitFor(() => viewModel.IsConnected && viewModel.AvailableDevices.Count == 0);
            Assert.NotNull(_device.Sent(0x10, 2));
            Assert.Equal(mac, _device.Sent(0x10, 3).Skip(3).Take(6));
        }

        /// <summary>
        /// The clutch curve goes to the wheel as five cubic segments fitted in raw units (what
        /// ClutchConfigurationViewModel sends when the user drags a point) and is read back by
        /// evaluating each segment at its start, and the last one also at full travel.
        /// </summary>
        [Fact]
        public void TheClutchCurvesSplinePointsComeBackFromItsSegments()
        {
            var percentages = new[] { 0d, 10, 30, 70, 90, 100 };
            var spline = new CubicSpline(percentages.Select((y, i) => new { x = Conversions.PercentageToRawValue(i * 20), y = Conversions.PercentageToRawValue(y) })
                                                    .ToDictionary(p => (double)p.x, p => (double)p.y));
            var segments = Enumerable.Range(0, 5).Select(i =>
            {
                var constants = spline.CalculateConstants(i + 1);
                return new ClutchSpline.Segment((ESplineSegmentIndex)i, Conversions.PercentageToRawValue(i * 20),
                                                (float)constants.A, (float)constants.B, (float)constants.C, (float)constants.D);
            }).ToList();

            var points = segments.Select((s, i) => Conversions.RawValueToPercentage(
                CubicSpline.Interpolate(Conversions.PercentageToRawValue(i * 20), new CubicSpline.Constants(s.A, s.B, s.C, s.D)))).ToList();
            points.Add(Conversions.RawValueToPercentage(CubicSpline.Interpolate(65535, new CubicSpline.Constants(segments[4].A, segments[4].B, segments[4].C, segments[4].D))));

            Assert.Equal(percentages, points);
        }

        /// <summary>
        /// The stand-in dongle, recording every report the host sends; a Connect command is
        /// answered with the status Connected.
        /// </summary>
        private sealed class RecordingDongle : IHidStandIn
        {
            private readonly WheelOneDongleDevice _dongle = new WheelOneDongleDevice();
            private readonly List<byte[]> _reports = new List<byte[]>();

            public RecordingDongle()
            {
                _dongle.InputReport += report => InputReport?.Invoke(report);
            }

            public event Action<byte[]> InputReport;

            /// <summary>
            /// The last report sent with this group (request flag dropped) and parameter id.
            /// </summary>
            public byte[] Sent(int group, int parameterId)
            {
                lock (_reports)
                {
                    return _reports.LastOrDefault(r => r.Length > 2 && (r[1] & 0x7F) == group && r[2] == parameterId);
                }
            }

            /// <summary>
            /// Sends an input report 0x06 with the given group, parameter id and payload.
            /// </summary>
            public void Send(params byte[] groupIdAndPayload)
            {
                var report = new byte[64];
                report[0] = 0x06;
                Array.Copy(groupIdAndPayload, 0, report, 1, groupIdAndPayload.Length);
                InputReport?.Invoke(report);
            }

            public void ReceiveFeatureReport(byte[] report)
            {
                lock (_reports)
                {
                    _reports.Add(report);
                }

                _dongle.ReceiveFeatureReport(report);
                if (report[1] == 0x10 && report[2] == 3)
                {
                    Send(0x10, 8, 6, 0);
                }
            }
        }
    }
}
