using System;
using System.Linq;
using LibEvremex.Instrumentation;

namespace LibEvremex
{
    /// <summary>
    /// Represents the logging methods of <see cref="UsbDeviceControllerBase"/>.
    /// </summary>
    internal class UsbDeviceControllerBaseInstrumentation : InstrumentationBase<UsbDeviceControllerBase>
    {
        /// <summary>
        /// Logs: Exception occured while sending data to device.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public void ExceptionOccurredWhileSendingData(Exception exception)
        {
            // Every method here sends one fixed message at a fixed level. Any templates use NLog
            // structured placeholders, so the property names must stay stable for log queries.
            _logger.Error(exception, "Exception occured while sending data to device.");
        }

        /// <summary>
        /// Logs: Exception occurred while processing the transmit queue.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public void ExceptionOccurredWhileProcessingTransmitQueue(Exception exception)
        {
            _logger.Error(exception, "Exception occurred while processing the transmit queue.");
        }

        /// <summary>
        /// Logs: Exception occured while starting the thread for processing messages in the transmit queue.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public void ExceptionOccuredWhileStartingProcessingMessageTransmitQueueThread(Exception exception)
        {
            _logger.Error(exception, "Exception occured while starting the thread for processing messages in the transmit queue.");
        }

        /// <summary>
        /// Logs: Exception occurred while handling the USB device disconnect event.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public void ExceptionOccurredWhileHandlingUsbDeviceDisconnect(Exception exception)
        {
            _logger.Error(exception, "Exception occurred while handling the USB device disconnect event.");
        }

        /// <summary>
        /// Logs: Exception occurred while sending messages to device.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public void ExceptionOccurredWhileSendingMessages(Exception exception)
        {
            _logger.Error(exception, "Exception occurred while sending messages to device.");
        }

        /// <summary>
        /// Logs: Exception occurred while adding a message to the transmit queue. Command ID: {CommandId} Message value: {MessageValue}
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="commandId">The command ID.</param>
        /// <param name="messageValue">The message value.</param>
        public void ExceptionOccurredWhileAddingMessageToTransmitQueue(Exception exception, Byte commandId, UInt16 messageValue)
        {
            // The placeholders are bound by position, so CommandId takes commandId and
            // MessageValue takes messageValue; swapping the arguments changes which value each
            // name records.
            _logger.Error(exception, "Exception occurred while adding a message to the transmit queue. Command ID: {CommandId} Message value: {MessageValue}", commandId, messageValue);
        }

        /// <summary>
        /// Logs: Exception occurred while adding a message to the raw transmit queue. Message byte[] {Data}
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="data">The data.</param>
        public void ExceptionOccurredWhileAddingMessageToRawTransmitQueue(Exception exception, Byte[] data)
        {
            // BitConverter.ToString formats the bytes as hex pairs joined by dashes, so 0x01 0xAB
            // becomes "01-AB". A null array throws ArgumentNullException here, inside the error
            // path itself.
            _logger.Error(exception, "Exception occurred while adding a message to the raw transmit queue. Message byte[] {Data}", BitConverter.ToString(data));
        }

        /// <summary>
        /// Logs: Failed to send data to device.
        /// </summary>
        public void FailedToSendDataToHidDevice()
        {
            // This is logged at Warn, not Error, because it records a send that returned failure
            // without throwing an exception.
            _logger.Warn("Failed to send data to device.");
        }

        /// <summary>
        /// Logs: Failed to enter the semaphore while sending data.
        /// </summary>
        public void FailedToEnterSemaphoreWhileSendingData()
        {
            // A failed semaphore entry is logged as a warning; the data for that attempt is not
            // sent by this call.
            _logger.Warn("Failed to enter the semaphore while sending data.");
        }

        /// <summary>
        /// Logs: Failed to start the thread for processing messages in the transmit queue. Thread is already running.
        /// </summary>
        public void FailedToStartProcessTransmitQueueThreadAlreadyrunning()
        {
            // Starting the transmit queue thread a second time is only logged; the thread that is
            // already running keeps running.
            _logger.Warn("Failed to start the thread for processing messages in the transmit queue. Thread is already running.");
        }

        /// <summary>
        /// Logs: Failed to take a message from the transmit queue.
        /// </summary>
        public void FailedToTakeMessageFromTheTransmitQueue()
        {
            _logger.Warn("Failed to take a message from the transmit queue.");
        }
        
        /// <summary>
        /// Logs: Failed to set UsbDevice.UsbDevice is not open.
        /// </summary>
        public void FailedToSetUsbDeviceNotOpen()
        {
            // Setting an unopened device is logged at Error level, while disconnecting without a
            // device below is only Debug.
            _logger.Error("Failed to set UsbDevice.UsbDevice is not open.");
        }

        /// <summary>
        /// Logs: Failed to set UsbDevice. UsbDevice is null.
        /// </summary>
        public void FailedToSetUsbDeviceIsNull()
        {
            _logger.Error("Failed to set UsbDevice. UsbDevice is null.");
        }

        /// <summary>
        /// Logs: Could not disconnect device since there was no connection (UsbDevice is null).
        /// </summary>
        public void FailedToDisconnectDeviceSinceThereWasNoConnection()
        {
            // Debug level because disconnecting with no connection is expected and harmless.
            _logger.Debug("Could not disconnect device since there was no connection (UsbDevice is null).");
        }

        /// <summary>
        /// Logs: Failed to obtain the serial number. UsbDevice is null.
        /// </summary>
        public void FailedToObtainTheSerialNumberDeviceIsNull()
        {
            // The serial number cannot be read without a device, so this is logged at Error.
            _logger.Error("Failed to obtain the serial number. UsbDevice is null.");
        }
    }
}
