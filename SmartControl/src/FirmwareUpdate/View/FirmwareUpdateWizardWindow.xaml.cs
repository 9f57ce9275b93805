using System.Windows;
using SmartControl.ViewModels.Framework;

namespace SmartControl.FirmwareUpdate.View
{
    /// <summary>
    /// The firmware update wizard's window: it shows the page its view model sets as Content and
    /// tells the view model when it was opened and closed.
    /// </summary>
    public partial class FirmwareUpdateWizardWindow : Window
    {
        public FirmwareUpdateWizardWindow()
        {
            InitializeComponent();

            // DataContext is set after construction, so it is read when the events fire.
            Loaded += (_, __) => (DataContext as IWindowViewModel)?.OnWindowOpened();
            Closed += (_, __) => (DataContext as IWindowViewModel)?.OnWindowClosed();
        }
    }
}
