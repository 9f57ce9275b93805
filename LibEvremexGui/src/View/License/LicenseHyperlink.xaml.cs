using System.Windows;

namespace LibEvremexGui.View.License
{
    /// <summary>
    /// Defines a UserControl that contains a hyperlink to the full license text
    /// </summary>
    public partial class LicenseHyperlink
    {
        /// <inheritdoc/>
        public LicenseHyperlink()
        {
            InitializeComponent();
        }

        private void LicenseInfo_Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Opens the licence modally. Marking the click handled stops it bubbling further.
            new LicenseWindow().ShowDialog();
            e.Handled = true;
        }
    }
}
