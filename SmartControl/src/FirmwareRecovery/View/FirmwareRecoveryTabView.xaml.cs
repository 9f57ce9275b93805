/*
 * Code-behind whose base type comes from the XAML; it only loads that markup.
 */
namespace SmartControl.FirmwareRecovery.View
{
    public partial class FirmwareRecoveryTabView
    {
        public FirmwareRecoveryTabView()
        {
            InitializeComponent();
        }
    }
}
