using System.ComponentModel;
using System.Windows;
using LibEvremexGui.ViewModel;

namespace SmartControlLive.View
{
    /// <summary>
    /// The main window of SmartControl Live. Its DataContext is the window view model of
    /// LibEvremexGui, whose MainWindowContent is SmartControlLive's MainViewModel.
    /// </summary>
    public partial class SmartControlLiveWindow : Window
    {
        public SmartControlLiveWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The application lives on in the tray, so closing the window is cancelled and reported
        /// through CloseApplicationStatusChanged, whose subscriber hides the window.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = true;
            (DataContext as SmartControlWindowViewModel)?.CloseApplicationStatusChanged.Raise(new object());
            base.OnClosing(e);
        }
    }
}
