using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using LibEvremex.Database;
using SmartControl.Profile.Views;
using SmartControl.ViewModels.Framework;

namespace SmartControl.Profile.ViewModels
{
    /// <summary>
    /// The ViewModel for the <see cref="SaveProfileAsWindow" /> edit window.
    /// </summary>
    public class SaveProfileAsWindowViewModel : INotifyPropertyChanged, IDisposable
    {
        // Event used for communicating with the 'owner' of this instance,
        // containing the name of the profile the user wants to save as.
        public event Action<string>           SaveButtonClicked;

        // Standard way to communicate with the Binding mechanism in the 
        // XAML code considering changes to the properties in this class.
        public event PropertyChangedEventHandler PropertyChanged;

        // The ICommands used for the bindings (found in the corresponding
        // XAML implementation). These serve as a sort-of entry point into
        // this instance for the caller.
        public ICommand ShowWindowCommand
        {
            get { return new DelegateCommand(ShowWindow); }
        }

        public ICommand SaveButtonClickedCommand
        {
            // The name is read before CloseWindow because CloseWindow resets EnteredName to empty;
            // reading it afterwards would hand subscribers an empty string.
            get { return new DelegateCommand(() => { string enteredName = EnteredName;
                                                     CloseWindow();                   
                                                     SaveButtonClicked?.Invoke(enteredName); }); }
        }

        public ICommand CancelButtonClickedCommand
        {
            get { return new DelegateCommand(CloseWindow); }
        }

        public SaveProfileAsWindowViewModel() 
        {
             _existingProfileNames = new HashSet<string>();
             _window               = null;
        }
        
        public string EnteredName
        {
            get { return _enteredName; }
            set { if (value == _enteredName) { return; }

                  _enteredName = value;
                  // An empty property name tells the bindings that every property changed, so
                  // ErrorMessage and EnteredNameIsValid, which derive from EnteredName, are
                  // re-read too.
                  PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty)); }
        }

        public string ErrorMessage
        {
            get { return NameAlreadyExists ? $"The name {EnteredName} already exists" : string.Empty; }
        }

        public bool EnteredNameIsValid
        {
            get { return !string.IsNullOrEmpty(EnteredName) && !NameAlreadyExists; }
        }

        private bool NameAlreadyExists
        {
            // The default string comparer is ordinal and case-sensitive, so "Track" does not clash
            // with a stored "track".
            get { return _existingProfileNames.Contains(EnteredName); }
        }

        private void ShowWindow()
        {
            // Drops any window still referenced from an earlier show before a new one is created.
            CleanupWindow();

            // The name list is a snapshot taken when the window opens; profiles stored while it is
            // open are not seen.
            _existingProfileNames = DatabaseAccess.GetSmartControlProfileNames().Values.ToHashSet();

            _window = new SaveProfileAsWindow { Owner       = System.Windows.Window.GetWindow(System.Windows.Application.Current.MainWindow),
                                                DataContext = this };
            _window.Loaded += (_, __) => ApplicationEvents.Instance.BlurSmartControlWindowRequest.Raise(true);
            _window.Closed += (_, __) => ApplicationEvents.Instance.BlurSmartControlWindowRequest.Raise(false);

            _window.ShowDialog();
        }

        private void CloseWindow()
        {
            CleanupWindow();

            // Resets the state so the next ShowWindow starts without a stale name list or entered
            // name.
            _existingProfileNames.Clear();
            EnteredName = string.Empty;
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

        private HashSet<string>       _existingProfileNames;
        private System.Windows.Window _window;
        private string                _enteredName;
    }
}
