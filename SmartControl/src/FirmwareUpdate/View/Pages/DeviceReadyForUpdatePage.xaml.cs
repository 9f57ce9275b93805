using System.Windows.Controls;

namespace SmartControl.FirmwareUpdate.View.Pages
{
    public partial class DeviceReadyForUpdatePage : UserControl
    {
        /// <summary>
        /// Shows the current and the packaged firmware before the update starts.
        /// </summary>
        public DeviceReadyForUpdatePage()
        {
            InitializeComponent();
        }
    }
}
