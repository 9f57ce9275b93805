/*
 * Code-behind for a WPF user control; its layout lives in the XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using SmartControl.Controller_MagShift_Shared.ViewModels;

namespace SmartControl.Controller_MagShift_Shared.Views
{
    /// <summary>
    /// Interaction logic for InfoView.xaml
    /// </summary>
    public partial class InfoView : UserControl 
    {
        public InfoView()
        {
            // Builds the markup's element tree, so it must run before any named element is used.
            InitializeComponent();
        }
    }
}
