namespace SmartControl.Profile.Views
{
    public partial class SaveProfileAsWindow
    {
        /// <summary>
        /// Code-behind whose base type is given in the XAML; only InitializeComponent runs.
        /// </summary>
        public SaveProfileAsWindow()
        {
            InitializeComponent();
        }
    }
}
