/*
 * Turns the device's incoming HID reports into state and builds its outgoing command reports.
 * HandleData switches on byte 0. Gamepad input becomes a 128-bit button array. Raw input and
 * input-settings reports go to the subclass. Command-list responses carry (id, 16-bit value) pairs
 * that update firmware version, product data, profile ID pieces, output state, the raw-input flag
 * and device status. Outgoing commands are written into 64-byte buffers as report ID, report type,
 * pair count, then pairs, and passed to the base SendCommand(byte[]). A response releases the base
 * class's transmit semaphore when a reply was pending.
 */
using System;
using System.IO;
using System.Collections;
using USBInterface;
using NLog;
using LibEvremex;
using LibEvremex.Enum;
using LibEvremex.Framework;
using LibEvremex.Service;
using LibEvremex.Sim_MagShift_Shared.Enum;
using LibEvremex.HID_Shared;
using LibEvremex.HID_Shared.Enum;
using LibEvremex.DB_Shared.Contract.Service;

namespace LibEvremex.Sim_MagShift_Shared
{
	public abstract class SimMagShiftControllerBase : UsbFirmwareUpdateBase
	{
		/// <summary>
		/// Every outgoing buffer has this length. Bytes that are not written stay zero.
		/// </summary>
		protected const int SIM_MAGSHIFT_USB_HID_REPORT_SIZE = 64;

		// HID Report structure
		protected const int HID_REPORT_ID_OFFSET = 0x00;
		protected const int HID_REPORT_TYPE_OFFSET = 0x01;

		/// <summary>
		/// The gamepad payload starts right after the report ID byte. Its 16 bytes give 16 × 8 =
		/// 128 bits, matching NUMBER_OF_BUTTONS.
		/// </summary>
		protected const int HID_GAMEPAD_INPUT_REPORT_PAYLOAD_OFFSET = 0x01;
		protected const int HID_GAMEPAD_INPUT_REPORT_PAYLOAD_SIZE = 16;

		protected const int HID_SINGLE_COMMAND_REPORT_PAYLOAD_SIZE = 2;

		protected const int HID_RAW_INPUT_REPORT_DATA_OFFSET = 0x01;

		/// <summary>
		/// Byte 1 of a response holds the report type and the payload starts at byte 2. That is why
		/// the response handler seeks to this offset minus one to read the type.
		/// </summary>
		protected const int HID_GENERIC_INTERFACE_RESPONSE_REPORT_PAYLOAD_OFFSET = 0x02;

		// Update functionalities.
		private const int SUPPORTED_FIRMWARE_API_NUMBER = 1;

		protected const int NUMBER_OF_BUTTONS = 128;

		/// <summary>
		/// These values are written as the pair count in a command list: one pair for single
		/// commands, eight for the profile ID messages.
		/// </summary>
		protected const byte PAYLOAD_SIZE_OF_ONE = 1;
		protected const byte PAYLOAD_SIZE_OF_EIGHT = 8;
		protected const UInt16 NO_DATA = 0;

		protected SimProfileController _simProfileController;
		/// <summary>
		/// This starts as 128 false bits. Each gamepad report replaces the array instead of
		/// changing it in place.
		/// </summary>
		private BitArray _buttons = new BitArray(NUMBER_OF_BUTTONS);

		private bool _isRawInputEnabled;
		private EDeviceStatus _deviceStatus;
		private EOutputState _outputState;

		public readonly Framework.EventWrapper<object> ButtonsStateChanged;
		public readonly Framework.EventWrapper<object> RawInputsStateChanged;
		public readonly Framework.EventWrapper<object> RawInputEnabledChanged;
		public readonly Framework.EventWrapper<object> OutputStateChanged;
		public readonly Framework.EventWrapper<object> SimDeviceStatusChanged;

