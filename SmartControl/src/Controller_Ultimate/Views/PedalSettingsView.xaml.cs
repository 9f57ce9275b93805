/*
 * Code-behind for a WPF user control that adds nothing beyond InitializeComponent.
 */
using System.Windows.Controls;

namespace SmartControl.Controller_Ultimate.Views
{
    public partial class PedalSettingsView : UserControl
    {
        public PedalSettingsView()
        {
            InitializeComponent();
        }
    }
}
