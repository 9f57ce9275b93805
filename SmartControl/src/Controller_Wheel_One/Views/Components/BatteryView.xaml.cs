/*
 * Code-behind for a WPF user control that only loads the XAML it is built from.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartControl.Controller_Wheel_One.Views.Components
{
    public partial class BatteryView : UserControl
    {
        public BatteryView()
        {
            InitializeComponent();
        }
    }
}
