using System.Windows.Controls;

namespace SmartControl.Controller_Handbrake_V2.Views
{
    /// <summary>
    /// The handbrake's calibration wizard.
    /// </summary>
    public partial class CalibrationView : UserControl
    {
        public CalibrationView()
        {
            InitializeComponent();
        }
    }
}
