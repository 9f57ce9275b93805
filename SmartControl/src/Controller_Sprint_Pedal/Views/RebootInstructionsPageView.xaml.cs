/*
 * Code-behind for a user control with no logic beyond loading its XAML layout.
 */
using System.Windows.Controls;

namespace SmartControl.Controller_Sprint_Pedal.Views
{
    public partial class RebootInstructionsPageView : UserControl
    {
        public RebootInstructionsPageView()
        {
            InitializeComponent();
        }
    }
}
