/*
 * Code-behind for a WPF user control that adds no logic beyond loading its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartControl.Controller_Wheel_One.Views
{
    public partial class ControllerWheelOneView : UserControl
    {
        public ControllerWheelOneView()
        {
            InitializeComponent();
        }
    }
}
