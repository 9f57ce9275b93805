using System;
using System.Linq;
using LibEvremex.Instrumentation;
using NLog;
using USBInterface;

namespace LibEvremex
{
    /// <summary>
    /// Provides methods for logging specific messages and events related to <see cref="UsbLegacyDeviceBase"/>
    /// </summary>
    public class UsbLegacyDeviceBaseInstrumentation : InstrumentationBase<UsbLegacyDeviceBase>
    {

        /// <summary>
        /// Logs: Exception occurred while processing generic command.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public void ExceptionOccurredWhileProcessingGenericCommand(Exception exception)
        {
            // These methods mirror UsbDeviceControllerBaseInstrumentation but log under the
            // UsbLegacyDeviceBase logger, so the same text can come from two sources.
            _logger.Error(exception, "Exception occurred while processing generic command.");
        }

        /// <summary>
        /// Logs: Exception occurred while processing received data from the USB device.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public void ExceptionOccurredWhileProcessingReceivedData(Exception exception)
        {
            _logger.Error(exception, "Exception occurred while processing received data from the USB device.");
        }

        /// <summary>
        /// Logs: Exception occurred while sending data to the USB device.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public void ExceptionOccurredWhileSendingData(Exception exception)
        {
            _logger.Error(exception, "Exception occurred while sending data to the USB device.");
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
        /// Logs: Single command response already handled.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public void SingleCommandResponseAlreadyHandled(Exception exception)
        {
            // The exception is logged at Warn because a second response to a single command is
            // ignored rather than treated as a failure.
            _logger.Warn(exception, "Single command response already handled.");
        }

        /// <summary>
        /// Logs: Failed to send data to HID device. Command ID: {CommandId} Message value: {MessageValue}
        /// </summary>
        /// <param name="commandId">The command ID.</param>
        /// <param name="messageValue">The message value.</param>
        public void FailedToSendDataToHidDevice(Byte commandId, UInt16 messageValue)
        {
            // The command ID and value go to the log as separate structured properties, not as
            // text inside the message.
            _logger.Warn("Failed to send data to HID device. Command ID: {CommandId} Message value: {MessageValue}", commandId, messageValue);
        }

        /// <summary>
        /// Logs: Failed to obtain the firmware version after maximum retries of {MaxRetries} with a delay of {Delay} between messages. Firmware version MajorNumber: {FirmwareVersionMajorNumber} MinorNumber: {FirmwareVersionMinorNumber} RevisionNumber: {FirmwareVersionRevisionNumber}.
        /// </summary>
        /// <param name="maxRetries">The maximum retries.</param>
        /// <param name="delay">The delay.</param>
        /// <param name="firmwareVersionMajorNumber">The firmware version major number.</param>
        /// <param name="firmwareVersionMinorNumber">The firmware version minor number.</param>
        /// <param name="firmwareVersionRevisionNumber">The firmware version revision number.</param>
        public void FailedToObtainFirmwareVersionAfterMaxRetries(Int32 maxRetries, Int32 delay, Int32 firmwareVersionMajorNumber, Int32 firmwareVersionMinorNumber, Int32 firmwareVersionRevisionNumber)
        {
            // Five arguments fill five placeholders in order. The version numbers are the last
            // values received, which may be partial or defaults.
            _logger.Warn("Failed to obtain the firmware version after maximum retries of {MaxRetries} with a delay of {Delay} between messages. Firmware version MajorNumber: {FirmwareVersionMajorNumber} MinorNumber: {FirmwareVersionMinorNumber} RevisionNumber: {FirmwareVersionRevisionNumber}.", maxRetries, delay, firmwareVersionMajorNumber, firmwareVersionMinorNumber, firmwareVersionRevisionNumber);
        }

        /// <summary>
        /// Logs: Failed to obtain the legacy USB protocol mode on device {DeviceName}.
        /// </summary>
        /// <param name="deviceName">Name of the device.</param>
        public void FailedToObtainLegacyUsbProtocolMode(String deviceName)
        {
            _logger.Error("Failed to obtain the legacy USB protocol mode on device {DeviceName}.", deviceName);
        }

        /// <summary>
        /// Logs: Failed to set the legacy USB protocol mode to {ProtocolMode}.
        /// </summary>
        /// <param name="mode">The mode.</param>
        public void FailedToSetLegacyUsbProtocolMode(EUsbProtocolMode mode)
        {
            // The enum is passed to NLog as is, so it is rendered by its name.
            _logger.Error("Failed to set the legacy USB protocol mode to {ProtocolMode}.", mode);
        }

        /// <summary>
        /// Logs: Exception occurred while obtaining the firmware version.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public void FailedToObtainFirmwareVersion(Exception exception)
        {
            _logger.Error(exception, "Exception occurred while obtaining the firmware version.");
        }

        /// <summary>
        /// Logs: Failed to parse firmware version number. Firmware version MajorNumber: {FirmwareVersionMajorNumber} MinorNumber: {FirmwareVersionMinorNumber} RevisionNumber: {FirmwareVersionRevisionNumber}.
        /// </summary>
        /// <param name="FirmwareVersionMajorNumber">The firmware version major number.</param>
        /// <param name="FirmwareVersionMinorNumber">The firmware version minor number.</param>
        /// <param name="FirmwareVersionRevisionNumber">The firmware version revision number.</param>
        public void FailedToParseFirmwareVersionNumber(Int32 FirmwareVersionMajorNumber, Int32 FirmwareVersionMinorNumber, Int32 FirmwareVersionRevisionNumber)
        {
            // The parameter names start with a capital letter, but binding is by position, so only
            // the order of the arguments matters.
            _logger.Error("Failed to parse firmware version number. Firmware version MajorNumber: {FirmwareVersionMajorNumber} MinorNumber: {FirmwareVersionMinorNumber} RevisionNumber: {FirmwareVersionRevisionNumber}.", FirmwareVersionMajorNumber, FirmwareVersionMinorNumber, FirmwareVersionRevisionNumber);
        }

        /// <summary>
        /// Logs: Failed to take a message from the transmit queue.
        /// </summary>
        public void FailedToTakeMessageFromTheTransmitQueue()
        {
            _logger.Warn("Failed to take a message from the transmit queue.");
        }
    }
}
