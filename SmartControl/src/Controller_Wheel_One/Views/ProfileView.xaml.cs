/*
 * Code-behind for the Wheel One profile page: it raises and clears the ProfileViewModel's
 * IsPageLoaded flag as the page is loaded and unloaded, and passes the position of each left click
 * on the image to the view model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SmartControl.Controller_Wheel_One.ViewModels;

namespace SmartControl.Controller_Wheel_One.Views
{
    public partial class ProfileView : UserControl
    {
        public ProfileView()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // When the DataContext is null or of another type, the flag is left untouched; the
            // same holds for the handlers below.
            if (DataContext is ProfileViewModel viewModel) viewModel.IsPageLoaded = true;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is ProfileViewModel viewModel) viewModel.IsPageLoaded = false;
        }

        /// <summary>
        /// The point is taken relative to the wheel area, the space of the clickable inputs.
        /// </summary>
        private void OnImageMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The sender is cast to IInputElement, so the element this handler is attached to must
            // implement it.
            if (DataContext is ProfileViewModel viewModel) viewModel.HandleClickOnImage(e.GetPosition((IInputElement)sender));
        }
    }
}
