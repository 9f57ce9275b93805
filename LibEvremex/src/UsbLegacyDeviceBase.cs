/*
 * Speaks two HID report protocols to a pedal device and picks one through the device's
 * UsbProtocolMode. Incoming reports are dispatched on their first byte. Position data is forwarded
 * only when it changes. Single responses go straight to ProcessSingleCommand. Generic command
 * lists are unpacked entry by entry into the same single-command layout. On the send side, the
 * transmit-queue override sends one 7-byte single-command report per message in Legacy mode, or
 * batches of up to COMMAND_LIST_SIZE through the base class in Normal mode. Initialization starts
 * in Legacy mode, polls the firmware version, and switches to Normal only when validation passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using USBInterface;
using LibEvremex.Framework;
using LibEvremex.Enum;

namespace LibEvremex
{
	public abstract class UsbLegacyDeviceBase : UsbFirmwareUpdateBase
	{
		/// <summary>
		/// The first byte of each report. 0x05 and 0x06 equal the base class's feature and input
		/// report IDs used for command lists.
		/// </summary>
		private enum EHidReportId : byte
		{
			AxisPositionData = 0x01,
			SingleCommandRequest = 0x02,
			SingleCommandResponse = 0x03,
			GenericCommandRequest = 0x05,
			GenericCommandResponse = 0x06,
		}

		/// <summary>
		/// Report ID, command ID and a two-byte value fill bytes 0 to 3. The remaining three bytes
		/// stay zero.
		/// </summary>
		private const int HID_SINGLE_COMMAND_REPORT_SIZE = 7;
		private const int HID_REPORT_TYPE_COMMAND_LIST_ID = 0x01;
		private const int HID_REPORT_ID_OFFSET = 0;
		private const int HID_REPORT_TYPE_OFFSET = 1;
		private const int SINGLE_COMMAND_ID_OFFSET = 1;
		private const int SINGLE_COMMAND_VALUE_MSB_OFFSET = 2;
		/// <summary>
		/// The MSB comes before the LSB, so values are big-endian on the wire.
		/// </summary>
		private const int SINGLE_COMMAND_VALUE_LSB_OFFSET = 3;
		/// <summary>
		/// Compared against a major, minor and revision each padded to four digits. For example, 1,
		/// 9 and 2 give "000100090002", which parses to exactly this value.
		/// </summary>
		private const int MINIMAL_SUPPORTED_FIRMWARE_VERSION = 100090002;

		private readonly UsbLegacyDeviceBaseInstrumentation _instrumentation = new UsbLegacyDeviceBaseInstrumentation();


		/// <summary>
		/// Starts as the one-byte array {0}. A position report begins with 0x01, so the first one
		/// received always differs and gets forwarded.
		/// </summary>
		private ReportEventArgs _oldReport = new ReportEventArgs(new byte[1]);

		/// <summary>
		/// Processes the position data of the axis of the simpedals device.
		/// </summary>
		/// <param name="report">The raw data that is received.</param>
		protected abstract void ProcessPositionData(ReportEventArgs report);

		/// <summary>
		/// Processes a single command message that is received from the device.
		/// The received command can be a response on a requested command, or it can be an event from the device.
		/// </summary>
		/// <param name="report">The raw data that is received.</param>
		protected abstract void ProcessSingleCommand(ReportEventArgs report);

		public UsbLegacyDeviceBase(string deviceName, int supportedFirmwareApiNumber, int usbCommandIdRequestData, int usbCommandIdVersionMajorNumber, int usbCommandIdVersionMinor, int usbCommandIdVersionRevision, int usbCommandIdProductNumber, int usbCommandIdProductType)
			: base (deviceName, supportedFirmwareApiNumber, usbCommandIdRequestData, usbCommandIdVersionMajorNumber, usbCommandIdVersionMinor, usbCommandIdVersionRevision, usbCommandIdProductNumber, usbCommandIdProductType)
		{

		}

		/// <summary>
		/// Throws when no device is set, after logging. SetDefaultSettings and Initialization
		/// therefore need a device to be attached first.
		/// </summary>
		private void SetUsbProtocolMode(EUsbProtocolMode usbProtocolMode)
		{
			if (UsbDevice != null)
			{
				UsbDevice.UsbProtocolMode = usbProtocolMode;
			}
			else
			{
				_instrumentation.FailedToSetLegacyUsbProtocolMode(usbProtocolMode);
				throw new ArgumentNullException("UsbDevice");
			}
		}

		/// <summary>
		/// Throws ArgumentNullException without a device. The queue loop and HandleData catch this,
		/// so sending and reading simply fail until a device is set.
		/// </summary>
		private EUsbProtocolMode GetUsbProtocolMode()
		{
			if (UsbDevice == null)
			{
				_instrumentation.FailedToObtainLegacyUsbProtocolMode(DeviceName);
				throw new ArgumentNullException("UsbDevice");
			}
			return UsbDevice.UsbProtocolMode;
		}

		/// <summary>
		/// Report layout: byte 0 is the report ID, byte 1 is the type, byte 2 is the entry count,
		/// and each entry is three bytes (command ID, value MSB, value LSB). For example, 06 01 02
		/// 10 00 05 11 01 2C yields command 0x10 with value 5 and command 0x11 with value 300.
		/// </summary>
		private void ProcessGenericCommand(byte[] report)
		{
			try
			{
				using (MemoryStream memoryStream = new MemoryStream(report))
				{
					using (BinaryReaderBigEndian binaryReader = new BinaryReaderBigEndian(memoryStream))
					{
						// Position 1 skips the report ID, which HandleData has already used to
						// route the report here.
						binaryReader.BaseStreamPosition = 0x00000001;

						byte[] cmdReport;
						byte? readByte;

						//We don't care about the first byte. This contains info whether it's a response on a command or just a event.
						// But in the end both are send to the ProcessSingleCommand function.
						readByte = binaryReader.ReadByte();
						if (null == readByte)
						{
							throw new Exception("Faild to read the report type.");
						}
						// A dropped report returns before the semaphore release at the end, so a
						// pending send stays blocked until another response arrives or the wait
						// times out.
						if (readByte.Value != (byte)HID_REPORT_TYPE_COMMAND_LIST_ID)
						{
							//Invalid report. Drop it.
							return;
						}

						// One buffer is reused for every entry, and each pass overwrites offsets 1
						// to 3. Byte 0 stays zero rather than holding a report ID.
						cmdReport = new byte[HID_SINGLE_COMMAND_REPORT_SIZE];

						//Second byte is the size of the the given report.
						readByte = binaryReader.ReadByte();
						if (null == readByte)
						{
							throw new Exception("Faild to read the list size.");
						}
						byte listSize = readByte.Value;

						// The count comes from the device. Reading past the end of the data gives
						// a null byte, which throws and is logged below.
						for (int i = 0; i < listSize; i++)
						{
							readByte = binaryReader.ReadByte();
							if (null == readByte)
							{
								throw new Exception("Failed to read command ID.");
							}
							cmdReport[SINGLE_COMMAND_ID_OFFSET] = readByte.Value;

							readByte = binaryReader.ReadByte();
							if (null == readByte)
							{
								throw new Exception("Failed to read MSB of the value.");
							}
							cmdReport[SINGLE_COMMAND_VALUE_MSB_OFFSET] = readByte.Value;

							readByte = binaryReader.ReadByte();
							if (null == readByte)
							{
								throw new Exception("Failed to read LSB of the value.");
							}
							cmdReport[SINGLE_COMMAND_VALUE_LSB_OFFSET] = readByte.Value;

							ProcessSingleCommand(new ReportEventArgs(cmdReport));
						}

						//In generic command type we don't know if there is only one response in the generic command or multiple response.
						// Therefor we assume that when we receive a generic command
						if (_responsePending)
						{
							// The semaphore is released once per generic report, however many
							// entries it held. Clearing the flag first stops a second report from
							// releasing it again.
							_responsePending = false;
							_hidTransmitDataSemaphore.Release();
						}
					}
				}
			}
			catch (Exception exception)
			{
				_instrumentation.ExceptionOccurredWhileProcessingGenericCommand(exception);
			}
		}

		/// <summary>
		/// Dispatches on the first byte. Unlisted IDs are ignored. Any exception, including an
		/// empty report, is treated as a lost connection and leads to HandleDisconnected.
		/// </summary>
		protected override void HandleData(object s, ReportEventArgs report)
		{
			try
			{
				using (MemoryStream ms = new MemoryStream(report.Data))
				{
					using (BinaryReader br = new BinaryReader(ms))
					{
						br.BaseStream.Position = 0;
						
						switch ((EHidReportId)br.ReadByte()) //Map the report to the correct message.
						{
							case EHidReportId.AxisPositionData:
							{
								// Stores the incoming report object itself as the comparison
								// reference for the next report.
								if (!Enumerable.SequenceEqual(report.Data, _oldReport.Data))
								{
									_oldReport = report;
									ProcessPositionData(report);
								}
								break;
							}
							case EHidReportId.SingleCommandResponse:
							{
								try
								{
									// Only Normal mode takes the semaphore when sending. Releasing
									// it when it is already full throws SemaphoreFullException,
									// which is caught below, and ProcessSingleCommand still runs
									// afterwards.
									if (GetUsbProtocolMode() == EUsbProtocolMode.Normal)
									{
										if (_responsePending)
										{	// Response received, we can send a new message
											_responsePending = false;
											_hidTransmitDataSemaphore.Release();
										}
									}
								}
								catch (SemaphoreFullException exception)
								{
									_instrumentation.SingleCommandResponseAlreadyHandled(exception);
								}
								ProcessSingleCommand(report);
								break;
							}
							case EHidReportId.GenericCommandResponse:
							{
								ProcessGenericCommand(report.Data);
								break;
							}
						}
					}
				}
			}
			catch (Exception exception)
			{
				_instrumentation.ExceptionOccurredWhileProcessingReceivedData(exception);
				HandleDisconnected(null, null);
			}
		}

		/// <summary>
		/// Builds a 7-byte report with ID 0x02, the command and the value at offsets 2 and 3. It
		/// sends the report without touching the semaphore or _responsePending. Unlike the base
		/// method, a failure is logged and returns false instead of being rethrown.
		/// </summary>
		private bool SendDataToHidDevice(byte commandId, ushort messageValue)
		{
			bool status = false;

			if (IsConnected)
			{
				try
				{
					byte[] hidBuffer = new byte[HID_SINGLE_COMMAND_REPORT_SIZE];
					using (MemoryStream ms = new MemoryStream(hidBuffer))
					{
						using (BinaryWriterBigEndian bw = new BinaryWriterBigEndian(ms))
						{
							bw.BaseStreamPosition = 0;
							if (null == bw.Write((byte)EHidReportId.SingleCommandRequest))
							{
								throw new Exception("Failed to write HID report ID.");
							}
							if (null == bw.Write(commandId))
							{
								throw new Exception("Failed to write the message command ID.");
							}
							if (null == bw.Write(messageValue))
							{
								throw new Exception("Failed to write the message value.");
							}
						}
					}

					UsbDevice.SendFeatureReport(hidBuffer);
					status = true;
				}
				catch (Exception exception)
				{
					_instrumentation.ExceptionOccurredWhileSendingData(exception);
				}
			}
			else
			{
				_instrumentation.FailedToSendDataToHidDevice(commandId, messageValue);
			}
			return status;
		}

		#region process usb transmit queue
		/// <summary>
		/// A snapshot count that can change as soon as it is read, because another thread drains
		/// the queue.
		/// </summary>
		public int AmountOfMessagesInTransmitQueue { get { return HidMessageTransmitQueue.Count; } }

		/// <summary>
		/// Runs on the thread the base constructor starts. It is checked every millisecond, and
		/// messages stay queued while GetUsbProtocolMode throws for lack of a device. Legacy mode
		/// sends one message per pass, while Normal mode drains up to COMMAND_LIST_SIZE into a
		/// single list report.
		/// </summary>
		protected override void ProcessHidMessageTransmitQueue()
		{
			//Only one message per USB packet supported.
			List<HidMessage> listOfMessages = new List<HidMessage>();
			while (true)
			{
				if (HidMessageTransmitQueue.Count > 0)
				{
					try
					{
						if (GetUsbProtocolMode() == EUsbProtocolMode.Legacy)
						{
							if (HidMessageTransmitQueue.TryTake(out HidMessage message))
							{
								SendDataToHidDevice(message.CommandId, message.Value);
							}
							else
							{
								_instrumentation.FailedToTakeMessageFromTheTransmitQueue();
							}
						}
						else
						{
							while (HidMessageTransmitQueue.Count > 0 && listOfMessages.Count < COMMAND_LIST_SIZE)
							{
								if (HidMessageTransmitQueue.TryTake(out HidMessage msg))
								{
									listOfMessages.Add(msg);
								}
								else
								{
									_instrumentation.FailedToTakeMessageFromTheTransmitQueue();
								}
							}

							SendMessagesToHidDevice(listOfMessages);
							listOfMessages.Clear();
						}
					}
					catch (Exception exception)
					{
						_instrumentation.ExceptionOccurredWhileProcessingTransmitQueue(exception);
					}
				}
				Thread.Sleep(1);
			}
		}
		#endregion







		#region Initialization And Configuration
		/// <summary>
		/// The order matters. Defaults put the device in Legacy mode so GetFirmwareVersion uses its
		/// polling path. Normal mode and the hardware version query follow only after validation
		/// succeeds.
		/// </summary>
		protected override void Initialization()
		{
			SetDefaultSettings();
			GetFirmwareVersion();
			if (ValidateFirmwareVersion())
			{
				SetUsbProtocolMode(EUsbProtocolMode.Normal);
				GetHardwareVersion();
				SetDeviceStatus(ESimDeviceStatus.Normal);
			}
			else
			{
				SetDeviceStatus(ESimDeviceStatus.UnsupportedFirmwareDetected);
			}
		}

		protected override void SetDefaultSettings()
		{
			SetUsbProtocolMode(EUsbProtocolMode.Legacy);
			// Here -1 marks a version part as not yet received, which is what GetFirmwareVersion
			// polls on.
			_firmwareVersionMajorNumber = -1;
			_firmwareVersionMinorNumber = -1;
			_firmwareVersionRevisionNumber = -1;
			_productNumber = UNKNOWN_TYPE;
			_productType = UNKNOWN_TYPE;
		}
		#endregion

		#region Firmware, Hardware And Connection Information
		protected override void GetFirmwareVersion()
		{
			try
			{
				// Clears all three parts, then repeatedly requests only those still at -1, waiting
				// 10 ms after each request. retryCount is checked before being incremented, so
				// there are at most 11 passes, and the loop ends early once no part is -1.
				if (GetUsbProtocolMode() == EUsbProtocolMode.Legacy)
				{
					_firmwareVersionMajorNumber = -1;
					_firmwareVersionMinorNumber = -1;
					_firmwareVersionRevisionNumber = -1;

					bool retry = true;
					int retryCount = 0;
					while (retry && (retryCount <= 10))
					{
						retry = false;
						retryCount++;
						if (_firmwareVersionMajorNumber == -1)
						{
							retry = true;
							SendCommand(_usbCommandIdRequestData, _usbCommandIdVersionMajorNumber);
							System.Threading.Thread.Sleep(10);
						}
						if (_firmwareVersionMinorNumber == -1)
						{
							retry = true;
							SendCommand(_usbCommandIdRequestData, _usbCommandIdVersionMinor);
							System.Threading.Thread.Sleep(10);
						}
						if (_firmwareVersionRevisionNumber == -1)
						{
							retry = true;
							SendCommand(_usbCommandIdRequestData, _usbCommandIdVersionRevision);
							Thread.Sleep(10);
						}
					}
					if ((_firmwareVersionMajorNumber == -1) || (_firmwareVersionMinorNumber == -1) || (_firmwareVersionRevisionNumber == -1))
					{
						// Logs the parts as they stand, so any that still show -1 were never
						// received.
						_instrumentation.FailedToObtainFirmwareVersionAfterMaxRetries(10, 10, _firmwareVersionMajorNumber, _firmwareVersionMinorNumber, _firmwareVersionRevisionNumber);
					}
				}
				else
				{
					// In Normal mode the base class's version query is used instead of polling.
					base.GetFirmwareVersion();
				}
			}
			catch (Exception exception)
			{
				_instrumentation.FailedToObtainFirmwareVersion(exception);
			}
		}

		/// <summary>
		/// Requires the major version to equal the supported number exactly, not just be at or
		/// above it, and sets no status itself; Initialization sets it. Parsing fails when a part
		/// is -1, because the minus sign lands mid-string, or when major is 22 or more and the
		/// result exceeds int range.
		/// </summary>
		protected override bool ValidateFirmwareVersion()
		{
			if (FirmwareVersionMajorNumber == _supportedFirmwareApiNumber)
			{
				string firmwareVersionNumberString = string.Format("{0:D4}{1:D4}{2:D4}", FirmwareVersionMajorNumber, FirmwareVersionMinorNumber, FirmwareVersionRevisionNumber);

				if (Int32.TryParse(firmwareVersionNumberString, out int firmwareVersionNumber))
				{
					// For example, 1.9.2 gives 100090002 and passes, while 1.8.9999 gives
					// 100089999 and fails.
					if (firmwareVersionNumber >= MINIMAL_SUPPORTED_FIRMWARE_VERSION)
					{
						return true;
					}
					else
						return false;
				}
				else
				{
					_instrumentation.FailedToParseFirmwareVersionNumber(FirmwareVersionMajorNumber, FirmwareVersionMinorNumber, FirmwareVersionRevisionNumber);
				}
			}
			return false;
		}
		#endregion
	}
}
