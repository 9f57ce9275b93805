/*
 * Code-behind for a WPF window that only loads its XAML markup and adds no behaviour.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartControl.Controller_Wheel_One.Views.Calibration
{
    public partial class ClutchCalibrationWindow : Window
    {
        public ClutchCalibrationWindow()
        {
            InitializeComponent();
        }
    }
}
