/*
 * Connects a three-pedal USB HID device to the shared profile model. Incoming position reports are
 * decoded into raw ADC readings for the throttle, brake and clutch objects. Single-command replies
 * are decoded into firmware and product numbers, profile-id chunks and per-pedal profile values,
 * all written into the active profile held by the SimProfileController. Outgoing operations
 * usually write the profile id as eight 16-bit chunks first, then delegate to each pedal, and for
 * saves finish with a device-wide save command. Calibration mode is switched only after the base
 * class accepts the matching device status.
 */
using LibEvremex.Enum;
using LibEvremex.Framework;
using LibEvremex.Interface;
using LibEvremex.Model;
using LibEvremex.Sim_Pedals_Sprint.Enum;
using NLog;
using USBInterface;

namespace LibEvremex.Sim_Pedals_Sprint
{
	public class SimPedalsSprintController : UsbLegacyDeviceBase, IDeviceUnderTest
	{
		public static readonly string DEVICE_NAME = "Sprint";
		/// <summary>
		/// Passed to the base constructor with the device name as the firmware API number this
		/// controller handles.
		/// </summary>
		private const int SUPORTED_FIRMWARE_API_NUMBER = 1;

		private SimProfileController _simProfileController;

		/// <summary>
		/// Raw readings assembled from two report bytes each in ProcessPositionData, then copied
		/// straight to the matching pedal.
		/// </summary>
		int _throttleAdcValue;
		int _brakeAdcValue;
		int _clutchAdcValue;

		public Pedal Clutch { get; }
		public Brake Brake { get; }
		public Pedal Throttle { get; }

		/// <summary>
		/// Set only by CalibrationModeOn and CalibrationModeOff after a successful status change;
		/// the test-interface calibrate command does not touch it.
		/// </summary>
		public ObservableValue<bool> IsCalibrating { get; } = new(false);

		/// <summary>
		/// Built anew on every read, so it reflects whatever ProductNumber and ProductType the
		/// latest device replies have filled in.
		/// </summary>
		public override DeviceSpec DeviceSpec => DeviceSpec.EvremexLegacy(DeviceName, (int)EProductId.Sprint, ProductNumber, ProductType);

		/// <summary>
		/// Uses a fixed vendor id and the Sprint product id; the second constructor lets callers
		/// supply both ids.
		/// </summary>
		public SimPedalsSprintController(SimProfileController simProfileController)
			: this(simProfileController, 0x30B7, (int)EProductId.Sprint)
		{
		}

