namespace SmartControl.Views
{
    public partial class WarningDialogView
    {
        /// <summary>
        /// Only loads the XAML markup; this view has no logic of its own.
        /// </summary>
        public WarningDialogView()
        {
            InitializeComponent();
        }
    }
}
