/*
 * Code-behind that only loads its XAML; shown while firmware is being transmitted to the device.
 */
using System.Windows.Controls;

namespace SmartControl.FirmwareUpdate.View.Pages.Busy
{
    public partial class TransmittingFirmwarePage : UserControl
    {
        public TransmittingFirmwarePage()
        {
            InitializeComponent();
        }
    }
}
