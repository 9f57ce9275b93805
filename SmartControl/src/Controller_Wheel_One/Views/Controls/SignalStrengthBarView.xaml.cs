/*
 * Code-behind for a WPF user control whose layout comes from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartControl.Controller_Wheel_One.Views.Controls
{
    public partial class SignalStrengthBarView : UserControl
    {
        public SignalStrengthBarView()
        {
            // Builds the control's elements from the XAML markup.
            InitializeComponent();
        }
    }
}
