using System.Windows.Controls;

namespace SmartControl.FirmwareUpdate.View.Pages.Error
{
    public partial class FailedToExtractFirmwarePackagePage : UserControl
    {
        /// <summary>
        /// Shown when the package could not be opened or holds no firmware for the device.
        /// </summary>
        public FailedToExtractFirmwarePackagePage()
        {
            InitializeComponent();
        }
    }
}