		/// <summary>
		/// This setter and the two below it raise their event only when the new value differs from
		/// the stored one.
		/// </summary>
		public bool IsRawInputEnabled
		{
			get
			{
				return _isRawInputEnabled;
			}
			protected set
			{
				if (_isRawInputEnabled != value)
				{
					_isRawInputEnabled = value;
					RawInputEnabledChanged.Raise(new object());
				}
			}
		}
		public EOutputState OutputState
		{
			get
			{
				return _outputState;
			}
			protected set
			{
				if (_outputState != value)
				{
					_outputState = value;
					OutputStateChanged.Raise(new object());
				}
			}
		}
		public EDeviceStatus SimDeviceStatus
		{
			get
			{
				return _deviceStatus;
			}
			protected set
			{
				if (_deviceStatus != value)
				{
					_deviceStatus = value;
					SimDeviceStatusChanged.Raise(new object());
				}
			}
		}

		protected SimMagShiftControllerInstrumentation<SimMagShiftControllerBase> _instrumentation = new SimMagShiftControllerInstrumentation<SimMagShiftControllerBase>();

		/// <summary>
		/// After setting the USB IDs and creating the event wrappers, the constructor subscribes to
		/// three base-class events. Connection changes go to HandleIsUsbDeviceConnectedHasChanged,
		/// device status changes to HandleDeviceStatusChanged, and firmware major number changes to
		/// ValidateFirmwareVersion.
		/// </summary>
		public SimMagShiftControllerBase(string deviceName, int usbVendorId, int usbProductId, int supportedFirmwareApiNumber, Int32 usbCommandIdRequestData, Int32 usbCommandIdVersionMajorNumber, Int32 usbCommandIdVersionMinor, Int32 usbCommandIdVersionRevision, Int32 usbCommandIdProductNumber, Int32 usbCommandIdProductType) : 
			base(deviceName, supportedFirmwareApiNumber, usbCommandIdRequestData, usbCommandIdVersionMajorNumber, usbCommandIdVersionMinor, usbCommandIdVersionRevision, usbCommandIdProductNumber, usbCommandIdProductType)
		{
			UsbVendorId = usbVendorId;
			UsbProductId = usbProductId;

			ButtonsStateChanged = new Framework.EventWrapper<object>();
			RawInputsStateChanged = new Framework.EventWrapper<object>();
			RawInputEnabledChanged = new Framework.EventWrapper<object>();
			OutputStateChanged = new Framework.EventWrapper<object>();
			SimDeviceStatusChanged = new Framework.EventWrapper<object>();

			IsUsbDeviceConnectedHasChanged.Subscribe(HandleIsUsbDeviceConnectedHasChanged);
			// The lambdas discard the event argument because the handlers take none.
			DeviceStatusChanged.Subscribe(x => {
				HandleDeviceStatusChanged();
			});
			FirmwareVersionMajorNumberChanged.Subscribe(x => {
				ValidateFirmwareVersion();
			});
		}

		public BitArray Buttons
		{
			get
			{
				return _buttons;
			}
			private set
			{
				// BitArray has no value equality, so this compares references. Each gamepad report
				// assigns a new array, so the event fires for every such report even when no bit
				// changed.
				if (_buttons != value)
				{
					_buttons = value;
					ButtonsStateChanged.Raise(new object());
				}
			}
		}

		/// <summary>
		/// The report is dispatched on its first byte. Report IDs not listed here are ignored.
		/// </summary>
		protected override void HandleData(object s, ReportEventArgs report)
		{
			using (MemoryStream dataStream = new MemoryStream(report.Data))
			{
				using (BinaryReader reader = new BinaryReader(dataStream))
				{
					reader.BaseStream.Position = 0x00;

					switch ((EReportId)reader.ReadByte())
					{
						case EReportId.GamepadInput:
							ProcessButtonInputReport(report);
							break;
						case EReportId.GenericInterfaceResponse:
							ProcessGenericInterfaceResponseReport(report);
							break;
						case EReportId.RawInput:
							ProcessRawInputReport(report);
							break;
						default:
							break;
					}
				}
			}
		}

		protected abstract void ProcessRawInputReport(ReportEventArgs report);

		protected void ProcessButtonInputReport(ReportEventArgs report)
		{
			try
			{
				using (MemoryStream dataStream = new MemoryStream(report.Data))
				{
					using (BinaryReader reader = new BinaryReader(dataStream))
					{
						reader.BaseStream.Position = HID_GAMEPAD_INPUT_REPORT_PAYLOAD_OFFSET;
						// BitArray stores bits least significant first. So payload byte j, bit i,
						// becomes button j*8+i. For example, 0x05 in the first payload byte sets
						// buttons 0 and 2. A shorter report yields fewer bytes and a shorter
						// array. Exceptions are swallowed, leaving Buttons unchanged.
						Buttons = new BitArray(reader.ReadBytes(HID_GAMEPAD_INPUT_REPORT_PAYLOAD_SIZE));
					}
				}
			}
			catch (Exception)
			{
			}
		}

