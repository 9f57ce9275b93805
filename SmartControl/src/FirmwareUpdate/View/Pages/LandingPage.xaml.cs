using System.Windows.Controls;

namespace SmartControl.FirmwareUpdate.View.Pages
{
    public partial class LandingPage : UserControl
    {
        /// <summary>
        /// First page: the device, its firmware version and the firmware package to install.
        /// </summary>
        public LandingPage()
        {
            InitializeComponent();
        }
    }
}
