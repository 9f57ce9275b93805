/*
 * Code-behind for the MagShift Mini profile page. It tells the bound ProfileViewModel whether the
 * page is on screen by setting IsPageLoaded to true on load and false on unload.
 */
using System.Windows;
using System.Windows.Controls;
using SmartControl.Controller_MagShift_Mini.ViewModels;

namespace SmartControl.Controller_MagShift_Mini.Views
{
    /// <summary>
    /// Interaction logic for ProfileView.xaml
    /// </summary>
    public partial class ProfileView : UserControl
    {
        public ProfileView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null DataContext casts to null and is skipped, so a load before binding changes
        /// nothing. A DataContext of any other type makes the cast throw.
        /// </summary>
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            var profileViewModel = (ProfileViewModel) this.DataContext;
            if (profileViewModel != null)
            {
                profileViewModel.IsPageLoaded = true;
            }
        }

        /// <summary>
        /// Mirrors OnLoad. WPF can raise Loaded and Unloaded several times as the control enters
        /// and leaves the visual tree, so the flag follows each change.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            var profileViewModel = (ProfileViewModel) this.DataContext;
            if (profileViewModel != null)
            {
                profileViewModel.IsPageLoaded = false;
            }
        }
    }
}
