/*
 * Shows the state of the dongle and its connected wheel, and lets the user change the wheel's logo
 * and status LED brightness. The constructor builds the two firmware update window view models and
 * subscribes five handlers to observables on the dongle controller. Each handler stores the new
 * value and raises change notifications for the bound properties. The brightness setters change
 * the last received LedBrightness object in place and push it back through SendToWheel.
 */
using System;
using System.Windows.Input;
using LibEvremex.Framework;
using LibEvremex.Sim_Wheel_One;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.FirmwareUpdate;
using LibEvremex.Sim_Wheel_One.Models;
using LibEvremex.Sim_Wheel_One.Protocol.Models;
using SmartControl.Controller_Wheel_One.ViewModels.Components;
using SmartControl.FirmwareUpdate.ViewModel;
using SmartControl.ViewModels;
using SmartControl.ViewModels.Framework;

namespace SmartControl.Controller_Wheel_One.ViewModels
{
    public class InfoViewModel : WarningDialogWindowLayerViewModel
    {
        private readonly SimWheelOneDongleController _dongleController;
        private readonly GenericFirmwareUpdateWindowViewModel _dongleFirmwareUpdateWindowViewModel;
        private readonly WheelFirmwareUpdateWindowViewModel _wheelFirmwareUpdateWindowViewModel;
        /// <summary>
        /// Last brightness object delivered by the LedBrightness observer. It is null until the
        /// first one arrives, and while it is null both brightness properties read -1 and ignore
        /// writes.
        /// </summary>
        private LedBrightness _ledBrightness;

        public InfoViewModel(
            in SimWheelOneDongleController dongleController,
            in SimWheelOneWheelController wheelController,
            in BatteryViewModel batteryViewModel)
        {
            _dongleController = dongleController;
            BatteryViewModel = batteryViewModel;
            _dongleFirmwareUpdateWindowViewModel =
                new GenericFirmwareUpdateWindowViewModel(dongleController, new SimWheelOneFirmwareUpdater(dongleController));
            _wheelFirmwareUpdateWindowViewModel = new WheelFirmwareUpdateWindowViewModel(wheelController);

            _dongleController.PeerManagementInterface.Peer.Observe(HandlePeerInfoChanged);
            _dongleController.DeviceGenericInterface.DeviceInformation.Observe(HandleDongleDeviceInformationChanged);
            _dongleController.SteerConfigurationInterface.SteerConfigDbStatus.Observe(HandleSteerConfigDbStatusChanged);
            _dongleController.SteerConfigurationInterface.LedBrightness.Observe(HandleLedBrightnessChanged);
            _dongleController.PeerManagementInterface.PeerDiscoveryStatus.Observe(HandlePeerDiscoveryStatusChanged);

            // Raises notifications once so the view reads the starting values, such as -1
            // brightness before any LED data exists.
            ReevaluateProperties();
        }

        public BatteryViewModel BatteryViewModel { get; }

        public DeviceInformationMessage Dongle { get; private set; }

        public Peer PeerInfo { get; private set; }

        public bool HasWheel { get; private set; }

        public string ConfigDbStatusText { get; private set; }

        public int LogoBrightness
        {
            get => _ledBrightness?.LogoLedBrightness ?? -1;
            set
            {
                if (_ledBrightness == null) return;

                // Writing the current value does nothing, so nothing is sent. Other values are
                // cast to byte, which keeps only the low 8 bits in an unchecked context; for
                // example, 300 is stored as 44.
                if (_ledBrightness.LogoLedBrightness == value) return;
                _ledBrightness.LogoLedBrightness = (byte)value;
                SendToWheel();
            }
        }

        public int StatusBrightness
        {
            get => _ledBrightness?.StatusLedBrightness ?? -1;
            set
            {
                if (_ledBrightness == null) return;

                // Same rule as LogoBrightness: an equal value is skipped, and any other value is
                // cast to byte and sent.
                if (_ledBrightness.StatusLedBrightness == value) return;
                _ledBrightness.StatusLedBrightness = (byte)value;
                SendToWheel();
            }
        }

        /// <summary>
        /// Each command only opens the matching firmware update window. The dongle updater is built
        /// on the same controller used here.
        /// </summary>
        public ICommand UpdateDongleFirmwareCommand => _dongleFirmwareUpdateWindowViewModel.ShowWindowCommand;
        public ICommand UpdateWheelFirmwareCommand => _wheelFirmwareUpdateWindowViewModel.ShowWindowCommand;

        private void HandleSteerConfigDbStatusChanged(in ESteerConfigDbStatus value)
        {
            switch (value)
            {
                case ESteerConfigDbStatus.NotInitialized:
                    ConfigDbStatusText = "-";
                    break;
                case ESteerConfigDbStatus.Busy:
                    ConfigDbStatusText = "Syncing...";
                    break;
                case ESteerConfigDbStatus.Ready:
                    ConfigDbStatusText = "Config synced.";
                    break;
                case ESteerConfigDbStatus.Error:
                    ConfigDbStatusText = "(!) Error";
                    break;
                default:
                    // Any status outside the four handled values throws instead of leaving the
                    // previous text in place.
                    throw new ArgumentOutOfRangeException(nameof(value), value, null);
            }

            RaisePropertyChangedEvent(nameof(ConfigDbStatusText));
        }

        private void HandleLedBrightnessChanged(in LedBrightness receivedLedBrightness)
        {
            // Replaces the held object, so later setter writes change this newest instance. All
            // properties are raised again, not just the two brightness values.
            _ledBrightness = receivedLedBrightness;
            ReevaluateProperties();
        }

        private void HandlePeerInfoChanged(in Peer value)
        {
            PeerInfo = value;
            RaisePropertyChangedEvent("PeerInfo");
        }

        private void HandleDongleDeviceInformationChanged(in DeviceInformationMessage value)
        {
            Dongle = value;
            RaisePropertyChangedEvent("Dongle");
        }

        private void HandlePeerDiscoveryStatusChanged(in EPeerDiscoveryStatus peerDiscoveryStatus)
        {
            // Only Connected counts as having a wheel, so every other discovery state, including
            // Connecting, sets this to false.
            HasWheel = peerDiscoveryStatus == EPeerDiscoveryStatus.Connected;
            RaisePropertyChangedEvent("HasWheel");
        }

        private void ReevaluateProperties()
        {
            RaisePropertyChangedEvent(nameof(HasWheel));
            RaisePropertyChangedEvent(nameof(PeerInfo));
            RaisePropertyChangedEvent(nameof(Dongle));
            RaisePropertyChangedEvent(nameof(LogoBrightness));
            RaisePropertyChangedEvent(nameof(StatusBrightness));
        }

        private void SendToWheel()
        {
            if (_ledBrightness == null) return;

            // The brightness is set before Apply so that the apply step acts on the new values.
            // Afterwards the properties are raised again, so both sliders show the stored byte
            // values.
            _dongleController.SteerConfigurationInterface.SetLedBrightness(_ledBrightness);
            _dongleController.SteerConfigurationInterface.Apply();
            ReevaluateProperties();
        }
    }
}
