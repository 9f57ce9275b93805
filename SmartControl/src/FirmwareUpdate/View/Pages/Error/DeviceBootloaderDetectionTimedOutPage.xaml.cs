using System.Windows.Controls;

namespace SmartControl.FirmwareUpdate.View.Pages.Error
{
    public partial class DeviceBootloaderDetectionTimedOutPage : UserControl
    {
        /// <summary>
        /// Shown when the bootloader was not found in time.
        /// </summary>
        public DeviceBootloaderDetectionTimedOutPage()
        {
            InitializeComponent();
        }
    }
}
