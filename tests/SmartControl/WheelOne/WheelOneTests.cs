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
using SmartControl.Controller_Wheel_One.Models;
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
        /// that DigitalInputConfigurationViewModel and RotaryEncoderConfigurationViewModel read
        /// from it when opened (those view models need WPF to load).
        /// </summary>
        [Fact]
        public void EveryInputOfAFreshProfileHasAnOutput()
        {
            foreach (ELayer layer in Enum.GetValues(typeof(ELayer)))
            {
                var inputs = _sim.SimWheelOneDongle.ActiveProfile[layer];
                foreach (var input in inputs.DigitalInputsList)
                {
                    Output.FromTypeAndValue(input.PrimaryInputConfiguration.InputDeviceType, input.PrimaryInputConfiguration.InputDeviceValue);
                    Output.FromTypeAndValue(input.SecondaryInputConfiguration.InputDeviceType, input.SecondaryInputConfiguration.InputDeviceValue);
                }

                foreach (var encoder in inputs.RotaryEncodersList)
                {
                    Output.FromTypeAndValue(encoder.IncrementInputDeviceType, encoder.IncrementInputDeviceValue);
                    Output.FromTypeAndValue(encoder.DecrementInputDeviceType, encoder.DecrementInputDeviceValue);
                }
            }
        }

        /// <summary>
        /// The stand-in dongle, recording every report the host sends.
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

            public void ReceiveFeatureReport(byte[] report)
            {
                lock (_reports)
                {
                    _reports.Add(report);
                }

                _dongle.ReceiveFeatureReport(report);
            }
        }
    }
}
