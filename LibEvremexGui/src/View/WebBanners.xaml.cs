namespace LibEvremexGui.View
{
    /// <summary>
    /// Interaction logic for WebBanners.xaml
    /// </summary>
    public partial class WebBanners
    {
        public WebBanners()
        {
            // Loads the XAML layout only; this code-behind adds no behaviour.
            InitializeComponent();
        }
    }
}
