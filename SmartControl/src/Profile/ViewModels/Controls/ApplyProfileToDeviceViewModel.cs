using System.ComponentModel;
using System.Runtime.CompilerServices;
using LibEvremex.Enum;
using LibEvremex.Interface;

namespace SmartControl.Profile.ViewModels.Controls
{
    /// <summary>
    /// The ViewModel backing the <see cref="ApplyProfileToDevice" /> control.
    /// </summary>
    public class ApplyProfileToDeviceViewModel : INotifyPropertyChanged
    {
        // Event for the parent this control is embedded in to inform that the property
        // whether this device is selected (or not) has changed.
        public event PropertyChangedEventHandler PropertyChanged;

        // The constructor demands the caller to supply the controller as this 
        // is the data we want to setup the Bindings with.
        public ApplyProfileToDeviceViewModel(IProfileDevice deviceInformation)
        {
            _deviceInformation = deviceInformation;

            // The initial selection mirrors availability before the status subscription exists.
            SelectIfAvailable();

            _deviceInformation.DeviceStatusChanged.Subscribe(HandleDeviceStatusChanged);
        }

        public bool IsAvailable => _deviceInformation.IsNormallyAvailable;

        public string Name => _deviceInformation.DeviceName;

        public bool IsSelected
        {
            get => _isSelected;
            set { if (value == _isSelected) { return; }
                      
                _isSelected = value;
                OnPropertyChanged(); }
        }    
        
        public void SelectIfAvailable()
        {
            // Also clears the selection when the device is not available.
            IsSelected = IsAvailable;
        }

        // We need to react when the device changes to available
        private void HandleDeviceStatusChanged(ESimDeviceStatus newStatus)
        {
            // Only a switch to connected is handled; a disconnect leaves the selection as it is.
            if (newStatus != ESimDeviceStatus.Normal) { return; }
                      
            IsSelected = true;
            // IsAvailable is read from the device, so its change is signalled by hand for the
            // binding to re-read it.
            OnPropertyChanged(nameof(IsAvailable));
        }


        private void OnPropertyChanged([CallerMemberName] string propertyName = null) 
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private readonly IProfileDevice _deviceInformation;
        private bool                    _isSelected;
    }
}
