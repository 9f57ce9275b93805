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
using OxyPlot.Series;
using SmartControl.Common.ViewModels;
using SmartControl.Controller_Wheel_One.Models;
using SmartControl.Controller_Wheel_One.ViewModels.Calibration;
using SmartControl.Controller_Wheel_One.ViewModels;
using SmartControl.Controller_Wheel_One.ViewModels.Components;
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
        /// byte. Correlation ids count up per message (the dongle's start-up requests, which the
        /// transmit thread sends, can take some in between); the echoes confirm them.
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
            Assert.True(_device.Sent(0x21, 0)[3] > cid);
            var watch = Stopwatch.StartNew();
            dongle.SteerConfigurationInterface.AwaitMessageConfirmation(TimeSpan.FromSeconds(30));
            Assert.True(watch.ElapsedMilliseconds < 25000);
        }

        /// <summary>
        /// The paired wheel is disconnected, found again by discovery and connected, each step
        /// shown by PeerManagementViewModel; once connected the list is emptied.
        /// </summary>
        [Fact]
        public void ThePairedWheelIsDisconnectedDiscoveredAndConnected()
        {
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            var dongle = PlugDongle();
            var viewModel = new PeerManagementViewModel(dongle, null);

            // What DisconnectCommand sends; its restart of discovery needs a WPF dispatcher.
            dongle.PeerManagementInterface.Disconnect();
            WaitFor(() => viewModel.IsDiscoverButtonEnabled);
            viewModel.DiscoverDevicesCommand.Execute(null);
            WaitFor(() => viewModel.AvailableDevices.Count == 1);
            Assert.Equal(new byte[] { 0x05, 0x10, 1, 180, 0 }, _device.Sent(0x10, 1).Take(5));
            // The stand-in wheel's -60 dBm shows as three of the five signal bars.
            Assert.Equal(3, viewModel.AvailableDevices[0].SignalStrengthBarViewModel.Bars.Count(isShown => isShown));

            viewModel.SelectedDevice = viewModel.AvailableDevices[0];
            viewModel.ConnectCommand.Execute(null);
            WaitFor(() => viewModel.IsConnected && viewModel.AvailableDevices.Count == 0);
        }

        /// <summary>
        /// The rename box starts with the connected wheel's name; the name with what the user adds
        /// is stored and shown.
        /// </summary>
        [Fact]
        public void TheConnectedWheelIsRenamed()
        {
            var viewModel = new PeerManagementViewModel(PlugDongle(), null);
            WaitFor(() => viewModel.ConnectedPeerViewModel != null);
            var name = viewModel.ConnectedPeerViewModel.Peer.Name;

            viewModel.StartNameChangeProcedureCommand.Execute(null);
            viewModel.UserProposedName += "2";
            viewModel.ChangeNameCommand.Execute(null);

            WaitFor(() => viewModel.ConnectedPeerViewModel.Peer.Name == name + "2");
        }

        /// <summary>
        /// The battery view model that InfoViewModel and PeerManagementViewModel show gets the
        /// wheel's battery level from the dongle's polling.
        /// </summary>
        [Fact]
        public void TheWheelsBatteryLevelIsShown()
        {
            var battery = new BatteryViewModel(PlugDongle().SteerGenericInterface.BatteryInfo);
            WaitFor(() => battery.BatteryInfoText == "80%");
        }

        /// <summary>
        /// Every digital input and encoder of a fresh profile, on both layers, gives the outputs
        /// that DigitalInputConfigurationViewModel and RotaryEncoderConfigurationViewModel show
        /// when opened (those view models need WPF to load): the primary outputs of the input ids'
        /// order, button 2 as every secondary output, and each encoder's increment and decrement.
        /// </summary>
        [Fact]
        public void EveryInputOfAFreshProfileHasAnOutput()
        {
            foreach (ELayer layer in Enum.GetValues(typeof(ELayer)))
            {
                var inputs = _sim.SimWheelOneDongle.ActiveProfile[layer];
                Assert.Equal("1 2 3 4 5 6 7 13 12 11 15 14 16 17 20 25 30 35 40 43 44 45 46 50 53 54 55 56 60 62 61 63 33 34",
                             string.Join(" ", inputs.DigitalInputsList.Select(i => Output.FromTypeAndValue(i.PrimaryInputConfiguration.InputDeviceType, i.PrimaryInputConfiguration.InputDeviceValue).ToString().Replace("Button ", ""))));
                Assert.All(inputs.DigitalInputsList, i => Assert.Equal("Button 2", Output.FromTypeAndValue(i.SecondaryInputConfiguration.InputDeviceType, i.SecondaryInputConfiguration.InputDeviceValue).ToString()));
                Assert.Equal("22/21 27/26 32/31 37/36 42/41 52/51",
                             string.Join(" ", inputs.RotaryEncodersList.Select(e => Output.FromTypeAndValue(e.IncrementInputDeviceType, e.IncrementInputDeviceValue).ToString().Replace("Button ", "")
                                                                                    + "/" + Output.FromTypeAndValue(e.DecrementInputDeviceType, e.DecrementInputDeviceValue).ToString().Replace("Button ", ""))));
            }
        }

        /// <summary>
        /// The curve that the clutch page draws (ClutchConfigurationViewModel itself holds WPF
        /// colours and does not load here): a linear spline sampled in steps of 1 over 0–100.
        /// </summary>
        [Fact]
        public void TheClutchPageOpensWithALinearCurveOf101Samples()
        {
            using (var spline = new ConstrainedCubicSplineViewModel())
            {
                var curve = spline.PlotModel.Series.OfType<FunctionSeries>().Single();
                Assert.Equal(101, curve.Points.Count);
                Assert.All(curve.Points, p => Assert.Equal(p.X, p.Y, 6));
                Assert.Equal(100, curve.Points.Last().X);
            }
        }

        /// <summary>
        /// The clutch is pressed and released once (20 sensor readings out on a circle around
        /// (1500, -2500) of radius 12000, from its bottom to 30°, and 20 back); the calibration
        /// window fits the circle through the lowest reading, the farthest from it and a third,
        /// and sends the centre as offsets with the travel's angles and dead regions. A reading
        /// from before the capture and a finalize before the clutch moved take no part. A second
        /// capture, from 1° left of the bottom to 29°, starts afresh and sends a start angle of 0.
        /// </summary>
        [Fact]
        public void TheClutchCalibrationSendsTheCircleFittedFromItsSamples()
        {
            var dongle = PlugDongle();
            var calibration = new ClutchCalibrationWindowViewModel(dongle, EClutchId.Left);
            WaitFor(() => calibration.HasClutchCalibration);
            var samples = ((ScatterSeries)calibration.CalibrationPlotModel.Series[0]).Points;
            _device.Dongle.SendSensorReadings(1500, -20000);
            WaitFor(() => samples.Count == 1);

            short[] Capture(double fromAngle)
            {
                calibration.StartCalibrationCommand.Execute(null);
                calibration.FinalizeCalibrationCommand.Execute(null);
                var angles = Enumerable.Range(0, 20).Select(i => fromAngle + 120 * i / 19.0).ToList();
                foreach (var angle in angles.Concat(Enumerable.Reverse(angles)))
                {
                    var count = samples.Count;
                    _device.Dongle.SendSensorReadings((short)Math.Round(1500 + 12000 * Math.Cos(angle * Math.PI / 180)),
                                               (short)Math.Round(-2500 + 12000 * Math.Sin(angle * Math.PI / 180)));
                    WaitFor(() => samples.Count > count);
                }

                calibration.FinalizeCalibrationCommand.Execute(null);
                dongle.SteerConfigurationInterface.AwaitMessageConfirmation(TimeSpan.FromSeconds(20));
                var sent = _device.Sent(0x25, (int)EClutchId.Left);
                return Enumerable.Range(0, 8).Select(i => BitConverter.ToInt16(sent, 5 + 2 * i)).ToArray();
            }

            var values = Capture(-90);
            Assert.Equal(new short[] { -13732, short.MinValue, short.MaxValue, 732 }, values.Take(4));
            Assert.InRange(values[4], -1501, -1499);
            Assert.InRange(values[5], 2499, 2501);
            Assert.Equal(new[] { 0, 20943 }, new[] { (ushort)values[6], (ushort)values[7] }.Select(a => (int)a));

            values = Capture(-91);
            Assert.Equal(0, (ushort)values[6]);
            Assert.InRange((ushort)values[7], 20700, 20830);
        }

        /// <summary>
        /// The left shifter's sensor moves from 1000 to 13000; the calibration window sends the
        /// sleep threshold a third of that range below the farthest reading, the active and
        /// inactive thresholds 2048 and 1024 below that, and that reading's Y as the direction.
        /// </summary>
        [Fact]
        public void TheShifterCalibrationSendsTheThresholdsFittedFromItsSamples()
        {
            var dongle = PlugDongle();
            var calibration = new ShifterCalibrationWindowViewModel(dongle, EShifterId.Left);
            calibration.StartCalibrationCommand.Execute(null);
            var samples = ((ScatterSeries)calibration.CalibrationPlotModel.Series[0]).Points;
            for (var i = 0; i <= 24; i++)
            {
                _device.Dongle.SendSensorReadings(0, 0, 0, 0, (short)(1000 + 500 * i), (short)(200 + 10 * i));
                WaitFor(() => samples.Count > i);
            }

            calibration.FinalizeCalibrationCommand.Execute(null);
            dongle.SteerConfigurationInterface.AwaitMessageConfirmation(TimeSpan.FromSeconds(20));

            var sent = _device.Sent(0x24, (int)EShifterId.Left);
            Assert.Equal(0, sent[5]);
            Assert.Equal(new short[] { 440, 6952, 7976, short.MaxValue, 9000 },
                         Enumerable.Range(0, 5).Select(i => BitConverter.ToInt16(sent, 6 + 2 * i)));
        }

        /// <summary>
        /// The stand-in dongle, recording every report the host sends.
        /// </summary>
        private sealed class RecordingDongle : IHidStandIn
        {
            public readonly WheelOneDongleDevice Dongle = new WheelOneDongleDevice();
            private readonly List<byte[]> _reports = new List<byte[]>();

            public RecordingDongle()
            {
                Dongle.InputReport += report => InputReport?.Invoke(report);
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

            public void ReceiveFeatureReport(byte[] report)
            {
                lock (_reports)
                {
                    _reports.Add(report);
                }

                Dongle.ReceiveFeatureReport(report);
            }
        }
    }
}
