using System.Windows.Controls;

namespace SmartControl.Controller_Handbrake_V2.Views
{
    /// <summary>
    /// The handbrake's tab: its profile, calibration and info pages.
    /// </summary>
    public partial class ControllerHandBrakeV2View : UserControl
    {
        public ControllerHandBrakeV2View()
        {
            InitializeComponent();
        }
    }
}
