/*
 * Code-behind for the reboot instructions page, which only loads its XAML through
 * InitializeComponent and holds no logic.
 */
using System.Windows.Controls;

namespace SmartControl.Controller_Ultimate.Views
{
    /// <summary>
    /// Interaction logic for RebootInstructionsPageView.xaml
    /// </summary>
    public partial class RebootInstructionsPageView : UserControl
    {
        public RebootInstructionsPageView()
        {
            InitializeComponent();
        }
    }
}
