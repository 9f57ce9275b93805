/*
 * Code-behind for the Sprint brake settings page; it only loads the XAML.
 */
using System.Windows.Controls;

namespace SmartControl.Controller_Sprint_Pedal.Views
{
    public partial class BrakeSettingsView : UserControl
    {
        public BrakeSettingsView()
        {
            InitializeComponent();
        }
    }
}
