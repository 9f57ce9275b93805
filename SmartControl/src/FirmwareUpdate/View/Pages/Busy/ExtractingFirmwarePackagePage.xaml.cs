/*
 * Code-behind that only loads its XAML; shown while the firmware package is being opened.
 */
using System.Windows.Controls;

namespace SmartControl.FirmwareUpdate.View.Pages.Busy
{
    public partial class ExtractingFirmwarePackagePage : UserControl
    {
        public ExtractingFirmwarePackagePage()
        {
            InitializeComponent();
        }
    }
}
