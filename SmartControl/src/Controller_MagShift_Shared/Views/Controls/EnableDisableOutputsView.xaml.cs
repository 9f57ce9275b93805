using System.Windows.Controls;

namespace SmartControl.Controller_MagShift_Shared.Views.Controls
{
    /// <summary>
    /// The preset button and the disable-outputs switches; its DataContext is an
    /// EnableDisableOutputsViewModel.
    /// </summary>
    public partial class EnableDisableOutputsView : UserControl
    {
        public EnableDisableOutputsView()
        {
            InitializeComponent();
        }
    }
}
