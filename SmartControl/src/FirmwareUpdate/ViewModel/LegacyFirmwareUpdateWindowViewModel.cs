using System.Windows.Controls;
using LibEvremex;
using LibEvremex.FirmwareUpdate;

namespace SmartControl.FirmwareUpdate.ViewModel
{
    /// <summary>
    /// The wizard for legacy devices that cannot reboot into their bootloader on request: while
    /// the bootloader is awaited, a page of type TRebootPage tells the user how to reboot the
    /// device by hand.
    /// </summary>
    public class LegacyFirmwareUpdateWindowViewModel<TRebootPage> : GenericFirmwareUpdateWindowViewModel
        where TRebootPage : UserControl, new()
    {
        public LegacyFirmwareUpdateWindowViewModel(UsbDeviceInformationBase device)
            : base(device, new LegacyFirmwareUpdater(device)) { }

        /// <summary>
        /// Polls for the bootloader as the generic wizard does, but shows the reboot instructions
        /// instead of the waiting page.
        /// </summary>
        protected override void ShowWaitingForBootloaderPage(EFirmwareUpdateStep onSuccess, EFirmwareUpdateStep onError)
        {
            base.ShowWaitingForBootloaderPage(onSuccess, onError);
            this.ChangePage<TRebootPage>();
        }
    }
}
