/*
 * WPF user control code-behind whose constructor only loads the XAML-declared content.
 */
using System.Windows;
using System.Windows.Controls;

namespace SmartControl.Controller_Sprint_Pedal.Views
{
    public partial class InfoView : UserControl
    {
        public InfoView()
        {
            InitializeComponent();
        }
    }
}
