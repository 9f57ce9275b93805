/*
 * Code-behind for a WPF user control that holds no logic and only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartControl.Controller_Wheel_One.Views.Profile.ClutchMode
{
    public partial class RegularClutchView : UserControl
    {
        public RegularClutchView()
        {
            InitializeComponent();
        }
    }
}
