/*
 * Code-behind for the pedal settings view: once InitializeComponent has built the XAML, its
 * mouse-down and key-down handlers hand the sender and event args unchanged to
 * DeadzoneSliderHelperMethods, the same helper the brake view uses.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SmartControl.Controller_Racecenter.ViewModels;

namespace SmartControl.Controller_Racecenter.Views
{
    public partial class PedalSettingsView : UserControl
    {
        public PedalSettingsView()
        {
            InitializeComponent();
        }

        private void MouseDownEventHandler(object sender, MouseButtonEventArgs e)
        {
            DeadzoneSliderHelperMethods.MouseDownEventHandler(sender, e);
        }

        private void KeyDownEventHandler(object sender, KeyEventArgs e)
        {
            DeadzoneSliderHelperMethods.KeyDownEventHandler(sender, e);
        }
    }
}
