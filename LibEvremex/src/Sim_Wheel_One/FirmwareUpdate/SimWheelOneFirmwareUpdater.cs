/*
 * Adapts the MCU boot firmware updater to this wheel: rebooting into the bootloader goes through
 * the controller's generic device interface.
 */
using LibEvremex.FirmwareUpdate;

namespace LibEvremex.Sim_Wheel_One.FirmwareUpdate
{
	public class SimWheelOneFirmwareUpdater : McuBootFirmwareUpdaterBase
	{
		private readonly SimWheelOneControllerBase _controller;

		public SimWheelOneFirmwareUpdater(SimWheelOneControllerBase controller) : base(controller)
		{
			_controller = controller;
		}

		public override void RebootToBootloader() => _controller.DeviceGenericInterface.RebootToBootloader();
	}
}
