/*
 * Code-behind for a WPF user control whose constructor only loads the XAML markup it is built
 * from.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartControl.Controller_Wheel_One.Views.Profile
{
    public partial class DigitalInputConfigurationView : UserControl
    {
        public DigitalInputConfigurationView()
        {
            InitializeComponent();
        }
    }
}
