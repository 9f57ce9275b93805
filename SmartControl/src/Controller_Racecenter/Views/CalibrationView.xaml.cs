/*
 * Code-behind for the calibration view; its only logic is loading the XAML markup.
 */
using System.Windows.Controls;

namespace SmartControl.Controller_Racecenter.Views
{
    public partial class CalibrationView : UserControl
    {
        public CalibrationView()
        {
            InitializeComponent();
        }
    }
}
