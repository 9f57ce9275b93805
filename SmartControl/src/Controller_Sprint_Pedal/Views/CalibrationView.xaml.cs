/*
 * Code-behind for the Sprint pedals' calibration page; it only loads the XAML.
 */
using System.Windows.Controls;

namespace SmartControl.Controller_Sprint_Pedal.Views
{
    public partial class CalibrationView : UserControl
    {
        public CalibrationView()
        {
            InitializeComponent();
        }
    }
}
