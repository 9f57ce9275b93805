using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SmartControl.Profile.ViewModels.Controls
{
    /// <summary>
    /// The ViewModel backing the <see cref="ActiveDeviceProfile" /> control.
    /// </summary>
    public class ActiveDeviceProfileViewModel : INotifyPropertyChanged
    {
        // Event for binding mechanism to notify if some public property changed.
        public event PropertyChangedEventHandler PropertyChanged;

        // The constructor demands the caller to supply the device and profile
        // information as this is the data we want to setup the Bindings with.
        public ActiveDeviceProfileViewModel(string deviceName,   
                                            string profileName,
                                            bool   isAsteriskBehindProfileNameVisible)
        {
            // Assigning through the properties raises PropertyChanged, but no handler can be
            // attached yet.
            DeviceName                        = deviceName;
            ProfileName                       = profileName;
            IsAsteriskBehindProfileNameVisible = isAsteriskBehindProfileNameVisible;
        }

        public string DeviceName
        {
            get { return _deviceName; }
            set { 
                if (value == _deviceName) { return; }
                
                _deviceName = value;
                OnPropertyChanged(); }
        }

        public string ProfileName
        {
            // An empty stored name is returned as null, so readers see null for both null and
            // empty.
            get { return string.IsNullOrEmpty(_profileName) ? null : _profileName; }
            set { 
                // The comparison uses the raw field, so switching between null and empty still
                // raises a change even though the getter returns null both times.
                if (value == _profileName) { return; }
                
                _profileName = value;
                OnPropertyChanged(); }
        }

        public bool IsAsteriskBehindProfileNameVisible
        {
            get { return _isAsteriskBehindProfileNameVisible; }
            set {
                if (_isAsteriskBehindProfileNameVisible == value) { return; }

                _isAsteriskBehindProfileNameVisible = value; 
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// CallerMemberName fills in the name of the calling property.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null) 
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private string _deviceName;
        private string _profileName;
        private bool   _isAsteriskBehindProfileNameVisible;
    }
}
