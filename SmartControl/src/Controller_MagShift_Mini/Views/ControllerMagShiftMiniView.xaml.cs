/*
 * Code-behind for the MagShift Mini device view, which only loads its XAML-defined UI.
 */
using System.Windows.Controls;

namespace SmartControl.Controller_MagShift_Mini.Views
{
    /// <summary>
    /// Interaction logic for ControllerMagShiftMiniView.xaml
    /// </summary>
    public partial class ControllerMagShiftMiniView : UserControl
    {
        public ControllerMagShiftMiniView()
        {
            InitializeComponent();
        }
    }
}
