using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using LibEvremex.Framework;
using USBInterface;


namespace LibEvremex
{
	public abstract class UsbDeviceControllerBase
	{
		private const byte HID_REPORT_ID_FEATURE_REPORT = 5;
		private const byte HID_REPORT_ID_INPUT_REPORT = 6;
		private const byte HID_FEATURE_REPORT_TYPE_COMMAND_LIST = 1;

		private const int HID_MESSAGE_SIZE = 64;
		/// <summary>
		/// 2 bytes go to the report ID and list type and 1 byte to the count, leaving 61 bytes,
		/// which is room for 20 entries of 3 bytes each.
		/// </summary>
		protected const int COMMAND_LIST_SIZE = 20;	// 64 / (byte(Command ID) + UInt16(Value))

		private readonly object _transmitQueueProcessingLock = new object();

		private readonly UsbDeviceControllerBaseInstrumentation _instrumentation = new UsbDeviceControllerBaseInstrumentation();

		private Thread _processTransmitQueueThread;

		/// <summary>
		/// The outgoing queue containing all the messages waiting to be send to the simpedals device.
		/// </summary>
		protected BlockingCollection<HidMessage> HidMessageTransmitQueue = new BlockingCollection<HidMessage>();
		/// <summary>
		/// The outgoing queue containing all the raw messages waiting to be send to the simpedals device.
		/// </summary>
		protected BlockingCollection<byte[]> HidMessageRawTransmitQueue = new BlockingCollection<byte[]>();
															/// <summary>
															/// The semaphore to control the sending of new data.
															/// </summary>
		protected Semaphore _hidTransmitDataSemaphore;
		/// <summary>
		/// Indicates that a response on sent data is still expected.
		/// </summary>
		protected bool _responsePending = false;
		/// <summary>
		/// Processes incoming data.
		/// </summary>
		/// <param name="report">The data that is received.</param>
		protected abstract void HandleData(object s, ReportEventArgs report);

		/// <summary>
		/// USB Device communcation and configuration.
		/// </summary>
		protected USBDevice UsbDevice { get; private set; } = null;

		/// <summary>
		/// Event to show that the USB device has is connected or disconnected.
		/// </summary>
		public EventWrapper<bool> IsUsbDeviceConnectedHasChanged;

		/// <summary>
		/// Constructor to create a new UsbDeviceControllerBase object.
		/// </summary>
		protected UsbDeviceControllerBase(in String semaphoreName)
		{
			IsUsbDeviceConnectedHasChanged = new EventWrapper<Boolean>();
			// A named system semaphore with one slot, so only one request waits for a response at
			// a time. Instances created with the same name share the slot.
			_hidTransmitDataSemaphore = new Semaphore(1, 1, semaphoreName);
			//Make sure that we can send data.
			StartProcessingMessageTransmitQueue();
		}

		/// <summary>
		/// Handles the disconnected event of the USB device.
		/// </summary>
		/// <param name="s">Sender.</param>
		/// <param name="a">Event arguments.</param>
		protected void HandleDisconnected(object s, EventArgs a)
		{
			if (UsbDevice == null)
			{
				_instrumentation.FailedToDisconnectDeviceSinceThereWasNoConnection();
			}
			else
			{
				try
				{
					// Unsubscribed before Dispose so that a late disconnect event does not call
					// this method again.
					UsbDevice.DeviceDisconnectedEvent -= HandleDisconnected;
					UsbDevice.StopAsyncRead();
					UsbDevice.Dispose();
					UsbDevice = null;

					IsUsbDeviceConnectedHasChanged.Raise(false);
				}
				catch (Exception exception)
				{
					_instrumentation.ExceptionOccurredWhileHandlingUsbDeviceDisconnect(exception);
				}
			}
		}