		public SimPedalsSprintController(SimProfileController simProfileController, int usbVendorId, int usbProductId)
			: base(DEVICE_NAME, SUPORTED_FIRMWARE_API_NUMBER, 16, 0, 1, 2, 3, 4)
		{
			_simProfileController = simProfileController;
			UsbVendorId = usbVendorId;
			UsbProductId = usbProductId;

			// Each pedal is given the active profile's sub-profile for that pedal plus its own set
			// of command codes; the codes are passed in the same order for all three, so that
			// order must match the Pedal constructor's parameters. The brake uses the Brake
			// subclass.
			Clutch = new Pedal("Clutch", this, _simProfileController.ActiveProfile.SimPedalsSprint.ClutchProfile,
							   SimPedalsSprintCommand.HID_CMD_CLUTCH_DEADZONE_MAX,
							   SimPedalsSprintCommand.HID_CMD_CLUTCH_DEADZONE_MIN,
							   SimPedalsSprintCommand.HID_CMD_CLUTCH_PROFILE_0,
							   SimPedalsSprintCommand.HID_CMD_CLUTCH_PROFILE_20,
							   SimPedalsSprintCommand.HID_CMD_CLUTCH_PROFILE_40,
							   SimPedalsSprintCommand.HID_CMD_CLUTCH_PROFILE_60,
							   SimPedalsSprintCommand.HID_CMD_CLUTCH_PROFILE_80,
							   SimPedalsSprintCommand.HID_CMD_CLUTCH_PROFILE_100,
							   SimPedalsSprintCommand.HID_CMD_CLUTCH_SAVE,
							   SimPedalsSprintCommand.HID_CMD_CLUTCH_CALIB_MAX,
							   SimPedalsSprintCommand.HID_CMD_CLUTCH_CALIB_MIN,
							   SimPedalsSprintCommand.HID_CMD_CLUTCH_AXIS,
							   SimPedalsSprintCommand.HID_CMD_CLUTCH_DEADZONE_MIN_OFFSET,
							   SimPedalsSprintCommand.HID_CMD_CLUTCH_LOAD);

			Brake = new Brake("Brake", this, _simProfileController.ActiveProfile.SimPedalsSprint.BrakeProfile,
							   SimPedalsSprintCommand.HID_CMD_BRAKE_DEADZONE_MAX,
							   SimPedalsSprintCommand.HID_CMD_BRAKE_DEADZONE_MIN,
							   SimPedalsSprintCommand.HID_CMD_BRAKE_PROFILE_0,
							   SimPedalsSprintCommand.HID_CMD_BRAKE_PROFILE_20,
							   SimPedalsSprintCommand.HID_CMD_BRAKE_PROFILE_40,
							   SimPedalsSprintCommand.HID_CMD_BRAKE_PROFILE_60,
							   SimPedalsSprintCommand.HID_CMD_BRAKE_PROFILE_80,
							   SimPedalsSprintCommand.HID_CMD_BRAKE_PROFILE_100,
							   SimPedalsSprintCommand.HID_CMD_BRAKE_SAVE,
							   SimPedalsSprintCommand.HID_CMD_BRAKE_CALIB_MAX,
							   SimPedalsSprintCommand.HID_CMD_BRAKE_CALIB_MIN,
							   SimPedalsSprintCommand.HID_CMD_BRAKE_AXIS,
							   SimPedalsSprintCommand.HID_CMD_BRAKE_DEADZONE_MIN_OFFSET,
							   SimPedalsSprintCommand.HID_CMD_BRAKE_LOAD);

			Throttle = new Pedal("Throttle", this, _simProfileController.ActiveProfile.SimPedalsSprint.ThrottleProfile,
							   SimPedalsSprintCommand.HID_CMD_THROTTLE_DEADZONE_MAX,
							   SimPedalsSprintCommand.HID_CMD_THROTTLE_DEADZONE_MIN,
							   SimPedalsSprintCommand.HID_CMD_THROTTLE_PROFILE_0,
							   SimPedalsSprintCommand.HID_CMD_THROTTLE_PROFILE_20,
							   SimPedalsSprintCommand.HID_CMD_THROTTLE_PROFILE_40,
							   SimPedalsSprintCommand.HID_CMD_THROTTLE_PROFILE_60,
							   SimPedalsSprintCommand.HID_CMD_THROTTLE_PROFILE_80,
							   SimPedalsSprintCommand.HID_CMD_THROTTLE_PROFILE_100,
							   SimPedalsSprintCommand.HID_CMD_THROTTLE_SAVE,
							   SimPedalsSprintCommand.HID_CMD_THROTTLE_CALIB_MAX,
							   SimPedalsSprintCommand.HID_CMD_THROTTLE_CALIB_MIN,
							   SimPedalsSprintCommand.HID_CMD_THROTTLE_AXIS,
							   SimPedalsSprintCommand.HID_CMD_THROTTLE_DEADZONE_MIN_OFFSET,
							   SimPedalsSprintCommand.HID_CMD_THROTTLE_LOAD);

			// Handlers for connection changes and status changes are registered once per
			// controller instance, here in the constructor.
			IsUsbDeviceConnectedHasChanged.Subscribe((bool b) => { HandleIsUsbDeviceConnectedHasChanged(b); });
			DeviceStatusChanged.Subscribe((ESimDeviceStatus _) => { HandleDeviceStatusChanged(); });
		}

		/// <summary>
		/// Reads little-endian 16-bit pairs from bytes 1–6 and leaves byte 0 unread. For example,
		/// Data[1]=0x34 and Data[2]=0x0B give a throttle value of 0x0B34 = 2868.
		/// </summary>
		protected override void ProcessPositionData(ReportEventArgs report)
		{
			_throttleAdcValue = report.Data[1];
			_throttleAdcValue |= report.Data[2] << 8;
			_brakeAdcValue = report.Data[3];
			_brakeAdcValue |= report.Data[4] << 8;
			_clutchAdcValue = report.Data[5];
			_clutchAdcValue |= report.Data[6] << 8;

			Throttle.AdcOutputValue = _throttleAdcValue;
			Brake.AdcOutputValue = _brakeAdcValue;
			Clutch.AdcOutputValue = _clutchAdcValue;
		}

