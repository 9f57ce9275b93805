namespace SmartControl.Views
{
    /// <summary>
    /// The main window: its DataContext is the window view model (blur and overlay), its
    /// MainContent shows the MainViewModel through a DataTemplate.
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
