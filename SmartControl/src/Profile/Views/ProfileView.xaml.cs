/*
 * Code-behind that only loads its XAML; the base type is declared there.
 */
namespace SmartControl.Profile.Views
{
    public partial class ProfileView
    {
        public ProfileView()
        {
            InitializeComponent();
        }
    }
}
