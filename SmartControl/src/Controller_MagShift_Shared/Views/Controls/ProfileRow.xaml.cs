/*
 * Code-behind for a profile row that keeps the primary and secondary output combo boxes from
 * resting on separator items.
 */
using System.Windows.Controls;
using SmartControl.Controller_MagShift_Shared.ViewModels.Controls;

namespace SmartControl.Controller_MagShift_Shared.Views.Controls
{
    public partial class ProfileRow : UserControl
    {
        public ProfileRow()
        {
            InitializeComponent();
        }

        private void PrimaryOutputComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // avoid selecting separators
            if (PrimaryOutputComboBox.SelectedItem is Separator)
            {
                // A selected index is always below Items.Count, so this steps to the next item.
                // Setting SelectedIndex raises SelectionChanged again, so consecutive separators
                // are passed over one at a time.
                PrimaryOutputComboBox.SelectedIndex += (PrimaryOutputComboBox.SelectedIndex < PrimaryOutputComboBox.Items.Count) ? 1 : -1;
            }
        }

        private void SecondaryOutputComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // avoid selecting separators
            if (SecondaryOutputComboBox.SelectedItem is Separator)
            {
                SecondaryOutputComboBox.SelectedIndex += (SecondaryOutputComboBox.SelectedIndex < SecondaryOutputComboBox.Items.Count) ? 1 : -1;
            }
        }
    }
}