		/// <summary>
		/// Sets the USB device to the controller.
		/// </summary>
		/// <param name="usbDevice">The USB device.</param>
		public void SetUsbDevice(USBDevice usbDevice)
		{
			UsbDevice = usbDevice;
			if (UsbDevice == null)
			{
				_instrumentation.FailedToSetUsbDeviceIsNull();
			}
			else if (!UsbDevice.IsOpen)
			{
				_instrumentation.FailedToSetUsbDeviceNotOpen();
			}
			else
			{
				// A read timeout of 1 ms and no interval keep the asynchronous read loop polling
				// closely.
				UsbDevice.ReadIntervalMs = 0;
				UsbDevice.ReadTimeoutMs = 1;
				UsbDevice.DeviceDisconnectedEvent += HandleDisconnected;
				UsbDevice.InputReportArrivedEvent += HandleData;
				UsbDevice.StartAsyncRead();
				IsUsbDeviceConnectedHasChanged.Raise(true);
			}
		}

		/// <summary>
		/// Returns a value indicaing if the USB device is connected.
		/// </summary>
		protected bool IsConnected => UsbDevice != null && UsbDevice.IsOpen;

		/// <summary>
		/// Closes device connection.
		/// </summary>
		public void CloseConnection()
		{
			HandleDisconnected(null, null);
		}

		/// <summary>
		/// Sends a list of messages to the SimPedals device.
		/// </summary>
		/// <param name="listOfHidMessages">A list of the messageCommand.</param>
		protected void SendMessagesToHidDevice(List<HidMessage> listOfHidMessages)
		{
			try
			{
				byte[] hidBuffer = new byte[HID_MESSAGE_SIZE];
				using (MemoryStream ms = new MemoryStream(hidBuffer))
				{
					using (BinaryWriterBigEndian bw = new BinaryWriterBigEndian(ms))
					{
						bw.BaseStreamPosition = 0;
						if (null == bw.Write(HID_REPORT_ID_FEATURE_REPORT))
						{
							throw new Exception("Failed to write HID report ID.");
						}
						//Add list ID
						if (null == bw.Write(HID_FEATURE_REPORT_TYPE_COMMAND_LIST))
						{
							throw new Exception("Failed to write report type.");
						}

						//The maximum amount of commands in a list is 20. If the list is less, the command list will be filled by empty commands.
						//The simplest and most efficient solution is to throw an exception when the list is bigger than 20.
						if (listOfHidMessages.Count > 0 && listOfHidMessages.Count > COMMAND_LIST_SIZE)
						{
							throw new ArgumentOutOfRangeException($"{nameof(listOfHidMessages)}.Count = {listOfHidMessages.Count}. Accepted values are 1 to {COMMAND_LIST_SIZE}.");
						}

						//Add used command list size
						if (null == bw.Write((byte)listOfHidMessages.Count()))
						{
							throw new Exception("Failed to write payload size.");
						}

						foreach (HidMessage messageCommand in listOfHidMessages)
						{
							if (null == bw.Write(messageCommand.CommandId))
							{
								throw new Exception("Failed to write the message command ID.");
							}
							if (null == bw.Write(messageCommand.Value))
							{
								throw new Exception("Failed to write the message value.");
							}
						}
					}
				}

				SendDataToHidDevice(hidBuffer);
			}
			catch (Exception exception)
			{
				_instrumentation.ExceptionOccurredWhileSendingMessages(exception);
			}
		}

		/// <summary>
		/// Sends data that is entered to the SimPedals device.
		/// </summary>
		/// <param name="data">The data that needs to be send to the SimPedals hidcommand.</param>
		/// <returns>Data transfer succeeded.</returns>
		protected bool SendDataToHidDevice(byte[] data)
		{
			bool status = false;

			if (IsConnected)
			{
				try
				{
					//Wait for a respons or maximum 1000 ms so the SimPedals is always ready to send something back to us.
					if (!_hidTransmitDataSemaphore.WaitOne(1000))
					{	//Something went wrong and we try it anyway.
						_instrumentation.FailedToEnterSemaphoreWhileSendingData();
					}
					_responsePending = true;
					UsbDevice.SendFeatureReport(data);
					status = true;
				}
				catch (Exception exception)
				{
					_instrumentation.ExceptionOccurredWhileSendingData(exception);
					// Rethrown, unlike the legacy sender, so callers catch and log the failure.
					throw;
				}
			}
			else
			{
				_instrumentation.FailedToSendDataToHidDevice();
			}
			return status;
		}

