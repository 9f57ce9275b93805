using LibEvremex;
using LibEvremex.Database;
using LibEvremex.Database.Enum;
using LibEvremex.Framework;
using SmartControlLive.View;
using SmartControlLive.Model;
using SmartControlLive.ViewModel;
using System;
using System.IO;
using System.Windows;
using System.Windows.Forms.Integration;

namespace SmartControlLive
{
    /// <summary>
    /// Root context for the tray application: it builds the model, the views and the listeners in
    /// dependency order and keeps the message loop alive even when no window is open.
    /// </summary>
    public class SmartControlLiveApplicationContext : System.Windows.Forms.ApplicationContext
    {
        // Model
        private Setting _setting;
        private UserBindings _userBindings;
        private UserBindingsExecutor _executor;
        private LowLevelKeyboardListener _keyboardListener;
        private InputDeviceListener _inputDeviceListener;
        private TrayViewManager _trayViewManger;

        // View Model
        private MainViewModel _mainViewModel;
        private SmartControlLiveWindow _smartControlLiveWindow;
        private UserNotification _userNotification;

        // Simulator controller
        private SimController _simController;

        public SmartControlLiveApplicationContext()
        {  
            // Load settings
            _setting = new Setting();
            // Settings must be loaded first, because the database path and the notification flags
            // are read from them.
            _setting.LoadFromDiskOrCreateFileIfNotExists();

            // The path has to be set before Initialization runs, and a failure exits the process
            // inside HandleDatabaseInitialization. Initialization creates no folder for a path it
            // is given, so the database folder is created here when missing.
            DatabaseAccess.DatabasePath = _setting.SmartControlLive.DatabasePath;
            Directory.CreateDirectory(Path.GetDirectoryName(DatabaseAccess.DatabasePath));
            HandleDatabaseInitialization(DatabaseAccess.Initialization(out string initializationMessage), initializationMessage);

            _simController = new SimController();
            // Scanning starts before the executor and the view models are created, because both of
            // them receive this controller.
            _simController.StartScanning();

            _smartControlLiveWindow = new SmartControlLiveWindow();
            _userBindings = new UserBindings();
            _keyboardListener = new LowLevelKeyboardListener(_smartControlLiveWindow);
            _inputDeviceListener = new InputDeviceListener(_userBindings);
            _executor = new UserBindingsExecutor(_setting, _userBindings, _keyboardListener, _inputDeviceListener, _simController);
            // From here on the executor runs the shortcuts, and the dialogs record keys through
            // the same listener.
            _keyboardListener.Enable();

            _userNotification = new UserNotification(_setting.Notification.Visual, _setting.Notification.Audio);
            _trayViewManger = new TrayViewManager(_setting, _userNotification, _smartControlLiveWindow);
            // A pause chosen in the tray menu is saved, and it applies again from the start: the
            // tray shows it and the executor drops its bindings.
            if (_setting.SmartControlLive.IsSmartControlDisabled)
            {
                SystemEvents.GetInstance.DisableUserEvents.Raise(new object());
            }
            _mainViewModel = new MainViewModel(_setting, _userNotification, _userBindings, _keyboardListener, _inputDeviceListener, _simController, _trayViewManger);

            // Closing the window only hides it; the application keeps running in the tray.
            _mainViewModel.SmartControlWindowViewModel.CloseApplicationStatusChanged.Subscribe(HideSmartControlLiveWindow);

            _smartControlLiveWindow.DataContext = _mainViewModel.SmartControlWindowViewModel;
            _trayViewManger.OnLeftMouseClick.Subscribe(ShowSmartControlLiveWindow);
            // Without this, a WPF window running under a WinForms message loop does not receive
            // keyboard input.
            ElementHost.EnableModelessKeyboardInterop(_smartControlLiveWindow);
            SystemEvents.GetInstance.CloseApplication.Subscribe(HandleCloseApplication);

            // When the window starts minimised it is never shown here, and the tray click shows it
            // later.
            if (!_setting.SmartControlLive.IsWindowMinimized)
            {
                _smartControlLiveWindow.Show();
                _smartControlLiveWindow.Focus();
                _smartControlLiveWindow.WindowState = WindowState.Normal;
            }

            // A width or height below 100 is treated as an unusable saved size and is reset to
            // 1150 by 800.
            if(_smartControlLiveWindow.Width < 100 || _smartControlLiveWindow.Height < 100)
            {
                _smartControlLiveWindow.MinWidth = 1150;
                _smartControlLiveWindow.MinHeight = 800;
                _smartControlLiveWindow.Width = 1150;
                _smartControlLiveWindow.Height = 800;
            }
        }

        /// <summary>
        /// Any status other than Ok shows the description and the exception message, then
        /// exits, so the constructor never continues past it.
        /// </summary>
        private void HandleDatabaseInitialization
            (EDatabaseInitializationStatus databaseInitializationStatus, string initializationMessage)
        {
            if (databaseInitializationStatus != EDatabaseInitializationStatus.Ok)
            {
                var dialogResult = MessageBox.Show($"{databaseInitializationStatus.GetDescription()} \r\n\r\nException message:\r\n{initializationMessage}",
                                    $"SmartControl Live", 
                                    MessageBoxButton.OK, 
                                    MessageBoxImage.Error);
               
                HandleCloseApplication(new object());
            }
        }

        private void ShowSmartControlLiveWindow(object o)
        {
            _smartControlLiveWindow.Show();
            _smartControlLiveWindow.Focus();
            _smartControlLiveWindow.WindowState = WindowState.Normal;
            // Focus is requested again after the window is restored from minimised.
            _smartControlLiveWindow.Focus();

            if (_smartControlLiveWindow.Width < 100 || _smartControlLiveWindow.Height < 100)
            {
                _smartControlLiveWindow.MinWidth = 1150;
                _smartControlLiveWindow.MinHeight = 800;
                _smartControlLiveWindow.Width = 1150;
                _smartControlLiveWindow.Height = 800;
            }
        }

        private void HideSmartControlLiveWindow(object o)
        {
            _smartControlLiveWindow.Hide();
        }

        /// <summary>
        /// Settings are saved before anything is torn down. Environment.Exit ends the process
        /// without returning to the message loop. After a failed database initialization the view
        /// model and the controllers do not exist yet, so they are skipped.
        /// </summary>
        public void HandleCloseApplication(object o)
        {
            _setting.SaveSettingsToFile();
            _mainViewModel?.UnsubscribeFromEvents();
            _simController?.StopScanning();
            Notification.CloseNofication();
            Environment.Exit(0);
        }
    }
}
