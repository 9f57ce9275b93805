/*
 * Code-behind for the Racecenter controller view, which only loads its XAML through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace SmartControl.Controller_Racecenter.Views
{
    public partial class ControllerRacecenterView : UserControl
    {
        public ControllerRacecenterView()
        {
            InitializeComponent();
        }
    }
}
