/*
 * Code-behind for the brake settings view: it loads its XAML and hands slider mouse-down and
 * key-down events to DeadzoneSliderHelperMethods.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace SmartControl.Controller_Ultimate.Views
{
    /// <summary>
    /// Interaction logic for BrakeSettingsView.xaml
    /// </summary>
    public partial class BrakeSettingsView : UserControl
    {
        public BrakeSettingsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Adds no logic of its own and passes the sender and event arguments on unchanged.
        /// </summary>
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
