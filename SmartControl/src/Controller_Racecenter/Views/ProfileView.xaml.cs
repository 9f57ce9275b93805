/*
 * Code-behind that tells the Racecenter profile view model whether its page is on screen, setting
 * IsPageLoaded to true on load and false on unload.
 */
using System.Windows;

namespace SmartControl.Controller_Racecenter.Views
{
    public partial class ProfileView
    {
        public ProfileView()
        {
            InitializeComponent();
        }
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // The direct cast throws if DataContext holds another type; the null check only covers
            // an unset DataContext.
            var vm = (ViewModels.ProfileViewModel)this.DataContext;
            if (vm != null)
            {
                vm.IsPageLoaded = true;
            }
        }
        
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            var vm = (ViewModels.ProfileViewModel)this.DataContext;
            if (vm != null)
            {
                vm.IsPageLoaded = false;
            }
        }
    }
}
