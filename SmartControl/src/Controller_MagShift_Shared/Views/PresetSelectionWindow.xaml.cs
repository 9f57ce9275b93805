using System.Windows;

namespace SmartControl.Controller_MagShift_Shared.Views
{
    /// <summary>
    /// The preset list of a MagShift or MagShift Mini; PresetSelectionWindowViewModel opens and
    /// closes it and is its DataContext.
    /// </summary>
    public partial class PresetSelectionWindow : Window
    {
        public PresetSelectionWindow()
        {
            InitializeComponent();
        }
    }
}
