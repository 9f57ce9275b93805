/*
 * Code-behind that only loads its XAML; shown while the device reboots to its application.
 */
using System.Windows.Controls;

namespace SmartControl.FirmwareUpdate.View.Pages.Busy
{
    public partial class RebootingDevicePage : UserControl
    {
        public RebootingDevicePage()
        {
            InitializeComponent();
        }
    }
}
