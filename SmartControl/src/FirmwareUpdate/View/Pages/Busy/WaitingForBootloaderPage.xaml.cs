/*
 * Code-behind that only loads its XAML; shown while the wizard polls for the device bootloader.
 */
using System.Windows.Controls;
namespace SmartControl.FirmwareUpdate.View.Pages.Busy
{
    public partial class WaitingForBootloaderPage : UserControl
    {
        public WaitingForBootloaderPage()
        {
            InitializeComponent();
        }
    }
}
