/*
 * Code-behind that only loads the XAML markup, which also declares the base type.
 */
namespace SmartControl.Profile.Views
{
    public partial class SaveProfileToWindow
    {
        public SaveProfileToWindow()
        {
            InitializeComponent();
        }
    }
}
