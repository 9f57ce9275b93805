using System.Windows.Controls;

namespace SmartControl.FirmwareUpdate.View.Pages
{
    public partial class DonePage : UserControl
    {
        /// <summary>
        /// Last page of a successful update.
        /// </summary>
        public DonePage()
        {
            InitializeComponent();
        }
    }
}
