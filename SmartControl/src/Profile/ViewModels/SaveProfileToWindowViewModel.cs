using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using LibEvremex.Database;
using LibEvremex.Interface;
using SmartControl.Profile.Views;
using SmartControl.ViewModels.Framework;
using Window = System.Windows.Window;

namespace SmartControl.Profile.ViewModels
{
    /// <summary>
    /// The ViewModel for the <see cref="SaveProfileToWindow" /> edit window.
    /// </summary>
    public class SaveProfileToWindowViewModel : INotifyPropertyChanged, IDisposable
    {
        // Event used for communicating with the 'owner' of this instance,
        // containing the name of the profile and to which device this
        // profile should be applied (and consequently saved).
        //
        public event Action<IProfileDevice, string>       SaveButtonClicked;

        // Standard way to communicate with the Binding mechanism in the 
        // XAML code considering changes to the properties in this class.
        //
        public event PropertyChangedEventHandler PropertyChanged;

        // Property for the XAML bindings to allow the user to select the desired profile
        // to which the device should be written
        //
        public List<string> ExistingProfileNames
        {
            get 
            {
                // Each read returns a new sorted copy; the underlying set stays unordered.
                // Example: {"gamma", "Alpha", "beta"} gives "Alpha", "beta", "gamma".
                List<string> names = _existingProfileNames.ToList();
                names.Sort(StringComparer.InvariantCultureIgnoreCase);
                return names;                
            }
        }

        // This methods set the connected device to which the settings 
        // should be store. It's required so we can store the profile 
        // to this device.
        public void SetController(IProfileDevice controller) { _controller = controller; }

        // The ICommands used for the bindings (found in the corresponding
        // XAML implementation). These serve as a sort-of entry point into
        // this instance for the caller.
        public ICommand ShowWindowCommand
        {
            get { return new DelegateCommand(ShowWindow); }
        }

        public ICommand SaveButtonClickedCommand
        {
            // The profile and device are captured before CloseWindow, because CloseWindow empties
            // SelectedProfile and nulls _controller.
            get { return new DelegateCommand(() => { if (_controller == null) { throw new ArgumentException("No controller given so not sure which device should be saved"); }

                                                     string           selectedProfile = SelectedProfile;
                                                     IProfileDevice   device          = _controller;

                                                     CloseWindow();              
                                                     SaveButtonClicked?.Invoke(device, selectedProfile); }); }
        }

        public ICommand CancelButtonClickedCommand
        {
            get { return new DelegateCommand(CloseWindow); }
        }

        public SaveProfileToWindowViewModel() { }
        
        ///
        /// Properties supporting the XAML logic
        ///
        public string SelectedProfile
        {
            get { return _selectedProfileName; }
            set { if (value == _selectedProfileName) { return; }

                  _selectedProfileName = value;
                  // An empty property name makes the bindings re-read everything, including
                  // SelectedProfileIsValid.
                  PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty)); }
        }        

        public bool SelectedProfileIsValid
        {
            // Only checks for a non-empty name; it is not compared with ExistingProfileNames.
            get { return !string.IsNullOrEmpty(_selectedProfileName); }
        }

        ///
        /// Private methods supporting the above public properties/methods
        ///
        private void ShowWindow()
        {
            // SetController has to be called before every show, because CloseWindow clears the
            // controller after each save or cancel.
            if (_controller == null) { throw new ArgumentException("No controller given so not sure which device should be saved"); }

            CleanupWindow();
            
            // The name list is a snapshot taken when the window opens.
            _existingProfileNames = DatabaseAccess.GetSmartControlProfileNames().Values.ToHashSet();            

            _window = new SaveProfileToWindow { Owner       = Window.GetWindow(System.Windows.Application.Current.MainWindow),
                                                DataContext = this };
            _window.Loaded += (_, __) => ApplicationEvents.Instance.BlurSmartControlWindowRequest.Raise(true);
            _window.Closed += (_, __) => ApplicationEvents.Instance.BlurSmartControlWindowRequest.Raise(false);

            _window.ShowDialog();
        }

        private void CloseWindow()
        {
            CleanupWindow();

            _existingProfileNames.Clear();
            
            // Clear all XAML logic data
            SelectedProfile = string.Empty;

            // The controller is dropped so a later show cannot reuse a device from an earlier one.
            _controller     = null;
        }
        
        public void Dispose()
        {
            SaveButtonClicked = null;
            PropertyChanged   = null;

            CleanupWindow();
        }

        private void CleanupWindow()
        {
            _window?.Close();
            _window = null;
        }

        private IProfileDevice   _controller;
        private Window           _window;
        private string           _selectedProfileName;
        /// <summary>
        /// Initialized here so CloseWindow can clear it even when ShowWindow never ran.
        /// </summary>
        private HashSet<string>  _existingProfileNames = new HashSet<string>();
    }
}
