/*
 * Code-behind for a WPF user control; the constructor only loads the XAML markup, nothing more.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartControl.Controller_Wheel_One.Views
{
    public partial class ConnectWheelInstructionsPageView : UserControl
    {
        public ConnectWheelInstructionsPageView()
        {
            InitializeComponent();
        }
    }
}
