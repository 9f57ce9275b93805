/*
 * Code-behind for a WPF user control that only loads its XAML markup; it adds no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartControl.Controller_Wheel_One.Views.Profile
{
    public partial class ClutchConfigurationView : UserControl
    {
        public ClutchConfigurationView()
        {
            InitializeComponent();
        }
    }
}
