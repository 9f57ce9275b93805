using System.Windows;
using System.Windows.Controls;

namespace SmartControl.Controller_Handbrake_V2.Views
{
    /// <summary>
    /// The handbrake's profile bar and settings. Flags the view model while the page is loaded,
    /// which runs its refresh timers.
    /// </summary>
    public partial class ProfileView : UserControl
    {
        public ProfileView()
        {
            InitializeComponent();
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            if (DataContext is ViewModels.ProfileViewModel vm)
            {
                vm.IsPageLoaded = true;
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is ViewModels.ProfileViewModel vm)
            {
                vm.IsPageLoaded = false;
            }
        }
    }
}
