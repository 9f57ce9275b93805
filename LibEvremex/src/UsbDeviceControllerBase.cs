/*
 * Base for a USB HID device link that queues commands and sends them as 64-byte feature reports
 * from one background thread. SendCommand only enqueues. The thread started by the constructor
 * drains the command queue in batches of up to 20, then takes one raw item, then sleeps 1 ms.
 * SetUsbDevice attaches a device, subscribes its disconnect and input handlers and starts async
 * reads; HandleDisconnected detaches it. IsUsbDeviceConnectedHasChanged reports both transitions,
 * and a named one-slot semaphore paces sends.
 */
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
    private const byte HID_REPORT_ID_FEATURE_REPORT = 0x05;
    private const byte HID_REPORT_ID_INPUT_REPORT = 0x06;
    private const byte HID_FEATURE_REPORT_TYPE_COMMAND_LIST = 0x01;
    private const int HID_MESSAGE_SIZE = 64;
    /// <summary>
    /// Twenty commands of 3 bytes each plus a 3-byte header fill 63 of the 64 report bytes.
    /// </summary>
    protected const int COMMAND_LIST_SIZE = 20;

    private readonly UsbDeviceControllerBaseInstrumentation _instrumentation = new UsbDeviceControllerBaseInstrumentation();
    private readonly object _transmitQueueProcessingLock = new object();
    /// <summary>
    /// The semaphore is named, so every instance created with the same name, even in another
    /// process, shares its single slot.
    /// </summary>
    protected Semaphore _hidTransmitDataSemaphore;
    protected BlockingCollection<byte[]> HidMessageRawTransmitQueue = new BlockingCollection<byte[]>();
    protected BlockingCollection<HidMessage> HidMessageTransmitQueue = new BlockingCollection<HidMessage>();

    private Thread _processTransmitQueueThread;
    /// <summary>
    /// This is set true before each feature report is sent; this class never clears it.
    /// </summary>
    protected bool _responsePending;

    protected UsbDeviceControllerBase(in string semaphoreName)
    {
      IsUsbDeviceConnectedHasChanged = new EventWrapper<bool>();

      // The semaphore starts with its one slot free, so the first send does not wait.
      _hidTransmitDataSemaphore = new Semaphore(1, 1, semaphoreName);
      // The transmit thread runs from construction whether or not a device is attached. Anything
      // sent before a connection fails the IsConnected check, is logged and dropped.
      StartProcessingMessageTransmitQueue();
    }

    protected USBDevice UsbDevice { get; private set; }
    protected bool IsConnected => UsbDevice != null && UsbDevice.IsOpen;
    public EventWrapper<bool> IsUsbDeviceConnectedHasChanged;
    protected abstract void HandleData(object s, ReportEventArgs report);

    protected void HandleDisconnected(object s, EventArgs a)
    {
      // There is nothing to release; this is also the path when CloseConnection is called twice.
      if (UsbDevice == null)
      {
        _instrumentation.FailedToDisconnectDeviceSinceThereWasNoConnection();
        return;
      }

      try
      {
        // The handler is detached before disposal, so this device can no longer call back into
        // this method.
        UsbDevice.DeviceDisconnectedEvent -= HandleDisconnected;
        UsbDevice.StopAsyncRead();
        UsbDevice.Dispose();
        UsbDevice = null;

        // This is raised only after disposal succeeds. If any earlier step throws, the exception
        // is logged, no false event is raised, and UsbDevice may stay set.
        IsUsbDeviceConnectedHasChanged.Raise(false);
      }
      catch (Exception ex)
      {
        _instrumentation.ExceptionOccurredWhileHandlingUsbDeviceDisconnect(ex);
      }
    }

    public void SetUsbDevice(USBDevice usbDevice)
    {
      // A device already set is released first, so it cannot stay open or later disconnect the
      // new one.
      if (UsbDevice != null)
      {
        HandleDisconnected(null, null);
      }

      UsbDevice = usbDevice;

      // The previous device is already released here, so passing null works as a disconnect that
      // also logs a failure.
      if (UsbDevice == null)
      {
        this._instrumentation.FailedToSetUsbDeviceIsNull();
        return;
      }

      // An unopened device stays stored but gets no handlers and no connected event, and
      // IsConnected stays false for it.
      if (!UsbDevice.IsOpen)
      {
        this._instrumentation.FailedToSetUsbDeviceNotOpen();
        return;
      }

      UsbDevice.ReadIntervalMs = 0;
      UsbDevice.ReadTimeoutMs = 1;

      // The handlers are attached before StartAsyncRead, so no report or disconnect that follows
      // the start of reading is missed.
      UsbDevice.DeviceDisconnectedEvent += HandleDisconnected;
      UsbDevice.InputReportArrivedEvent += HandleData;

      UsbDevice.StartAsyncRead();

      IsUsbDeviceConnectedHasChanged.Raise(true);
    }

    public void CloseConnection() => HandleDisconnected(null, null);

    protected void SendMessagesToHidDevice(List<HidMessage> listOfHidMessages)
    {
      try
      {
        // Report layout: ID 0x05, type 0x01, the message count, then per message a 1-byte command
        // ID and a 2-byte value, with unused bytes left zero. Five messages use 3 + 5 * 3 = 18
        // bytes.
        var message = new byte[HID_MESSAGE_SIZE];
        using (var memory_stream = new MemoryStream(message))
        using (var writer = new BinaryWriterBigEndian(memory_stream))
        {
          writer.BaseStreamPosition = 0;

          // Each Write returns null on failure; that is turned into an exception, which the catch
          // below logs.
          if (writer.Write(HID_REPORT_ID_FEATURE_REPORT) is null)
          {
            throw new Exception("Failed to write HID report ID.");
          }

          if (writer.Write(HID_FEATURE_REPORT_TYPE_COMMAND_LIST) is null)
          {
            throw new Exception("Failed to write report type.");
          }

          // Only counts above 20 throw. An empty list passes and is sent with a count of 0.
          if (listOfHidMessages.Count > 0 && listOfHidMessages.Count > COMMAND_LIST_SIZE)
          {
            throw new ArgumentOutOfRangeException($"{nameof(listOfHidMessages)}.Count = {listOfHidMessages.Count}. Accepted values are 1 to {COMMAND_LIST_SIZE}.");
          }

          if (writer.Write((byte)listOfHidMessages.Count()) is null)
          {
            throw new Exception("Failed to write payload size.");
          }

          foreach (var hidMessage in listOfHidMessages)
          {
            if (writer.Write(hidMessage.CommandId) is null)
            {
              throw new Exception("Failed to write the message command ID.");
            }

            if (writer.Write(hidMessage.Value) is null)
            {
              throw new Exception("Failed to write the message value.");
            }
          }
        }

        SendDataToHidDevice(message);
      }
      catch (Exception ex)
      {
        // Any exception, including one rethrown by SendDataToHidDevice, is logged here and the
        // whole batch is dropped.
        this._instrumentation.ExceptionOccurredWhileSendingMessages(ex);
      }
    }

    protected bool SendDataToHidDevice(byte[] data)
    {
      if (!IsConnected)
      {
        _instrumentation.FailedToSendDataToHidDevice();
        return false;
      }

      try
      {
        // The send waits up to one second for the slot, and on timeout it only logs and sends
        // anyway. Nothing in this class releases the slot.
        if (!_hidTransmitDataSemaphore.WaitOne(1000))
        {
          this._instrumentation.FailedToEnterSemaphoreWhileSendingData();
        }

        _responsePending = true;
        UsbDevice.SendFeatureReport(data, -1);
        return true;
      }
      catch (Exception ex)
      {
        _instrumentation.ExceptionOccurredWhileSendingData(ex);
        // The exception is rethrown so the caller's catch or the transmit loop logs it as well.
        throw;
      }
    }

    public void SendCommand(int commandId, int messageValue)
    {
      try
      {
        // The casts truncate the values: command 300 becomes 44, and value 70000 becomes 4464.
        HidMessageTransmitQueue.Add(new HidMessage((byte)commandId, (ushort)messageValue));
      }
      catch (Exception ex)
      {
        _instrumentation.ExceptionOccurredWhileAddingMessageToTransmitQueue(ex, (byte)commandId, (ushort)messageValue);
      }
    }

    public void SendCommand(byte[] data)
    {
      try
      {
        // The array is queued as given. It is resized to 64 bytes only when the thread takes it,
        // and resizing makes a new array, so the caller's array is untouched.
        HidMessageRawTransmitQueue.Add(data);
      }
      catch (Exception ex)
      {
        _instrumentation.ExceptionOccurredWhileAddingMessageToRawTransmitQueue(ex, data);
      }
    }

    protected virtual void ProcessHidMessageTransmitQueue()
    {
      var messagesToSend = new List<HidMessage>();

      while (true)
      {
        try
        {
          if (HidMessageTransmitQueue.Count > 0)
          {
            // Each report carries at most 20 messages, and the rest wait for the next pass. With
            // 45 queued and none added meanwhile, the passes send 20, 20 and 5.
            while (HidMessageTransmitQueue.Count > 0 && messagesToSend.Count < COMMAND_LIST_SIZE)
            {
              if (HidMessageTransmitQueue.TryTake(out var message))
              {
                messagesToSend.Add(message);
              }
              else
              {
                _instrumentation.FailedToTakeMessageFromTheTransmitQueue();
              }
            }

            SendMessagesToHidDevice(messagesToSend);
            messagesToSend.Clear();
          }

          // Only one raw report goes out per pass, after any command batch.
          if (HidMessageRawTransmitQueue.Count > 0)
          {
            var data = new byte[HID_MESSAGE_SIZE];
            if (HidMessageRawTransmitQueue.TryTake(out data))
            {
              // Shorter arrays are padded with zeros and longer ones are cut to 64 bytes; a
              // 10-byte array gets 54 zeros appended.
              if (data.Length != HID_MESSAGE_SIZE)
              {
                Array.Resize(ref data, HID_MESSAGE_SIZE);
              }

              SendDataToHidDevice(data);
            }
            else
              _instrumentation.FailedToTakeMessageFromTheTransmitQueue();
          }
        }
        catch (Exception ex)
        {
          // An error never ends the loop. As a background thread it runs until the process exits.
          _instrumentation.ExceptionOccurredWhileProcessingTransmitQueue(ex);
        }

        // The loop polls both queues every millisecond instead of blocking on either one.
        Thread.Sleep(1);
      }
    }

    private void StartProcessingMessageTransmitQueue()
    {
      try
      {
        lock (_transmitQueueProcessingLock)
        {
          // A new thread starts only if none is alive, and the lock stops two callers from
          // starting two threads.
          if (_processTransmitQueueThread == null || !_processTransmitQueueThread.IsAlive)
          {
            _processTransmitQueueThread = new Thread(ProcessHidMessageTransmitQueue)
            {
              IsBackground = true,
              Name = nameof(ProcessHidMessageTransmitQueue)
            };
            _processTransmitQueueThread.Start();
          }
          else
          {
            _instrumentation.FailedToStartProcessTransmitQueueThreadAlreadyrunning();
          }
        }
      }
      catch (Exception ex)
      {
        _instrumentation.ExceptionOccuredWhileStartingProcessingMessageTransmitQueueThread(ex);
      }
    }
  }
}
