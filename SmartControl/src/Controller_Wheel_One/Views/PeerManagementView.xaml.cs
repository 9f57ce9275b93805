/*
 * Code-behind for a WPF user control with no logic beyond InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartControl.Controller_Wheel_One.Views
{
    public partial class PeerManagementView : UserControl
    {
        public PeerManagementView()
        {
            InitializeComponent();
        }
    }
}
