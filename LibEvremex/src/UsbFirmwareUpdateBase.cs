/*
 * Adds firmware-update status handling on top of the device-information base. Entering update mode
 * records whether the device was already in the bootloader. Leaving it moves the status through
 * FirmwareUpdateDone and NotConnected, then picks the bootloader, Detected or Disconnected.
 * Validation here accepts any major version at or above the supported API number.
 */
using LibEvremex.Enum;

namespace LibEvremex
{
	public abstract class UsbFirmwareUpdateBase : UsbDeviceInformationBase
	{
		#region Constants
		private const int MINIMAL_SUPPORTED_FIRMWARE_VERSION = 100090002;
		#endregion

		public bool WasBootedToBootloaderBeforeFirmwareUpdateStarted { get; private set; }

		protected UsbFirmwareUpdateBase(string deviceName, int supportedFirmwareApiNumber, int usbCommandIdRequestData, int usbCommandIdVersionMajorNumber, int usbCommandIdVersionMinor, int usbCommandIdVersionRevision, int usbCommandIdProductNumber, int usbCommandIdProductType)
			: base (deviceName, supportedFirmwareApiNumber, usbCommandIdRequestData, usbCommandIdVersionMajorNumber, usbCommandIdVersionMinor, usbCommandIdVersionRevision, usbCommandIdProductNumber, usbCommandIdProductType)
		{ 
		}

		public bool FirmwareUpdateModeOn()
		{
			// This is captured before the status changes, because once the status becomes
			// FirmwareUpdateInProgress the bootloader state can no longer be read.
			WasBootedToBootloaderBeforeFirmwareUpdateStarted = DeviceStatus == ESimDeviceStatus.BootedToBootloader;
			
			return SetDeviceStatus(ESimDeviceStatus.FirmwareUpdateInProgress);
		}

		public bool FirmwareUpdateModeOff(bool updateCompleted = true)
		{
			// The return values of these two transitions are ignored, so the method goes on even
			// if either one fails.
			SetDeviceStatus(ESimDeviceStatus.FirmwareUpdateDone);
			SetDeviceStatus(ESimDeviceStatus.NotConnected);
			// The device goes back to the bootloader only when it started there and the caller
			// reports the update as unfinished. The default updateCompleted=true skips this
			// branch.
			if (WasBootedToBootloaderBeforeFirmwareUpdateStarted && !updateCompleted)
			{
				//Jump back to boot mode, we not finished the update yet.
				return SetDeviceAsBootedToBootloader();
			}
			if (IsConnected)
			{
				//Normal disconnect. Just reconnect now.
				return SetDeviceStatus(ESimDeviceStatus.Detected);
			}
			else
			{
				// FirmwareUpdateDone is set a second time on this path, and a failure here stops
				// the method before Disconnected is set.
				if (!SetDeviceStatus(ESimDeviceStatus.FirmwareUpdateDone))
				{
					return false;
				}
				return SetDeviceStatus(ESimDeviceStatus.Disconnected);
			}
		}

		protected virtual bool ValidateFirmwareVersion()
		{
			// For example, with a supported number of 3, major 3 or 4 passes and sets Normal,
			// while major 2 sets UnsupportedFirmwareDetected and returns false.
			if (FirmwareVersionMajorNumber >= _supportedFirmwareApiNumber)
			{
				SetDeviceStatus(ESimDeviceStatus.Normal);
				return true;
			}
			else
			{
				SetDeviceStatus(ESimDeviceStatus.UnsupportedFirmwareDetected);
				return false;
			}
		} 
	}
}
