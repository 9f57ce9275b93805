/*
 * WPF user control code-behind; its constructor just loads the XAML markup.
 */
using System.Windows.Controls;

namespace SmartControl.Controller_Ultimate.Views
{
    public partial class InfoView : UserControl
    {
        public InfoView()
        {
            this.InitializeComponent();
        }
    }
}
