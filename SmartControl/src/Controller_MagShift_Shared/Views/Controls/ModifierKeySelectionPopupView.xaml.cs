using System.Windows.Controls;

namespace SmartControl.Controller_MagShift_Shared.Views.Controls
{
    /// <summary>
    /// The modifier-key checkboxes of a keyboard output; its DataContext is a
    /// ModifierKeySelectionPopupViewModel.
    /// </summary>
    public partial class ModifierKeySelectionPopupView : UserControl
    {
        public ModifierKeySelectionPopupView()
        {
            InitializeComponent();
        }
    }
}
