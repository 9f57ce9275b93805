/*
 * Code-behind that only loads its XAML; shown after a transmit failure or an unmatched wizard
 * step.
 */
using System.Windows.Controls;

namespace SmartControl.FirmwareUpdate.View.Pages.Error
{
    public partial class GenericErrorPage : UserControl
    {
        public GenericErrorPage()
        {
            InitializeComponent();
        }
    }
}
