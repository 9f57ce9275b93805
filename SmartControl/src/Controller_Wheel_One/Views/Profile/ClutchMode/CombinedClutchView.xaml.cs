/*
 * Code-behind for a WPF user control; nothing here beyond loading the XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartControl.Controller_Wheel_One.Views.Profile.ClutchMode
{
    public partial class CombinedClutchView : UserControl
    {
        public CombinedClutchView()
        {
            InitializeComponent();
        }
    }
}
