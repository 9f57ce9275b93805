namespace LibEvremexGui.View.License
{
    /// <summary>
    /// Interaction logic for LicenseWindow.xaml
    /// </summary>
    public partial class LicenseWindow
    {
        /// <inheritdoc/>
        public LicenseWindow() => InitializeComponent();
    }
}