		protected override void ProcessSingleCommand(ReportEventArgs report)
		{
			// The command code is in byte 1 and the value is big-endian in bytes 2–3, which is the
			// reverse of the byte order in position reports. For example, Data[2]=0x0F and
			// Data[3]=0xFF give 0x0FFF = 4095.
			SimPedalsSprintCommand command = (SimPedalsSprintCommand)report.Data[1];
			int value = report.Data[3];//lsb
			value |= report.Data[2] << 8;

			// The switch has no default case, so unlisted commands change nothing. These include
			// throttle and clutch calibration replies; only the brake's calibration min and max
			// are stored.
			switch (command)
			{
				case SimPedalsSprintCommand.HID_CMD_VERSION_MAJOR:
					FirmwareVersionMajorNumber = value;
					break;

				case SimPedalsSprintCommand.HID_CMD_VERSION_MINOR:
					FirmwareVersionMinorNumber = value;
					break;

				case SimPedalsSprintCommand.HID_CMD_VERSION_REV:
					FirmwareVersionRevisionNumber = value;
					break;

				case SimPedalsSprintCommand.HID_CMD_PRODUCT_NUMBER:
					ProductNumber = value;
					break;

				case SimPedalsSprintCommand.HID_CMD_PRODUCT_TYPE:
					ProductType = value;
					break;

				// The profile-id cases pass the two raw bytes instead of the combined value, so
				// each byte lands in its GUID position unchanged.
				case SimPedalsSprintCommand.HID_CMD_ID_0:
					SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Zero, report.Data[2], report.Data[3]);
					break;

				case SimPedalsSprintCommand.HID_CMD_ID_1:
					SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.One, report.Data[2], report.Data[3]);
					break;

				case SimPedalsSprintCommand.HID_CMD_ID_2:
					SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Two, report.Data[2], report.Data[3]);
					break;

