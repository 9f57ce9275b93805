/*
 * Code-behind of the DisplayDash tab view; it only loads the content its XAML defines.
 */
using System.Windows.Controls;

namespace SmartControl.Controller_DisplayDash.Views
{
    public partial class ControllerDisplayDashView : UserControl
    {
        public ControllerDisplayDashView()
        {
            InitializeComponent();
        }
    }
}
