using System.Windows;
using System.Windows.Controls;

namespace SmartControl.Controller_Sprint_Pedal.Views
{
    /// <summary>
    /// The profile bar and the three pedals. Flags the view model while the page is loaded, which
    /// runs its graph and profile timers.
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
