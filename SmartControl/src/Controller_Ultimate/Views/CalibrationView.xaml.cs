using System.Windows.Controls;

namespace SmartControl.Controller_Ultimate.Views
{
    /// <summary>
    /// Interaction logic for CalibrationView.xaml
    /// </summary>
    public partial class CalibrationView : UserControl
    {
        /// <summary>
        /// InitializeComponent loads the view from its XAML; no further setup happens here.
        /// </summary>
        public CalibrationView()
        {
            InitializeComponent();
        }
    }
}
