/*
 * Gives the shared MCU-boot firmware updater the DisplayDash way of entering the bootloader: a
 * reboot-into-bootloader command sent through the controller's DeviceInfoGroup.
 */
using LibEvremex.FirmwareUpdate;

namespace LibEvremex.Sim_DisplayDash.FirmwareUpdate
{
    public class DisplayDashFirmwareUpdater : McuBootFirmwareUpdaterBase
    {
        private readonly SimDisplayDashController _controller;

        public DisplayDashFirmwareUpdater(SimDisplayDashController controller) : base(controller)
        {
            _controller = controller;
        }

        public override void RebootToBootloader()
        {
            _controller.DeviceInfoGroup.RebootIntoBootloader();
        }
    }
}
