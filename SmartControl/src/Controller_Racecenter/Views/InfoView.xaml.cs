/*
 * Code-behind for a WPF user control defined by its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using SmartControl.Controller_Racecenter.ViewModels;

namespace SmartControl.Controller_Racecenter.Views
{
    /// <summary>
    /// Interaction logic for InfoView.xaml
    /// </summary>
    public partial class InfoView : UserControl 
    {
        public InfoView()
        {
            // Creates the elements declared in the markup before the control is used.
            InitializeComponent();
        }
    }
}
