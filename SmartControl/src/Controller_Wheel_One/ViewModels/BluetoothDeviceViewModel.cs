using System;
using System.ComponentModel;
using System.Timers;
using LibEvremex.Framework;
using LibEvremex.Sim_Wheel_One.Models;
using SmartControl.Controller_Wheel_One.ViewModels.Controls;

namespace SmartControl.Controller_Wheel_One.ViewModels
{
    /// <summary>
    /// One device found during discovery. Each new discovery event for the same address updates it
    /// and restarts its timeout; when no event came for the timeout, TimeoutElapsed is raised.
    /// </summary>
    public class BluetoothDeviceViewModel : INotifyPropertyChanged, IDisposable, IEquatable<BluetoothDeviceViewModel>
    {
        private const double TimeoutMilliseconds = 10000;

        private readonly Timer _timeoutTimer;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised once the device has not been reported for the timeout.
        /// </summary>
        public event Action<BluetoothDeviceViewModel> TimeoutElapsed;

        public BluetoothDeviceViewModel(BluetoothDevice device)
        {
            Device = device;
            SignalStrengthBarViewModel = new SignalStrengthBarViewModel();
            SignalStrengthBarViewModel.UpdateRssi(Device.FilteredRssi);

            _timeoutTimer = new Timer(TimeoutMilliseconds) { AutoReset = false };
            _timeoutTimer.Elapsed += (_, __) => TimeoutElapsed?.Invoke(this);
            _timeoutTimer.Start();
        }

        public BluetoothDevice Device { get; }

        public SignalStrengthBarViewModel SignalStrengthBarViewModel { get; }

        /// <summary>
        /// Feeds the new reading into the device's RSSI filter and restarts the timeout.
        /// </summary>
        public void Update(BluetoothDevice device)
        {
            Device.UpdateRssi(device.RawRssi);
            SignalStrengthBarViewModel.UpdateRssi(Device.FilteredRssi);
            _timeoutTimer.Restart();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }

        /// <summary>
        /// Two view models are equal when they stand for the same address.
        /// </summary>
        public bool Equals(BluetoothDeviceViewModel other)
        {
            return other != null && Equals(Device.Address, other.Device.Address);
        }

        public override bool Equals(object obj) => Equals(obj as BluetoothDeviceViewModel);

        public override int GetHashCode() => Device.Address.GetHashCode();

        public void Dispose()
        {
            _timeoutTimer.Stop();
            _timeoutTimer.Dispose();
            TimeoutElapsed = null;
        }
    }
}