				case SimPedalsSprintCommand.HID_CMD_ID_3:
					SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Three, report.Data[2], report.Data[3]);
					break;

				case SimPedalsSprintCommand.HID_CMD_ID_4:
					SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Four, report.Data[2], report.Data[3]);
					break;

				case SimPedalsSprintCommand.HID_CMD_ID_5:
					SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Five, report.Data[2], report.Data[3]);
					break;

				case SimPedalsSprintCommand.HID_CMD_ID_6:
					SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Six, report.Data[2], report.Data[3]);
					break;

				case SimPedalsSprintCommand.HID_CMD_ID_7:
					SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Seven, report.Data[2], report.Data[3]);
					break;

				// Percentage fields are filled from the device's 12-bit values through the shared
				// converter.
				case SimPedalsSprintCommand.HID_CMD_THROTTLE_DEADZONE_MIN:
					Throttle.ActiveProfile.DeadzoneBottomPercentage = Converter.TwelveBitToPercentage(value);
					break;

				case SimPedalsSprintCommand.HID_CMD_THROTTLE_DEADZONE_MAX:
					// The top deadzone is stored as the distance from 100, so a conversion result
					// of 95 becomes a top deadzone of 5.
					Throttle.ActiveProfile.DeadzoneTopPercentage = (100 - Converter.TwelveBitToPercentage(value));
					break;

				case SimPedalsSprintCommand.HID_CMD_THROTTLE_PROFILE_0:
					Throttle.ActiveProfile.ZeroPercentage = Converter.TwelveBitToPercentage(value);
					break;

				case SimPedalsSprintCommand.HID_CMD_THROTTLE_PROFILE_20:
					Throttle.ActiveProfile.TwentyPercentage = Converter.TwelveBitToPercentage(value);
					break;

				case SimPedalsSprintCommand.HID_CMD_THROTTLE_PROFILE_40:
					Throttle.ActiveProfile.FourtyPercentage = Converter.TwelveBitToPercentage(value);
					break;

				case SimPedalsSprintCommand.HID_CMD_THROTTLE_PROFILE_60:
					Throttle.ActiveProfile.SixtyPercentage = Converter.TwelveBitToPercentage(value);
					break;

				case SimPedalsSprintCommand.HID_CMD_THROTTLE_PROFILE_80:
					Throttle.ActiveProfile.EightyPercentage = Converter.TwelveBitToPercentage(value);
					break;

				case SimPedalsSprintCommand.HID_CMD_THROTTLE_PROFILE_100:
					Throttle.ActiveProfile.HundredPercentage = Converter.TwelveBitToPercentage(value);
					break;

				// Calibration limits are stored as raw ADC numbers with no conversion, unlike the
				// profile fields.
				case SimPedalsSprintCommand.HID_CMD_BRAKE_CALIB_MIN:
					Brake.MinimumRawAdc = value;
					break;

				case SimPedalsSprintCommand.HID_CMD_BRAKE_CALIB_MAX:
					Brake.MaximumRawAdc = value;
					break;

				case SimPedalsSprintCommand.HID_CMD_BRAKE_DEADZONE_MIN:
					Brake.ActiveProfile.DeadzoneBottomPercentage = Converter.TwelveBitToPercentage(value);
					break;

				case SimPedalsSprintCommand.HID_CMD_BRAKE_DEADZONE_MAX:
					// For the brake, the deadzone-max reply is read as the maximum calibrated
					// force in kilograms instead of as a top deadzone. The conversion depends on
					// Brake.RAW_VALUE_IS_KILOGRAM.
					Brake.ActiveProfile.MaximumCalibratedForceInKilogram = Converter.TwelveBitToKiloGram(value, Brake.RAW_VALUE_IS_KILOGRAM);
					break;

				case SimPedalsSprintCommand.HID_CMD_BRAKE_PROFILE_0:
					Brake.ActiveProfile.ZeroPercentage = Converter.TwelveBitToPercentage(value);
					break;

				case SimPedalsSprintCommand.HID_CMD_BRAKE_PROFILE_20:
					Brake.ActiveProfile.TwentyPercentage = Converter.TwelveBitToPercentage(value);
					break;

				case SimPedalsSprintCommand.HID_CMD_BRAKE_PROFILE_40:
					Brake.ActiveProfile.FourtyPercentage = Converter.TwelveBitToPercentage(value);
					break;

				case SimPedalsSprintCommand.HID_CMD_BRAKE_PROFILE_60:
					Brake.ActiveProfile.SixtyPercentage = Converter.TwelveBitToPercentage(value);
					break;

				case SimPedalsSprintCommand.HID_CMD_BRAKE_PROFILE_80:
					Brake.ActiveProfile.EightyPercentage = Converter.TwelveBitToPercentage(value);
					break;

				case SimPedalsSprintCommand.HID_CMD_BRAKE_PROFILE_100:
					Brake.ActiveProfile.HundredPercentage = Converter.TwelveBitToPercentage(value);
					break;

				case SimPedalsSprintCommand.HID_CMD_CLUTCH_DEADZONE_MIN:
					Clutch.ActiveProfile.DeadzoneBottomPercentage = Converter.TwelveBitToPercentage(value);
					break;

				case SimPedalsSprintCommand.HID_CMD_CLUTCH_DEADZONE_MAX:
					Clutch.ActiveProfile.DeadzoneTopPercentage = (100 - Converter.TwelveBitToPercentage(value));
					break;

				case SimPedalsSprintCommand.HID_CMD_CLUTCH_PROFILE_0:
					Clutch.ActiveProfile.ZeroPercentage = Converter.TwelveBitToPercentage(value);
					break;

				case SimPedalsSprintCommand.HID_CMD_CLUTCH_PROFILE_20:
					Clutch.ActiveProfile.TwentyPercentage = Converter.TwelveBitToPercentage(value);
					break;

				case SimPedalsSprintCommand.HID_CMD_CLUTCH_PROFILE_40:
					Clutch.ActiveProfile.FourtyPercentage = Converter.TwelveBitToPercentage(value);
					break;

				case SimPedalsSprintCommand.HID_CMD_CLUTCH_PROFILE_60:
					Clutch.ActiveProfile.SixtyPercentage = Converter.TwelveBitToPercentage(value);
					break;

				case SimPedalsSprintCommand.HID_CMD_CLUTCH_PROFILE_80:
					Clutch.ActiveProfile.EightyPercentage = Converter.TwelveBitToPercentage(value);
					break;

				case SimPedalsSprintCommand.HID_CMD_CLUTCH_PROFILE_100:
					Clutch.ActiveProfile.HundredPercentage = Converter.TwelveBitToPercentage(value);
					break;
			}
		}

		/// <summary>
		/// Asks for the profile id first and then each pedal's settings. The answers come back as
		/// single-command reports and are written into the active profile by ProcessSingleCommand.
		/// </summary>
		protected override void RequestSettings()
		{
			SendCommandRequestProfileId();
			Clutch.SendUsbMessageRequestSettings();
			Brake.SendUsbMessageRequestSettings();
			Throttle.SendUsbMessageRequestSettings();
		}

		/// <summary>
		/// Pushes the loaded profile's id and pedal settings to the device but sends no device-wide
		/// save, unlike SaveLoadedProfileToEeprom. The id is taken from LoadedProfile.Id.
		/// </summary>
		public void SetLoadedProfile()
		{
			SendCommandSetProfileId(_simProfileController.LoadedProfile.Id);

			Clutch.SetLoadedProfile(_simProfileController.LoadedProfile.SimPedalsSprint.ClutchProfile);
			Brake.SetLoadedProfile(_simProfileController.LoadedProfile.SimPedalsSprint.BrakeProfile);
			Throttle.SetLoadedProfile(_simProfileController.LoadedProfile.SimPedalsSprint.ThrottleProfile);
		}

		/// <summary>
		/// Sends the id, saves each pedal, and ends with a device-wide save command with argument
		/// 0, so the pedal values are written before the device commits them.
		/// </summary>
		public void SaveLoadedProfileToEeprom()
		{
			SendCommandSetProfileId(_simProfileController.LoadedProfile.Id);

			Clutch.SaveProfileToEeprom(_simProfileController.LoadedProfile.SimPedalsSprint.ClutchProfile);
			Brake.SaveProfileToEeprom(_simProfileController.LoadedProfile.SimPedalsSprint.BrakeProfile);
			Throttle.SaveProfileToEeprom(_simProfileController.LoadedProfile.SimPedalsSprint.ThrottleProfile);

			SendCommand((int)SimPedalsSprintCommand.HID_CMD_DEVICE_SETTINGS_SAVE, 0);
		}

		/// <summary>
		/// Sends one request per two-byte chunk of the 16-byte GUID. Each reply is merged into the
		/// active profile id by SetActiveProfileGuidId.
		/// </summary>
		public void SendCommandRequestProfileId()
		{
			SendCommand((int)SimPedalsSprintCommand.HID_CMD_REQUEST_DATA, (int)SimPedalsSprintCommand.HID_CMD_ID_0);
			SendCommand((int)SimPedalsSprintCommand.HID_CMD_REQUEST_DATA, (int)SimPedalsSprintCommand.HID_CMD_ID_1);
			SendCommand((int)SimPedalsSprintCommand.HID_CMD_REQUEST_DATA, (int)SimPedalsSprintCommand.HID_CMD_ID_2);
			SendCommand((int)SimPedalsSprintCommand.HID_CMD_REQUEST_DATA, (int)SimPedalsSprintCommand.HID_CMD_ID_3);
			SendCommand((int)SimPedalsSprintCommand.HID_CMD_REQUEST_DATA, (int)SimPedalsSprintCommand.HID_CMD_ID_4);
			SendCommand((int)SimPedalsSprintCommand.HID_CMD_REQUEST_DATA, (int)SimPedalsSprintCommand.HID_CMD_ID_5);
			SendCommand((int)SimPedalsSprintCommand.HID_CMD_REQUEST_DATA, (int)SimPedalsSprintCommand.HID_CMD_ID_6);
			SendCommand((int)SimPedalsSprintCommand.HID_CMD_REQUEST_DATA, (int)SimPedalsSprintCommand.HID_CMD_ID_7);
		}

		/// <summary>
		/// Splits the 16 bytes from ToByteArray into eight big-endian chunks, where chunk i is byte
		/// 2i as the high byte and byte 2i+1 as the low byte. For example, bytes 0x12 and 0x34 are
		/// sent as 0x1234 with HID_CMD_ID_0.
		/// </summary>
		public void SendCommandSetProfileId(System.Guid profileId)
		{
			byte[] guidbytes = profileId.ToByteArray();

			for (int index = 0; index <= 7; index++)
			{
				int value = guidbytes[index * 2] << 8;
				value |= guidbytes[index * 2 + 1];
				// Adding the index to HID_CMD_ID_0 requires HID_CMD_ID_0 through HID_CMD_ID_7 to
				// be consecutive enum values.
				SendCommand((int)SimPedalsSprintCommand.HID_CMD_ID_0 + index, value);
			}
		}

		/// <summary>
		/// If the base class refuses the status change, the method returns false and sends no
		/// command. Otherwise the device is told to enable calibration and IsCalibrating becomes
		/// true.
		/// </summary>
		public bool CalibrationModeOn()
		{
			if (SetDeviceStatus(ESimDeviceStatus.CalibrationInProgress))
			{
				SendCommand((int)SimPedalsSprintCommand.HID_CMD_CALIB_ENABLE, 1);
				IsCalibrating.Update(true);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Mirrors CalibrationModeOn: the status must first return to Normal, then calibration is
		/// disabled on the device and IsCalibrating is cleared.
		/// </summary>
		public bool CalibrationModeOff()
		{
			if (SetDeviceStatus(ESimDeviceStatus.Normal))
			{
				SendCommand((int)SimPedalsSprintCommand.HID_CMD_CALIB_ENABLE, 0);
				IsCalibrating.Update(false);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Rebuilds the active profile id one chunk at a time by copying the current GUID's bytes,
		/// overwriting two of them and storing a new Guid. The id is only complete once all eight
		/// replies have arrived. The index is used as its integer value, so the enum members must
		/// map to chunk positions 0 to 7. The byte layout matches SendCommandSetProfileId.
		/// </summary>
		private void SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex index, byte msb, byte lsb)
		{
			byte[] guidbytes = _simProfileController.ActiveProfile.SimPedalsSprint.ProfileId.ToByteArray();
			guidbytes[(int)index * 2] = msb;
			guidbytes[(int)index * 2 + 1] = lsb;
			_simProfileController.ActiveProfile.SimPedalsSprint.ProfileId = new System.Guid(guidbytes);
		}

		/// <summary>
		/// These profile hooks select this device's part of a SimProfile for the base class.
		/// </summary>
		public override object GetMyProfile(SimProfile simProfile)
		{
			return simProfile.SimPedalsSprint;
		}

		/// <summary>
		/// Reads the id stored in the device sub-profile, not SimProfile.Id, which SetLoadedProfile
		/// and SaveLoadedProfileToEeprom use.
		/// </summary>
		public override System.Guid GetMyProfileId(SimProfile simProfile)
		{
			return simProfile.SimPedalsSprint.ProfileId;
		}

		public override void UpdateMyProfile(SimProfile simProfileTarget, SimProfile simProfileSource)
		{
			simProfileTarget.SimPedalsSprint = simProfileSource.SimPedalsSprint;
		}

		/// <summary>
		/// Resets throttle, brake and clutch in that order. No device-wide save command is sent
		/// afterwards.
		/// </summary>
		public override void ResetToDefaultSettings()
		{
			Throttle.SendUsbMessageSetDefaultSettings();
			Brake.SendUsbMessageSetDefaultSettings();
			Clutch.SendUsbMessageSetDefaultSettings();
		}

		/// <summary>
		/// Same sequence as SaveLoadedProfileToEeprom, but works on the given profile and sends the
		/// id stored in its SimPedalsSprint part.
		/// </summary>
		public override void SaveProfileToEeprom(SimProfile simProfile)
		{
			SendCommandSetProfileId(simProfile.SimPedalsSprint.ProfileId);

			Clutch.SaveProfileToEeprom(simProfile.SimPedalsSprint.ClutchProfile);
			Brake.SaveProfileToEeprom(simProfile.SimPedalsSprint.BrakeProfile);
			Throttle.SaveProfileToEeprom(simProfile.SimPedalsSprint.ThrottleProfile);

			SendCommand((int)SimPedalsSprintCommand.HID_CMD_DEVICE_SETTINGS_SAVE, 0);
		}
		#region IDeviceUnderTest
		/// <summary>
		/// Test accessors read live pedal state; the brake values are non-nullable while the others
		/// are nullable.
		/// </summary>
		int? IDeviceUnderTest.ThrottleAdcOutputValue => Throttle.AdcOutputValue;
		int IDeviceUnderTest.BrakeAdcOutputValue => Brake.AdcOutputValue;
		int? IDeviceUnderTest.ClutchAdcOutputValue => Clutch.AdcOutputValue;
		int? IDeviceUnderTest.ClutchDeadZoneTopPercentage => Clutch.ActiveProfile.DeadzoneTopPercentage;
		double IDeviceUnderTest.BrakeForceInKilogram => Brake.ActiveProfile.MaximumCalibratedForceInKilogram;
		int? IDeviceUnderTest.ThrottleDeadzoneTopPercentage => Throttle.ActiveProfile.DeadzoneTopPercentage;
		int? IDeviceUnderTest.ClutchDeadzoneBottomPercentage => Clutch.ActiveProfile.DeadzoneBottomPercentage;
		int? IDeviceUnderTest.BrakeDeadzoneBottemPercentage => Brake.ActiveProfile.DeadzoneBottomPercentage;
		int? IDeviceUnderTest.ThrottleDeadzoneBottemPercentage => Throttle.ActiveProfile.DeadzoneBottomPercentage;

		/// <summary>
		/// Sends the enable command directly, without calling SetDeviceStatus and without updating
		/// IsCalibrating.
		/// </summary>
		void IDeviceUnderTest.SendCommandCalibrate() => SendCommand((int)SimPedalsSprintCommand.HID_CMD_CALIB_ENABLE, 1);
		/// <summary>
		/// Sends the ADC calibration command with a fixed argument value.
		/// </summary>
		void IDeviceUnderTest.SendCommandCalibrateAdc() => SendCommand((int)SimPedalsSprintCommand.HID_CMD_CALIB_ADC, 0xBEEF);
		void IDeviceUnderTest.SendCommandClutchDeadzoneMax(int value) => Clutch.SendUsbMessageDeadzoneTop(value);
		void IDeviceUnderTest.SendCommandBrakeDeadzoneMax(int value) => Brake.SendUsbMessageDeadzoneTop(value);
		void IDeviceUnderTest.SendCommandThrottleDeadzoneMax(int value) => Throttle.SendUsbMessageDeadzoneTop(value);
		void IDeviceUnderTest.SendCommandClutchDeadzoneMin(int value) => Clutch.SendUsbMessageDeadzoneBottom(value);
		void IDeviceUnderTest.SendCommandBrakeDeadzoneMin(int value) => Brake.SendUsbMessageDeadzoneBottom(value);
		void IDeviceUnderTest.SendCommandThrottleDeadzoneMin(int value) => Throttle.SendUsbMessageDeadzoneBottom(value);

		void IDeviceUnderTest.SendCommandThrottleSave() => Throttle.SendUsbMessageSaveSettingsToEeprom();
		void IDeviceUnderTest.SendCommandBrakeSave() => Brake.SendUsbMessageSaveSettingsToEeprom();
		void IDeviceUnderTest.SendCommandClutchSave() => Clutch.SendUsbMessageSaveSettingsToEeprom();

		void IDeviceUnderTest.SendCommandThrottleLoad() => Throttle.SendUsbMessageLoadSettingsFromEeprom();
		void IDeviceUnderTest.SendCommandBrakeLoad() => Brake.SendUsbMessageLoadSettingsFromEeprom();
		void IDeviceUnderTest.SendCommandClutchLoad() => Clutch.SendUsbMessageLoadSettingsFromEeprom();

		/// <summary>
		/// Requests the three version parts; the replies set the firmware version fields in
		/// ProcessSingleCommand.
		/// </summary>
		void IDeviceUnderTest.SendCommandRequestFirmwareVersion()
		{
			SendCommand((int)SimPedalsSprintCommand.HID_CMD_REQUEST_DATA, (int)SimPedalsSprintCommand.HID_CMD_VERSION_MAJOR);
			SendCommand((int)SimPedalsSprintCommand.HID_CMD_REQUEST_DATA, (int)SimPedalsSprintCommand.HID_CMD_VERSION_MINOR);
			SendCommand((int)SimPedalsSprintCommand.HID_CMD_REQUEST_DATA, (int)SimPedalsSprintCommand.HID_CMD_VERSION_REV);
		}

		void IDeviceUnderTest.SendCommandThrottleRequestSettings() => Throttle.SendUsbMessageRequestSettings();
		void IDeviceUnderTest.SendCommandBrakeRequestSettings() => Brake.SendUsbMessageRequestSettings();
		void IDeviceUnderTest.SendCommandClutchRequestSettings() => Clutch.SendUsbMessageRequestSettings();

		void IDeviceUnderTest.SendCommandClutchSetDefaultSettings() => Clutch.SendUsbMessageSetDefaultSettings();
		void IDeviceUnderTest.SendCommandBrakeSetDefaultSettings() => Brake.SendUsbMessageSetDefaultSettings();
		void IDeviceUnderTest.SendCommandThrottleSetDefaultSettings() => Throttle.SendUsbMessageSetDefaultSettings();
		#endregion IDeviceUnderTest
	}
}
