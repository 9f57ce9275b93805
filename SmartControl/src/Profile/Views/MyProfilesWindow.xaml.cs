/*
 * Code-behind whose base type comes from the XAML; it only loads that markup.
 */
namespace SmartControl.Profile.Views
{
    public partial class MyProfilesWindow
    {
        public MyProfilesWindow()
        {
            InitializeComponent();
        }
    }
}
