/*
 * Detects hardware through a HID scanner filtered to VendorId and every EProductId value, and a
 * serial port scanner. A HID arrival routes its product id to the matching device controller,
 * which gets a new USB device object; a HID removal closes that controller's connection. Serial
 * ports with VendorId are treated as bootloaders: the product id, or for the legacy bootloader an
 * id string read from the port, picks the controller that takes the port, which stays listed until
 * its identifier is reported gone. Seven of the nine controllers share one SimProfileController.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Linq;
using LibEvremex.Enum;
using LibEvremex.Interface;
using LibEvremex.Serial;
using LibEvremex.Sim_DisplayDash;
using LibEvremex.Sim_Handbrake_V2;
using LibEvremex.Sim_MagShift;
using LibEvremex.Sim_MagShift_Mini;
using LibEvremex.Sim_Pedals_Racecenter;
using LibEvremex.Sim_Pedals_Sprint;
using LibEvremex.Sim_Pedals_Ultimate;
using LibEvremex.Sim_Wheel_One;
using USBInterface;
using USBInterface.HidSharp;

namespace LibEvremex
{
	public class SimController
	{
		/// <summary>
		/// Filters both scanners and goes into every USB device object built below.
		/// </summary>
		private const ushort VendorId = 0x30B7;
		private readonly HidSharpDeviceScanner _controllerScanner;
		private readonly SerialPortScanner _serialPortScanner;
		/// <summary>
		/// Keyed by port identifier because the disconnect handler receives only that string; an
		/// entry whose key differs from it is never found.
		/// </summary>
		private readonly ConcurrentDictionary<string, IEvremexDevice> _bootloaders = new ConcurrentDictionary<string, IEvremexDevice>();

		public SimController()
		{
			BootloadedDevices = new ObservableCollection<IEvremexDevice>();

			// Built first because seven device controllers take it in their constructors.
			SimProfileController = new SimProfileController();

			SimPedalsSprint = new SimPedalsSprintController(SimProfileController);
			SimHandbrakeV2 = new SimHandbrakeV2Controller(SimProfileController);
			SimPedalsUltimate = new SimPedalsUltimateController(SimProfileController);
			SimPedalsRacecenter = new SimPedalsRacecenterController(SimProfileController);
			SimMagShift = new SimMagShiftController(SimProfileController);
			SimMagShiftMini = new SimMagShiftMiniController(SimProfileController);
			SimWheelOneDongle = new SimWheelOneDongleController(SimProfileController);
			SimWheelOneWheel = new SimWheelOneWheelController();
			SimDisplayDash = new SimDisplayDashController();

			// Bootloader ids are included in the filter, and Cast<ushort> works only if ushort is
			// EProductId's underlying type.
			var productIds = ((EProductId[])System.Enum.GetValues(typeof(EProductId))).Cast<ushort>();
			_controllerScanner = new HidSharpDeviceScanner(VendorId, productIds, 2000);
			_controllerScanner.ControllerConnected += HandleEvremexHidDeviceDetected;
			_controllerScanner.ControllerDisconnected += HandleEvremexHidDeviceDisconnected;

			// Serial events carry the port object on arrival but only an identifier string on
			// removal.
			_serialPortScanner = new SerialPortScanner(2000);
			_serialPortScanner.SerialPortConnected += HandleSerialPortDetected;
			_serialPortScanner.SerialPortDisconnected += HandleSerialPortDisconnected;
		}

		/// <summary>
		/// Devices whose bootloader currently holds a serial port; changed only by SetBootloader
		/// and the serial disconnect handler.
		/// </summary>
		public ObservableCollection<IEvremexDevice> BootloadedDevices { get; }

		public SimProfileController SimProfileController { get; }
		public SimPedalsSprintController SimPedalsSprint { get; }
		public SimHandbrakeV2Controller SimHandbrakeV2 { get; }
		public SimPedalsUltimateController SimPedalsUltimate { get; }
		public SimPedalsRacecenterController SimPedalsRacecenter { get; }
		public SimMagShiftController SimMagShift { get; }
		public SimMagShiftMiniController SimMagShiftMini { get; }
		public SimWheelOneDongleController SimWheelOneDongle { get; }
		public SimWheelOneWheelController SimWheelOneWheel { get; }
		public SimDisplayDashController SimDisplayDash { get; }

		/// <summary>
		/// Gives the port to the device's bootloader, then records it under the port identifier,
		/// replacing any earlier entry, and lists the device.
		/// </summary>
		private void SetBootloader(in Win32SerialPort port, IEvremexDevice device)
		{
			device.Bootloader.SetPort(port);
			_bootloaders[port.Identifier] = device;
			BootloadedDevices.Add(device);
		}

		private void HandleSerialPortDetected(Win32SerialPort serialPort)
		{
			// Other vendors' ports are dropped silently.
			if (serialPort.VID != VendorId)
			{
				return;
			}

			switch ((EProductId) (ushort)serialPort.PID)
			{
				case EProductId.LegacyBootloader:
					string bootloaderId;
					// Several devices share the legacy product id, so an id string is read over a
					// brief connection that is disposed before the port is handed on.
					using (var bootloader = new LegacyBootloader(SerialHelpers.Open(serialPort)))
					{
						bootloaderId = bootloader.BootloaderId;
					}
					if (string.IsNullOrEmpty(bootloaderId))
					{
						return;
					}
					try
					{
						// Several strings can map to one controller, for example both handbrake
						// strings to SimHandbrakeV2.
						switch (bootloaderId)
						{
							case "BOOTLOADER SHC    v1.00":
							case "BOOTLOADER SHC309 v1.00":
								SetBootloader(serialPort, SimHandbrakeV2);
								break;

							case "BOOTLOADER version 2.06":
							case "BOOTLOADER SPC-S G18 v1.0.0":
								SetBootloader(serialPort, SimPedalsSprint);
								break;

							case "BOOTLOADER SPC-U  v1.00":
								SetBootloader(serialPort, SimPedalsUltimate);
								break;

							case "MagShift Bootloader version 1.0.0":
							case "MagShift Bootloader version 2.0.0":
								SetBootloader(serialPort, SimMagShift);
								break;

							case "Evremex RaceCenter Bootloader version 2.0.1":
								SetBootloader(serialPort, SimPedalsRacecenter);
								break;

							case "MagShift Mini Bootloader version 2.0.0":
								SetBootloader(serialPort, SimMagShiftMini);
								break;

							// An unrecognized id is only logged, so a later removal of this port
							// is ignored.
							default:
								Console.WriteLine($"Unsupported Evremex Engineering Legacy Serial Device: {serialPort} ({bootloaderId})");
								break;
						}
					}
					catch (UnauthorizedAccessException)
					{
						// Access denial while handing the port over is logged; the id query above
						// sits outside this try.
						Console.WriteLine($"[Access Denied] Can not communicate with serial port {serialPort}");
					}
					break;

				// These bootloaders are identified by product id alone, with no id string read.
				case EProductId.OneDongleBootloader:
					SetBootloader(serialPort, SimWheelOneDongle);
					break;

				case EProductId.OneWheelBootloader:
					SetBootloader(serialPort, SimWheelOneWheel);
					break;

				case EProductId.DisplayDashBootloader:
					SetBootloader(serialPort, SimDisplayDash);
					break;

				// Other product ids, app ids included, are logged and not recorded.
				default:
					Console.WriteLine($"Unsupported Evremex Engineering Serial Device: {serialPort}");
					break;
			}
		}

		/// <summary>
		/// Unrecorded identifiers return early; removing the entry first means a repeated removal
		/// finds nothing, then the bootloader is disconnected and the device unlisted.
		/// </summary>
		private void HandleSerialPortDisconnected(string comPort)
		{
			if (!_bootloaders.TryRemove(comPort, out var bootloader))
			{
				return;
			}
			bootloader.Bootloader.Disconnect();
			BootloadedDevices.Remove(bootloader);
		}

		/// <summary>
		/// Bootloader product ids have no case here and reach the default branch, which logs them
		/// as unsupported.
		/// </summary>
		private void HandleEvremexHidDeviceDisconnected(ushort productId)
		{
			switch ((EProductId) productId)
			{
				case EProductId.Sprint:
					SimPedalsSprint.CloseConnection();
					break;
				case EProductId.HandbrakeV2:
					SimHandbrakeV2.CloseConnection();
					break;
				case EProductId.UltimatePlus:
					SimPedalsUltimate.CloseConnection();
					break;
				case EProductId.RaceCenterEdition:
					SimPedalsRacecenter.CloseConnection();
					break;
				case EProductId.MagShift:
					SimMagShift.CloseConnection();
					break;
				case EProductId.MagShiftMini:
					SimMagShiftMini.CloseConnection();
					break;
				case EProductId.OneDongleApp:
					SimWheelOneDongle.CloseConnection();
					break;
				case EProductId.OneWheelApp:
					SimWheelOneWheel.CloseConnection();
					break;
				case EProductId.DisplayDashApp:
					SimDisplayDash.CloseConnection();
					break;
				default:
					Console.WriteLine($"Unsupported Evremex product detected: 0x{productId:X4}");
					break;
			}
		}

		/// <summary>
		/// Bootloader ids do nothing here because those devices are taken up through the serial
		/// scanner; unknown ids are ignored without logging.
		/// </summary>
		private void HandleEvremexHidDeviceDetected(ushort productId)
		{
			switch ((EProductId) productId)
			{
				case EProductId.Sprint:
					OnSimPedalsSprintConnected();
					break;
				case EProductId.HandbrakeV2:
					OnSimHandbrakeV2Connected();
					break;
				case EProductId.UltimatePlus:
					OnSimPedalsUltimateConnected();
					break;
				case EProductId.RaceCenterEdition:
					OnSimPedalsRacecenterConnected();
					break;
				case EProductId.MagShift:
					OnSimMagShiftConnected();
					break;
				case EProductId.MagShiftMini:
					OnSimMagShiftMiniConnected();
					break;
				case EProductId.OneDongleApp:
					OnSimWheelOneDongleConnected();
					break;
				case EProductId.OneWheelApp:
					OnSimWheelOneWheelConnected();
					break;
				case EProductId.DisplayDashApp:
					OnDisplayDashConnected();
					break;
				case EProductId.OneDongleBootloader:
				case EProductId.OneWheelBootloader:
				case EProductId.DisplayDashBootloader:
				case EProductId.LegacyBootloader:
					break;
				default:
					break;
			}
		}

		public void StartScanning()
		{
			_controllerScanner.Start();
			_serialPortScanner.Start();
		}

		/// <summary>
		/// Stops both scanners, then closes all nine app connections; bootloader ports held in
		/// _bootloaders are not disconnected here.
		/// </summary>
		public void StopScanning()
		{
			_controllerScanner.Stop();
			_serialPortScanner.Stop();

			SimPedalsSprint.CloseConnection();
			SimHandbrakeV2.CloseConnection();
			SimPedalsUltimate.CloseConnection();
			SimPedalsRacecenter.CloseConnection();
			SimMagShift.CloseConnection();
			SimMagShiftMini.CloseConnection();
			SimWheelOneWheel.CloseConnection();
			SimWheelOneDongle.CloseConnection();
			SimDisplayDash.CloseConnection();
		}

		/// <summary>
		/// Named buffer sizes differ by product: 6 here and for the handbrake, 18 for the two
		/// controllers after it.
		/// </summary>
		private void OnSimPedalsSprintConnected()
		{
			SimPedalsSprint.SetUsbDevice(new USBDevice(VendorId, (ushort) EProductId.Sprint, bufferSize: 6));
		}

		private void OnSimHandbrakeV2Connected()
		{
			SimHandbrakeV2.SetUsbDevice(new USBDevice(VendorId, (ushort) EProductId.HandbrakeV2, bufferSize:6));
		}

		private void OnSimPedalsUltimateConnected()
		{
			SimPedalsUltimate.SetUsbDevice(new USBDevice(VendorId, (ushort) EProductId.UltimatePlus, bufferSize: 18));
		}

		private void OnSimPedalsRacecenterConnected()
		{
			SimPedalsRacecenter.SetUsbDevice(new USBDevice(VendorId, (ushort) EProductId.RaceCenterEdition, bufferSize: 18));
		}

		private void OnSimMagShiftConnected()
		{
			// The shifter controllers pass their numeric arguments positionally, not by name.
			SimMagShift.SetUsbDevice(new USBDevice(VendorId, (ushort)EProductId.MagShift, 5, 1));
		}

		private void OnSimMagShiftMiniConnected()
		{
			SimMagShiftMini.SetUsbDevice(new USBDevice(VendorId, (ushort)EProductId.MagShiftMini, 5, 1));
		}

		private void OnSimWheelOneDongleConnected()
		{
			// This and the next two methods look up a device path through UsbHelpers and wrap it
			// in a HidSharpUsbDevice instead of building a USBDevice.
			var devicePath = UsbHelpers.FindDevicePath(VendorId, (ushort) EProductId.OneDongleApp, 4, 1);
			SimWheelOneDongle.SetUsbDevice(new HidSharpUsbDevice(devicePath));
		}

		private void OnSimWheelOneWheelConnected()
		{
			var devicePath = UsbHelpers.FindDevicePath(VendorId, (ushort) EProductId.OneWheelApp, 4, 1);
			SimWheelOneWheel.SetUsbDevice(new HidSharpUsbDevice(devicePath));
		}

		private void OnDisplayDashConnected()
		{
			var devicePath = UsbHelpers.FindDevicePath(VendorId, (ushort) EProductId.DisplayDashApp, 4, 1);
			SimDisplayDash.SetUsbDevice(new HidSharpUsbDevice(devicePath));
		}
	}
}