		public abstract void SetLoadedProfile();

		protected void ProcessGenericInterfaceResponseReport(ReportEventArgs report)
		{
			try
			{
				using (MemoryStream dataStream = new MemoryStream(report.Data))
				{
					using (BinaryReaderBigEndian reader = new BinaryReaderBigEndian(dataStream))
					{
						// This seeks to byte 1, the report type. Each case then reopens the data
						// and reads its own payload.
						reader.BaseStreamPosition = HID_GENERIC_INTERFACE_RESPONSE_REPORT_PAYLOAD_OFFSET - 0x01;

						byte? reportType = reader.ReadByte();

						// The big-endian reader signals a failed read with null. That is turned
						// into an exception, which the catch below swallows.
						if (!reportType.HasValue)
						{
							throw new Exception("Faild to read the report type.");
						}
							
						switch ((EReportType)reportType)
						{
							case EReportType.COMMAND_LIST:
								ProcessCommandListReport(report);
								break;
							case EReportType.MAGSHIFT_INPUT_SETTINGS:
								ProcessInputSettingsReport(report);
								break;
							default:
								break;
						}
					}
				}

				// The semaphore is released only once per pending request, because the flag is
				// cleared, so an unsolicited response does not release it again. An exception
				// earlier in the try block skips the release.
				if (_responsePending)
				{
					_hidTransmitDataSemaphore.Release();
					_responsePending = false;
				}
			}
			catch (Exception)
			{
			}
		}

		protected abstract void ProcessInputSettingsReport(ReportEventArgs report);

