using System;
using System.ComponentModel;
using System.Windows;
using LibEvremexGui.ViewModel;
using MainViewModel = SmartControl.ViewModels.MainViewModel;
using NLog;
using NLog.Config;
using NLog.Targets;
using SmartControl.ViewModels;
using SmartControl.Views;

namespace SmartControl
{
    /// <summary>
    /// Starts SmartControl: logging, the main window with its window view model, then the
    /// MainViewModel as the window's content.
    /// </summary>
    public partial class App
    {
        private const string APPLICATION_NAME = "SmartControl";
        private MainWindow _mainWindow;
        private MainViewModel _mainViewModel;
        private bool _isClosingConfirmed;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            ConfigureLogging();

            // The window comes first: it is the Owner of every dialog, including the database
            // error the MainViewModel constructor may show, and it must be subscribed to blur
            // requests before any device reports its status.
            var smartControlWindowViewModel = new SmartControlWindowViewModel(null);
            _mainWindow = new MainWindow { DataContext = smartControlWindowViewModel, Title = APPLICATION_NAME };
            MainWindow = _mainWindow;
            ApplicationEvents.Instance.BlurSmartControlWindowRequest.Subscribe(isBlurRequested =>
            {
                if (isBlurRequested)
                {
                    smartControlWindowViewModel.EnableWindowBlur();
                }
                else
                {
                    smartControlWindowViewModel.DisableWindowsBlur();
                }
            });
            _mainWindow.Closing += HandleMainWindowClosing;

            // Scanning starts at the end of this constructor, so the window is ready for the
            // first device events.
            _mainViewModel = new MainViewModel(smartControlWindowViewModel);
            _mainWindow.MainContent.Content = _mainViewModel;
            _mainWindow.Show();
        }

        /// <summary>
        /// The close is cancelled first, because the MainViewModel's answer is awaited (it may ask
        /// about unsaved profiles); only then the application shuts down.
        /// </summary>
        private async void HandleMainWindowClosing(object sender, CancelEventArgs e)
        {
            if (_isClosingConfirmed)
            {
                return;
            }

            e.Cancel = true;
            if (await _mainViewModel.ShouldApplicationBeClosed())
            {
                _isClosingConfirmed = true;
                Shutdown();
            }
        }

        /// <summary>
        /// The *Instrumentation classes log through loggers named after the class they watch.
        /// </summary>
        private static void ConfigureLogging()
        {
            var configuration = new LoggingConfiguration();
            var logFile = new FileTarget("logfile")
            {
                FileName = $@"{Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)}\Fabrikam\SmartControl\Logs\SmartControl.log",
                ArchiveAboveSize = 10 * 1024 * 1024,
                MaxArchiveFiles = 5
            };
            configuration.AddRule(LogLevel.Info, LogLevel.Fatal, logFile);
            LogManager.Configuration = configuration;
        }
    }
}