		/// <summary>
		/// Sends a command to the SimPedals device.
		/// </summary>
		/// <param name="commandId">The command that needs to be executed</param>
		/// <param name="messageValue">The value that needs to be written to the SimPedals device.</param>
		public void SendCommand(int commandId, int messageValue)
		{
			try
			{
				// Values are truncated: the command ID is cast to byte and the value to UInt16, so
				// 70000 becomes 4464.
				HidMessageTransmitQueue.Add(new HidMessage((byte)commandId, (UInt16)messageValue));
			}
			catch (Exception exception)
			{
				_instrumentation.ExceptionOccurredWhileAddingMessageToTransmitQueue(exception, (byte)commandId, (UInt16)messageValue);
			}
		}

		/// <summary>
		/// Sends raw data to the device.
		/// </summary>
		/// <param name="data">The data that is send to the device.</param>
		public void SendCommand(byte[] data)
		{
			try
			{
				HidMessageRawTransmitQueue.Add(data);
			}
			catch (Exception exception)
			{
				_instrumentation.ExceptionOccurredWhileAddingMessageToRawTransmitQueue(exception, data);
			}
		}

		#region Process Hid message Queue
		/// <summary>
		/// Sends SimPedals commands from the queue.
		/// This function is a placeholder with the same signature as the ProcessHidMessageTransmitQueue function in the UsbLegacyDeviceBase class file.
		/// The ProcessHidMessageTransmitQueue functions are the only reason why this BaseClass function can't be private.
		/// </summary>
		virtual protected void ProcessHidMessageTransmitQueue()
		{
			List<HidMessage> nextHidListOfMessages = new List<HidMessage>();
			while (true)
			{
				try
				{
					if (HidMessageTransmitQueue.Count > 0)
					{
						// Takes at most COMMAND_LIST_SIZE messages per report; the rest wait for
						// the next loop pass.
						while (HidMessageTransmitQueue.Count > 0 && nextHidListOfMessages.Count < COMMAND_LIST_SIZE)
						{
							//Build message list
							if (HidMessageTransmitQueue.TryTake(out HidMessage message))
							{
								nextHidListOfMessages.Add(message);
							}
							else
							{
								_instrumentation.FailedToTakeMessageFromTheTransmitQueue();
							}
						}

						SendMessagesToHidDevice(nextHidListOfMessages);
						nextHidListOfMessages.Clear();
					}

					if (HidMessageRawTransmitQueue.Count > 0)
					{
						byte[] rawData = new byte[HID_MESSAGE_SIZE];

						if (HidMessageRawTransmitQueue.TryTake(out rawData))
						{
							//If the data is to small for the HID report, we fill it with zero's.
							if (rawData.Length != HID_MESSAGE_SIZE)
							{
								// Pads short data with zeros to 64 bytes; longer data is truncated
								// to 64.
								Array.Resize(ref rawData, HID_MESSAGE_SIZE);
							}
							SendDataToHidDevice(rawData);
						}
						else
						{
							_instrumentation.FailedToTakeMessageFromTheTransmitQueue();
						}
					}
				}
				catch (Exception exception)
				{
					_instrumentation.ExceptionOccurredWhileProcessingTransmitQueue(exception);
				}

				Thread.Sleep(1);    //Give other threads time to breath.
			}
		}

		/// <summary>
		/// Starts the thread to process the queue
		/// </summary>
		private void StartProcessingMessageTransmitQueue()
		{
			try
			{
				lock (_transmitQueueProcessingLock)
				{
					// Starts a new thread only if none is running, so the loop never runs twice.
					if (_processTransmitQueueThread == null || !_processTransmitQueueThread.IsAlive)
					{
						_processTransmitQueueThread = new Thread(ProcessHidMessageTransmitQueue)
						{
							IsBackground = true
						};

						_processTransmitQueueThread.Name = "ProcessHidMessageTransmitQueue";
						_processTransmitQueueThread.Start();
					}
					else
					{
						_instrumentation.FailedToStartProcessTransmitQueueThreadAlreadyrunning();
					}
				}
			}
			catch (Exception exception)
			{
				_instrumentation.ExceptionOccuredWhileStartingProcessingMessageTransmitQueueThread(exception);
			}
		}
		#endregion
	}
}