		private void ProcessCommandListReport(ReportEventArgs report)
		{
			try
			{
				using (MemoryStream dataStream = new MemoryStream(report.Data))
				{
					using (BinaryReaderBigEndian reader = new BinaryReaderBigEndian(dataStream))
					{
						// Byte 2 holds the pair count. Each pair that follows is a 1-byte command
						// ID and a 2-byte big-endian value. For example, 02 A 00 03 B 01 00
						// applies A=3, then B=256.
						reader.BaseStreamPosition = HID_GENERIC_INTERFACE_RESPONSE_REPORT_PAYLOAD_OFFSET;

						byte noOfCommandsInMessage;
						byte? commandId;
						ushort? commandValue;
						ushort transmittedProfileIdHashCode;

						byte? noOfCommandsInMessageNullChecker = reader.ReadByte();

						if (!noOfCommandsInMessageNullChecker.HasValue)
						{
							throw new Exception("Failed to read the command list size.");
						}

						noOfCommandsInMessage = (byte)noOfCommandsInMessageNullChecker;

						// The device supplies the count. Pairs are applied in order. If a read
						// fails, the loop stops and is logged, but the pairs already applied stay
						// in effect.
						for (int i = 0; i < noOfCommandsInMessage; ++i)
						{
							commandId = reader.ReadByte();

							if (!commandId.HasValue)
							{
								throw new Exception("Failed to read the command ID.");
							}

							commandValue = reader.ReadUInt16();

							if (!commandValue.HasValue)
							{
								throw new Exception($"Failed to read value from message with command ID: {(byte)commandId}.");
							}

							// Command IDs with an empty case, and unknown IDs, are read but have
							// no effect.
							switch ((ESimMagShiftCommand)commandId)
							{
								case ESimMagShiftCommand.HID_CMD_FILTER_TYPE_0:
									break;
								case ESimMagShiftCommand.HID_CMD_FILTER_TYPE_1:
									break;
								case ESimMagShiftCommand.HID_CMD_FILTER_TYPE_2:
									break;
								case ESimMagShiftCommand.HID_CMD_REQUEST_DATA:
									break;
								case ESimMagShiftCommand.HID_CMD_RESET:
									break;
								case ESimMagShiftCommand.HID_CMD_RESET_ERROR_QUEUE:
									break;
								case ESimMagShiftCommand.HID_CMD_START_BOOTLOADER:
									break;
								case ESimMagShiftCommand.HID_CMD_VERSION_MAJOR:
									FirmwareVersionMajorNumber = (int)commandValue;
									break;
								case ESimMagShiftCommand.HID_CMD_VERSION_MINOR:
									FirmwareVersionMinorNumber = (int)commandValue;
									break;
								case ESimMagShiftCommand.HID_CMD_VERSION_REV:
									FirmwareVersionRevisionNumber = (int)commandValue;
									break;
								case ESimMagShiftCommand.HID_CMD_PRODUCT_NUMBER:
									ProductNumber = (int)commandValue;
									break;
								case ESimMagShiftCommand.HID_CMD_PRODUCT_TYPE:
									ProductType = (int)commandValue;
									break;
								// The eight ID pieces, ID_0 to ID_7, each hold 16 bits, 128 bits
								// in total. Each piece is handed to the subclass with its index so
								// it can assemble them.
								case ESimMagShiftCommand.HID_CMD_ID_0:
									transmittedProfileIdHashCode = (ushort)commandValue;
									SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Zero, transmittedProfileIdHashCode);
									break;
								case ESimMagShiftCommand.HID_CMD_ID_1:
									transmittedProfileIdHashCode = (ushort)commandValue;
									SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.One, transmittedProfileIdHashCode);
									break;
								case ESimMagShiftCommand.HID_CMD_ID_2:
									transmittedProfileIdHashCode = (ushort)commandValue;
									SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Two, transmittedProfileIdHashCode);
									break;
								case ESimMagShiftCommand.HID_CMD_ID_3:
									transmittedProfileIdHashCode = (ushort)commandValue;
									SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Three, transmittedProfileIdHashCode);
									break;
								case ESimMagShiftCommand.HID_CMD_ID_4:
									transmittedProfileIdHashCode = (ushort)commandValue;
									SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Four, transmittedProfileIdHashCode);
									break;
								case ESimMagShiftCommand.HID_CMD_ID_5:
									transmittedProfileIdHashCode = (ushort)commandValue;
									SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Five, transmittedProfileIdHashCode);
									break;
								case ESimMagShiftCommand.HID_CMD_ID_6:
									transmittedProfileIdHashCode = (ushort)commandValue;
									SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Six, transmittedProfileIdHashCode);
									break;
								case ESimMagShiftCommand.HID_CMD_ID_7:
									transmittedProfileIdHashCode = (ushort)commandValue;
									SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Seven, transmittedProfileIdHashCode);
									break;
								case ESimMagShiftCommand.HID_CMD_OUTPUT_DISABLED:
									// The raw value is cast directly, with no range check.
									OutputState = (EOutputState)commandValue;
									break;
								case ESimMagShiftCommand.HID_CMD_RAW_INPUT_REPORT_ENABLED:
									// Any nonzero value means enabled.
									IsRawInputEnabled = Convert.ToBoolean(commandValue);
									break;
								case ESimMagShiftCommand.HID_CMD_DEVICE_STATUS:
									// This sets the base class's DeviceStatus, not
									// SimDeviceStatus.
									DeviceStatus = (ESimDeviceStatus)commandValue;
									break;
								default:
									break;
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				_instrumentation.ExceptionOccurredWhileProcessingCommandListReport(e);
			}
		}

		protected abstract void SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex index, ushort value);

		public void SendCommandSaveSettingsToEeprom()
		{
			SendCommand(ESimMagShiftCommand.HID_CMD_SETTINGS_SAVE, NO_DATA);
		}

		/// <summary>
		/// The buffer layout is: [0] report ID, [1] COMMAND_LIST, [2] count 1, [3] command ID,
		/// [4..5] value big-endian, and the rest zero. For example, value 0x0014 becomes bytes 00
		/// 14. If a write fails, nothing is sent and the failure is logged through instrumentation.
		/// </summary>
		protected void SendCommand(ESimMagShiftCommand simMagShiftCommand, UInt16 value)
		{
			try
			{
				byte[] preparedData = new byte[SIM_MAGSHIFT_USB_HID_REPORT_SIZE];

				using (MemoryStream dataStream = new MemoryStream(preparedData))
				{
					using(BinaryWriterBigEndian writer = new BinaryWriterBigEndian(dataStream))
					{
						writer.BaseStreamPosition = 0x00;
						
						if(!writer.Write((byte)EReportId.GenericInterfaceCommand).HasValue)
						{
							throw new Exception("Failed to write the report id.");
						}

						if(!writer.Write((byte)EReportType.COMMAND_LIST).HasValue)
						{
							throw new Exception("Failed to write the report type.");
						}

						if(!writer.Write(PAYLOAD_SIZE_OF_ONE).HasValue)
						{
							throw new Exception("Failed to write the report size.");
						}

						if(!writer.Write((byte)simMagShiftCommand).HasValue)
						{
							throw new Exception("Failed to write the command id.");
						}

						if(!writer.Write(value).HasValue)
						{
							throw new Exception("Failed to write the value.");
						}
					}
				}

				// The full 64-byte buffer goes to the base class's byte-array overload.
				SendCommand(preparedData);
			}
			catch (Exception e)
			{
				_instrumentation.ExceptionOccurredWhileSendingCommand(e, simMagShiftCommand, value);
			}
		}

		/// <summary>
		/// This sends eight REQUEST_DATA pairs whose values name HID_CMD_ID_0 to ID_7. That takes 3
		/// + 8×3 = 27 bytes of the 64. The replies come back as command-list pairs and feed
		/// SetActiveProfileGuidId.
		/// </summary>
		public void SendCommandRequestProfileId()
		{
			try
			{
				byte[] preparedData = new byte[SIM_MAGSHIFT_USB_HID_REPORT_SIZE];

				using (MemoryStream dataStream = new MemoryStream(preparedData))
				{
					using (BinaryWriterBigEndian writer = new BinaryWriterBigEndian(dataStream))
					{
						writer.BaseStreamPosition = 0x00;

						if (!writer.Write((byte)EReportId.GenericInterfaceCommand).HasValue)
						{
							throw new Exception("Failed to write the report id.");
						}

						if (!writer.Write((byte)EReportType.COMMAND_LIST).HasValue)
						{
							throw new Exception("Failed to write the report type.");
						}

						if (!writer.Write(PAYLOAD_SIZE_OF_EIGHT).HasValue)
						{
							throw new Exception("Failed to set the report size.");
						}

						for (int i = 0; i < PAYLOAD_SIZE_OF_EIGHT; ++i)
						{
							if (!writer.Write((byte)ESimMagShiftCommand.HID_CMD_REQUEST_DATA).HasValue)
							{
								throw new Exception("Failed to write the command id.");
							}

							// This relies on ID_0 to ID_7 being consecutive enum values.
							int commandId = (int)ESimMagShiftCommand.HID_CMD_ID_0 + i;

							if (!writer.Write((ushort)commandId).HasValue)
							{
								throw new Exception("Failed to write the value.");
							}
						}
					}
				}

				SendCommand(preparedData);
			}
			catch (Exception e)
			{
				_instrumentation.ExceptionOccuredWhileRequestingProfileId(e);
			}
		}

		/// <summary>
		/// The 16 bytes of Guid.ToByteArray are split into eight ushorts. Pair i carries byte 2i as
		/// the high byte and byte 2i+1 as the low byte. For example, bytes 12 34 become 0x1234
		/// under HID_CMD_ID_0. ToByteArray stores the first three Guid fields little-endian, so the
		/// order follows that array and not the string form.
		/// </summary>
		public void SendCommandSetProfileId(Guid profileId)
		{
			try
			{
				byte[] preparedData = new byte[SIM_MAGSHIFT_USB_HID_REPORT_SIZE];

				using (MemoryStream dataStream = new MemoryStream(preparedData))
				{
					using (BinaryWriterBigEndian writer = new BinaryWriterBigEndian(dataStream))
					{
						writer.BaseStreamPosition = 0x00;

						if (!writer.Write((byte)EReportId.GenericInterfaceCommand).HasValue)
						{
							throw new Exception("Failed to write the report id.");
						}

						if (!writer.Write((byte)EReportType.COMMAND_LIST).HasValue)
						{
							throw new Exception("Failed to write the report type.");
						}

						if (!writer.Write(PAYLOAD_SIZE_OF_EIGHT).HasValue)
						{
							throw new Exception("Failed to set the report size.");
						}

						byte[] byteArray = profileId.ToByteArray();

						for (int i = 0; i < PAYLOAD_SIZE_OF_EIGHT; ++i)
						{
							int commandId = (int)ESimMagShiftCommand.HID_CMD_ID_0 + i;

							if (!writer.Write((byte)commandId).HasValue)
							{
								throw new Exception("Failed to write the command id.");
							}

							// The result of the shift and OR fits in 16 bits, so the ushort cast
							// loses nothing.
							int profileIdValue = (byteArray[i * 2] << 8);
							profileIdValue |= byteArray[(i * 2) + 1];

							if (!writer.Write((ushort)profileIdValue).HasValue)
							{
								throw new Exception("Failed to write the value.");
							}
						}
					}
				}

				SendCommand(preparedData);
			}
			catch (Exception e)
			{
				_instrumentation.ExceptionOccuredWhileSettingProfileId(e, profileId);
			}
		}

		/// <summary>
		/// This builds a different layout from the command-list messages. It uses a plain
		/// little-endian BinaryWriter with no per-write checks. Byte 1 holds
		/// HID_GAMEPAD_INPUT_REPORT_PAYLOAD_SIZE (16), then the input ID, the secondary function
		/// fields, and the five fields of each input configuration in the order primary then
		/// secondary. InputDeviceValue and PulseDuration each take two bytes. Any exception is
		/// logged and nothing is sent.
		/// </summary>
		public void SendCommandSetInputSettings(Settings settings)
		{
			try
			{
				var preparedData = new byte[SIM_MAGSHIFT_USB_HID_REPORT_SIZE];

				using (var dataStream = new MemoryStream(preparedData))
				{
					using (var writer = new BinaryWriter(dataStream))
					{
						writer.BaseStream.Position = 0x00;

						writer.Write((byte)EReportId.GenericInterfaceCommand);
						writer.Write((byte)HID_GAMEPAD_INPUT_REPORT_PAYLOAD_SIZE);
						writer.Write((byte)settings.InputId);

						writer.Write((byte)settings.SecondaryFunctionType);
						writer.Write(settings.SecondaryFunctionActivationTime);

						writer.Write((byte)settings.PrimaryInputConfiguration.Mode);
						writer.Write((byte)settings.PrimaryInputConfiguration.InputDeviceType);
						writer.Write(settings.PrimaryInputConfiguration.InputDeviceValue);
						writer.Write((byte)settings.PrimaryInputConfiguration.ActivationEdge);
						writer.Write(settings.PrimaryInputConfiguration.PulseDuration);

						writer.Write((byte)settings.SecondaryInputConfiguration.Mode);
						writer.Write((byte)settings.SecondaryInputConfiguration.InputDeviceType);
						writer.Write(settings.SecondaryInputConfiguration.InputDeviceValue);
						writer.Write((byte)settings.SecondaryInputConfiguration.ActivationEdge);
						writer.Write(settings.SecondaryInputConfiguration.PulseDuration);
					}
				}

				SendCommand(preparedData);
			}
			catch (Exception e)
			{
				_instrumentation.ExceptionOccurredWhileSendingInputSettings(e);
			}
		}

		public void SendCommandRequestOutputDisabled(EOutputState outputState)
		{
			SendCommand(ESimMagShiftCommand.HID_CMD_OUTPUT_DISABLED, (ushort)outputState);
		}

		public void SendCommandSetRawInputStatus(ERawInputState rawInputStatus)
		{
			SendCommand(ESimMagShiftCommand.HID_CMD_RAW_INPUT_REPORT_ENABLED, (ushort)rawInputStatus);
		}

		public void SendCommandRequestDeviceStatus()
		{
			SendCommand(ESimMagShiftCommand.HID_CMD_REQUEST_DATA, 0x14);
		}

		public void SendCommandStartBootloader()
		{
			SendCommand(ESimMagShiftCommand.HID_CMD_START_BOOTLOADER, 0);
		}
	}
}
