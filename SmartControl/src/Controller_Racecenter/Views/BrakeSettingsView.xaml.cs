/*
 * Code-behind for the brake settings view: after InitializeComponent loads the XAML, its
 * mouse-down and key-down handlers pass the sender and event args straight to the shared
 * DeadzoneSliderHelperMethods.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace SmartControl.Controller_Racecenter.Views
{
    public partial class BrakeSettingsView : UserControl
    {
        public BrakeSettingsView()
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
