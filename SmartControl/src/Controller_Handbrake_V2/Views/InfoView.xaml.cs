/*
 * Code-behind for a WPF user control whose content comes from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using SmartControl.Controller_Handbrake_V2.ViewModels;

namespace SmartControl.Controller_Handbrake_V2.Views
{
    /// <summary>
    /// Interaction logic for InfoView.xaml
    /// </summary>
    public partial class InfoView : UserControl 
    {
        public InfoView()
        {
            // Loads the elements declared in the markup, which must happen before anything uses
            // them.
            InitializeComponent();
        }
    }
}
