/*
 * Code-behind that reports to the profile view model whether the page is currently shown, by
 * setting its IsPageLoaded flag on load and clearing it on unload.
 */
using System.Windows;
using System.Windows.Controls;
using SmartControl.Controller_MagShift.ViewModels;

namespace SmartControl.Controller_MagShift.Views
{
	public partial class ProfileView : UserControl
	{
		#region Constructor

		public ProfileView()
		{
			InitializeComponent();
		}
		#endregion

		#region Private methods

		private void OnLoad(object sender, RoutedEventArgs e)
		{
			// The DataContext is cast to ProfileViewModel, and a null context is skipped so the
			// flag is only set when a view model is attached.
			ProfileViewModel viewModel = (ProfileViewModel)DataContext;
			if (viewModel != null)
			{
				viewModel.IsPageLoaded = true;
			}
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			// Clears the same flag set in OnLoad, so the view model can tell when the page has
			// left the screen.
			ProfileViewModel viewModel = (ProfileViewModel)DataContext;
			if (viewModel != null)
			{
				viewModel.IsPageLoaded = false;
			}
		}
		#endregion
	}
}
