using System.Windows.Controls;

namespace SmartControl.FirmwareUpdate.View.Pages.Error
{
    public partial class DeviceApplicationDetectionTimedOutPage : UserControl
    {
        /// <summary>
        /// Shown when the device did not come back after the update.
        /// </summary>
        public DeviceApplicationDetectionTimedOutPage()
        {
            InitializeComponent();
        }
    }
}
