/*
 * Code-behind for a WPF user control that only loads its XAML markup.
 */
using System.Windows.Controls;

namespace SmartControl.Controller_Sprint_Pedal.Views
{
    public partial class PedalSettingsView : UserControl
    {
        public PedalSettingsView()
        {
            InitializeComponent();
        }
    }
}
