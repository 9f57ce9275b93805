/*
 * Code-behind that only loads this user control's XAML markup; it holds no logic.
 */
using System.Windows.Controls;

namespace SmartControl.Controller_Ultimate.Views
{
    public partial class ControllerUltimateView : UserControl
    {
        public ControllerUltimateView()
        {
            InitializeComponent();
        }
    }
}
