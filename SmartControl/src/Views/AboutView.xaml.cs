namespace SmartControl.Views
{
    public partial class AboutView
    {
        /// <summary>
        /// Only loads the XAML markup; this view has no logic of its own.
        /// </summary>
        public AboutView()
        {
            InitializeComponent();
        }
    }
}
