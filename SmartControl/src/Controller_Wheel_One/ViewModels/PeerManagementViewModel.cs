/*
 * Drives the pairing screen for the dongle. It lists Bluetooth devices reported during discovery,
 * lets the user connect to or disconnect from one, and lets them rename the connected peer.
 * Observers on the peer management interface and the dongle's status event feed state into the
 * view model: discovery status goes into _discoveryStatus, discovered devices into _knownDevices
 * and AvailableDevices, and peer info into ConnectedPeerViewModel. Every button and indicator
 * property is computed from that state, and EvaluateControls raises all of them again after each
 * change. Changes to the device list run on the UI thread through the SynchronizationContext
 * captured at construction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using LibEvremex.Enum;
using LibEvremex.Framework;
using LibEvremex.Sim_Wheel_One;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.Models;
using LibEvremex.Sim_Wheel_One.Protocol;
using SmartControl.Controller_Wheel_One.ViewModels.Components;
using SmartControl.ViewModels;
using SmartControl.ViewModels.Framework;

namespace SmartControl.Controller_Wheel_One.ViewModels
{
    public class PeerManagementViewModel : WarningDialogWindowLayerViewModel
    {
        /// <summary>
        /// Used only as the starting capacity of the device dictionary; the dictionary can grow
        /// past it.
        /// </summary>
        private const int    InitialListCapacity        = 4;
        /// <summary>
        /// Passed to StartDiscovery whenever discovery starts from this view model, including the
        /// automatic restart after a disconnect.
        /// </summary>
        private const ushort DefaultDiscoveryTimeSeconds = 180;
        private const uint   PeerNameMinLength          = 2;

        private readonly SimWheelOneDongleController _dongleController;
        private readonly IPeerManagementInterface    _peerManagementInterface;

        /// <summary>
        /// Maps the hash code of a device address to its view model. A repeat sighting of a device
        /// updates the existing entry instead of adding a second list item. This dictionary is kept
        /// in step with AvailableDevices.
        /// </summary>
        private readonly Dictionary<int, BluetoothDeviceViewModel> _knownDevices;

        private BluetoothDeviceViewModel _selectedDevice;
        private PeerViewModel            _connectedPeerViewModel;
        private EPeerDiscoveryStatus     _discoveryStatus;
        private bool                     _isChangingName;
        private string                   _userProposedName;

        public PeerManagementViewModel(SimWheelOneDongleController dongleController,
                                       BatteryViewModel            batteryViewModel)
        {
            // The view model must be built on the UI thread, because this captured context is
            // where list changes later run through Send.
            _uiContext = SynchronizationContext.Current;
            _knownDevices = new Dictionary<int, BluetoothDeviceViewModel>(InitialListCapacity);
            AvailableDevices = new ObservableCollection<BluetoothDeviceViewModel>();
            // Has no effect because the setter ignores null; the field already starts as null.
            SelectedDevice = null;
            BatteryViewModel = batteryViewModel;

            _dongleController = dongleController;
            _peerManagementInterface = dongleController.PeerManagementInterface;

            // Several indicator properties also depend on IsNormallyAvailable, so a device status
            // change raises them again too.
            _dongleController.DeviceStatusChanged.Subscribe(_ => EvaluateControls());
            _peerManagementInterface.DeviceDiscoveryEvent.Subscribe(HandleDeviceDiscoveryEventOccured);
            _peerManagementInterface.Peer.Observe(HandlePeerInfoChanged);
            _peerManagementInterface.PeerDiscoveryStatus.Observe(HandlePeerDiscoveryStatusChanged);

            // An empty property name tells WPF bindings that every property may have changed.
            OnPropertyChanged(string.Empty);
        }

        private readonly SynchronizationContext _uiContext;

        public BatteryViewModel BatteryViewModel { get; }

        private void HandlePeerInfoChanged(in Peer peer)
        {
            // A null peer is ignored. The first peer creates the view model, and later peers
            // update it in place, so the setter and its control refresh run only once.
            if (peer == null) return;
            if (ConnectedPeerViewModel != null) ConnectedPeerViewModel.Update(peer);
            else ConnectedPeerViewModel = new PeerViewModel(peer);
        }

        public bool IsChangingName
        {
            get => _isChangingName;
            set
            {
                // Raises both this property and IsNotChangingName, because both are read from the
                // same field.
                if (_isChangingName == value) return;

                _isChangingName = value;
                OnPropertyChanged(nameof(IsChangingName));
                OnPropertyChanged(nameof(IsNotChangingName));
            }
        }

        public bool IsNotChangingName => !_isChangingName;

        public string UserProposedName
        {
            get => _userProposedName;
            set
            {
                _userProposedName = value;
                // Names longer than 31 characters are cut; for example, a 40-character entry keeps
                // only its first 31 characters.
                if (_userProposedName.Length > 31) _userProposedName = _userProposedName.Substring(startIndex: 0, length: 31);
                OnPropertyChanged(nameof(UserProposedName));
                OnPropertyChanged(nameof(CanSaveNewName));
            }
        }

        public bool CanSaveNewName
        {
            // True only when the name has at least PeerNameMinLength characters, so a
            // one-character name cannot be saved.
            get => !string.IsNullOrEmpty(_userProposedName) && _userProposedName.Length >= PeerNameMinLength;
        }

        /// <summary>
        /// These properties read _discoveryStatus only when a binding asks for them. The view sees
        /// a new value only after EvaluateControls raises them.
        /// </summary>
        public bool IsDiscoverButtonEnabled
        {
            get => _discoveryStatus                 == EPeerDiscoveryStatus.Idle ||
                   _discoveryStatus                 == EPeerDiscoveryStatus.Disconnected;
        }

        public bool IsDisconnectButtonEnabled
        {
            get => _discoveryStatus                 == EPeerDiscoveryStatus.Connected ||
                   _discoveryStatus                 == EPeerDiscoveryStatus.Disconnecting ||
                   _discoveryStatus                 == EPeerDiscoveryStatus.Connecting;
        }

        public bool IsConnectButtonEnabled
        {
            // Needs both a status that allows connecting and a selected device, which is why a
            // change to SelectedDevice calls EvaluateControls.
            get => (_discoveryStatus                == EPeerDiscoveryStatus.DiscoveryRunning ||
                    _discoveryStatus                == EPeerDiscoveryStatus.Idle)       &&
                    SelectedDevice                  != null;
        }

        public bool IsConnected           => _discoveryStatus == EPeerDiscoveryStatus.Connected;

        public bool IsNotConnected
        {
            // This is not the inverse of IsConnected. It is also false while the status is
            // Unknown, Error, DirectScanActive, Connecting or Disconnecting.
            get => _discoveryStatus != EPeerDiscoveryStatus.Connected &&
                   _discoveryStatus != EPeerDiscoveryStatus.Unknown &&
                   _discoveryStatus != EPeerDiscoveryStatus.Error &&
                   _discoveryStatus != EPeerDiscoveryStatus.DirectScanActive &&
                   _discoveryStatus != EPeerDiscoveryStatus.Connecting &&
                   _discoveryStatus != EPeerDiscoveryStatus.Disconnecting;
        }

        public bool IsLookingForPairedPeer
        {
            get => _dongleController.IsNormallyAvailable &&
                   (_discoveryStatus == EPeerDiscoveryStatus.Connecting ||
                    _discoveryStatus == EPeerDiscoveryStatus.Disconnecting);
        }

        public bool IsSearchingForDevicesIndicatorVisible
        {
            get => _dongleController.IsNormallyAvailable &&
                   (_discoveryStatus == EPeerDiscoveryStatus.DirectScanActive         ||
                    _discoveryStatus == EPeerDiscoveryStatus.DiscoveryRunning    ||
                    _discoveryStatus == EPeerDiscoveryStatus.Initialize ||
                    _discoveryStatus == EPeerDiscoveryStatus.Unknown ||
                    _discoveryStatus == EPeerDiscoveryStatus.Disconnecting);
        }

        public bool IsStopDiscoveryButtonVisible
        {
            get => _dongleController.IsNormallyAvailable &&
                   _discoveryStatus == EPeerDiscoveryStatus.DiscoveryRunning;
        }

        public bool IsStartDiscoveryButtonVisible
        {
            get => _discoveryStatus == EPeerDiscoveryStatus.Idle ||
                   _discoveryStatus == EPeerDiscoveryStatus.Disconnected;
        }

        public ObservableCollection<BluetoothDeviceViewModel> AvailableDevices { get; }

        public BluetoothDeviceViewModel SelectedDevice
        {
            get => _selectedDevice;
            set
            {
                // Null is ignored, so once a device is selected, the selection can only be
                // replaced by another device, not cleared.
                if (value == null) return;
                if (value.Equals(SelectedDevice)) return;

                _selectedDevice = value;
                OnPropertyChanged(nameof(SelectedDevice));
                EvaluateControls();
            }
        }

        public PeerViewModel ConnectedPeerViewModel
        {
            get => _connectedPeerViewModel;
            private set
            {
                // Uses a reference comparison, so calling Update on the existing instance never
                // passes through this setter.
                if (value == ConnectedPeerViewModel) return;

                _connectedPeerViewModel = value;
                OnPropertyChanged(nameof(ConnectedPeerViewModel));
                EvaluateControls();
            }
        }

        public ICommand DiscoverDevicesCommand
        {
            // Each read of a command property creates a new DelegateCommand.
            get => new DelegateCommand(
                () => _peerManagementInterface.StartDiscovery(DefaultDiscoveryTimeSeconds));
        }

        public ICommand ConnectCommand
        {
            get => new DelegateCommand(
                () =>
                {
                    if (_selectedDevice == null) return;

                    // Discovery is stopped before connecting to the selected device's address.
                    _peerManagementInterface.StopDiscovery();
                    _peerManagementInterface.Connect(_selectedDevice.Device.Address);
                });
        }

        public ICommand DisconnectCommand
        {
            get => new DelegateCommand(
                () =>
                {
                    _peerManagementInterface.Disconnect();

                    // Automatically restart the discovery procedure after a disconnect.
                    // This is what users expect and also what you'd expect from a wearable device.
                    Dispatcher.CurrentDispatcher.InvokeAsync(async () =>
                    {
                        await Task.Delay(millisecondsDelay: 500);
                        DiscoverDevicesCommand.Execute(parameter: null);
                    });
                });
        }

        public ICommand StartNameChangeProcedureCommand
        {
            get => new DelegateCommand(
                () =>
                {
                    // Fills the edit box with the connected peer's current name, or an empty
                    // string when there is no peer or no name.
                    UserProposedName = ConnectedPeerViewModel?.Peer?.Name ?? string.Empty;
                    IsChangingName = true;
                });
        }

        public ICommand StopDiscoveryCommand
        {
            get => new DelegateCommand(
                () =>
                {
                    _peerManagementInterface.StopDiscovery();
                });
        }

        public ICommand ChangeNameCommand
        {
            get => new DelegateCommand(
                () =>
                {
                    try
                    {
                        // A name that is too short is skipped without a message, and edit mode
                        // still ends below.
                        if (CanSaveNewName)
                        {
                            _peerManagementInterface.SetPeerName(new PeerName(UserProposedName));
                            // Asks for the peer info again after the rename, so the Peer observer
                            // can deliver the new name.
                            _dongleController.PeerManagementInterface.RequestPeerInfo();
                        }
                    }
                    catch (ArgumentException)
                    {
                        // ignored
                    }
                    // An ArgumentException from building or sending the name is swallowed. Editing
                    // ends whether or not the name was saved.
                    IsChangingName = false;
                });
        }

        public ICommand CancelNameChangeCommand
        {
            get => new DelegateCommand(
                () =>
                {
                    IsChangingName = false;
                });
        }

        #region INotifyPropertyChanged

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            RaisePropertyChangedEvent(propertyName);
        }

        #endregion

        private void HandlePeerDiscoveryStatusChanged(in EPeerDiscoveryStatus status)
        {
            _discoveryStatus = status;

            if (_discoveryStatus == EPeerDiscoveryStatus.Connected)
            {
                // ToList copies the list first, because RemoveBluetoothDevice removes items from
                // AvailableDevices during the loop. Once a peer is connected, no discovered
                // devices are shown.
                AvailableDevices.ToList().ForEach(RemoveBluetoothDevice);
            }

            EvaluateControls();
        }

        /// <summary>
        /// Must run after any change to _discoveryStatus, SelectedDevice, ConnectedPeerViewModel or
        /// dongle availability, because the properties it raises are computed and hold no state of
        /// their own.
        /// </summary>
        private void EvaluateControls()
        {
            OnPropertyChanged(nameof(IsConnectButtonEnabled));
            OnPropertyChanged(nameof(IsDisconnectButtonEnabled));
            OnPropertyChanged(nameof(IsDiscoverButtonEnabled));
            OnPropertyChanged(nameof(IsConnected));
            OnPropertyChanged(nameof(IsNotConnected));
            OnPropertyChanged(nameof(IsLookingForPairedPeer));
            OnPropertyChanged(nameof(IsSearchingForDevicesIndicatorVisible));
            OnPropertyChanged(nameof(IsStartDiscoveryButtonVisible));
            OnPropertyChanged(nameof(IsStopDiscoveryButtonVisible));
        }

        private void HandleDeviceDiscoveryEventOccured(BluetoothDevice device)
        {
            // The lookup runs on the calling thread; only a new device is created on the UI
            // thread.
            if (_knownDevices.TryGetValue(device.Address.GetHashCode(), out BluetoothDeviceViewModel viewModel))
            {
                viewModel.Update(device);
                return;
            }

            // Send blocks until the UI thread has run this code, so the dictionary and the
            // collection are updated together before the handler returns.
            _uiContext.Send(_ =>
            {
                viewModel = new BluetoothDeviceViewModel(device);
                // A device that times out is removed through the same path used when clearing the
                // list on connect.
                viewModel.TimeoutElapsed += RemoveBluetoothDevice;
                _knownDevices[device.Address.GetHashCode()] = viewModel;
                AvailableDevices.Add(viewModel);
            }, state: null);
        }

        private void RemoveBluetoothDevice(BluetoothDeviceViewModel viewModel)
        {
            _uiContext.Send(_ =>
            {
                _knownDevices.Remove(viewModel.Device.Address.GetHashCode());
                AvailableDevices.Remove(viewModel);
                // Selects the first remaining device. When the list is empty, FirstOrDefault gives
                // null, which the setter ignores, so the previous selection is left as is.
                SelectedDevice = AvailableDevices.FirstOrDefault();

                // The view model is disposed last, after it has been removed from both
                // collections.
                viewModel.Dispose();
            }, state: null);
        }
    }
}
