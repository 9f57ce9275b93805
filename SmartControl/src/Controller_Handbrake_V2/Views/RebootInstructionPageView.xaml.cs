using System.Windows.Controls;

namespace SmartControl.Controller_Handbrake_V2.Views
{
    /// <summary>
    /// The firmware update shows this page while the handbrake must be rebooted into its
    /// bootloader by hand.
    /// </summary>
    public partial class RebootInstructionPageView : UserControl
    {
        public RebootInstructionPageView()
        {
            InitializeComponent();
        }
    }
}
