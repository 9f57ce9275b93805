/*
 * Turns bootloader communication events into log messages on the _logger that InstrumentationBase
 * supplies for BootloaderCommunicator. Each method formats one fixed message. Failures that carry
 * a bootloader response or CRC are logged as warnings, caught exceptions as errors with the
 * exception attached, and received identifier strings as info. The methods keep no state of their
 * own, so they can be called in any order.
 */
using LibEvremex.Instrumentation;
using System;
using System.IO.Ports;

namespace LibEvremex.Serial;

public class BootloaderCommunicatorInstrumentation : InstrumentationBase<BootloaderCommunicator>
{
    #region Methods

    /// <summary>
    /// A null port does not throw here: the null-conditional yields null, which string
    /// concatenation writes as nothing, giving "Failed to open ." in the log.
    /// </summary>
    public void FailedToOpenSerialPort(SerialPort serialPort) =>
        _logger.Warn("Failed to open " + serialPort?.PortName + ".");

    /// <summary>
    /// Both the received and the expected reply are logged as given, so a mismatch can be read
    /// straight from the warning.
    /// </summary>
    public void FailedToSetUpdateModeBootloaderNotReady(String response, String expectedResponse) =>
        _logger.Warn("Failed to set the bootloader in update mode. Response from bootloader: " + response +
                       " expected: " + expectedResponse + ".");

    public void ExceptionOccurredWhileSendingFirmware(Exception exception) =>
        _logger.Error(exception, "Exception occurred while sending the firmware to the device.");

    public void FailedToValidateFirmwareUnsupportedCommand(String response) =>
        _logger.Warn("Failed to validate firmware unsupported command. Response from bootloader: " + response + ".");

    /// <summary>
    /// The CRC values arrive already formatted as strings, and this method only places them in the
    /// message.
    /// </summary>
    public void FirmwareValidationFailedInvalidCrc(String crc, String expectedCrc) =>
        _logger.Warn("Firmware validation failed invalid CRC: " + crc + " expected: " + expectedCrc + ".");

    public void FailedToValidateFirmwareUnknownCommand(String response) =>
        _logger.Warn("Failed to validate firmware unknow command.: Response from bootloader: " + response);

    public void ExceptionOccurredWhileOpeningSerialPort(Exception exception, SerialPort serialPort) =>
        _logger.Error(exception, "Exception occurred while opening the serial port: " + serialPort?.PortName + ".");

    public void ExceptionOccurredWhileAssertingSerialPort(Exception exception, SerialPort serialPort) =>
        _logger.Error(exception, "Exception occurred while asserting the serial port: " + serialPort?.PortName + ".");

    public void ExceptionOccurredWhileRebootingDevice(Exception exception) =>
        _logger.Error(exception, "Exception occurred while rebooting the device.");

    public void ExceptionOccurredWhileEnteringUpdateMode(Exception exception) =>
        _logger.Error(exception, "Exception occurred while entering the update mode.");

    public void ExceptionOccurredWhileRequestingIdentifierString(Exception exception) =>
        _logger.Error(exception, "Exception occurred while requesting the bootloader identifier string.");

    public void ExceptionOccurredWhileValidatingFirmware(Exception exception) =>
        _logger.Error(exception, "Exception occurred while validating firmware.");

    /// <summary>
    /// This and the two methods below log at info level, unlike the failure methods above.
    /// </summary>
    public void LogBootloaderId(String bootloaderId) =>
        _logger.Info("Bootloader ID string: " + bootloaderId + ".");

    public void LogChipId(String chipID) =>
        _logger.Info("Chip ID string: " + chipID + ".");

    public void LogIdentifierString(String identifierString) =>
        _logger.Info("Received identifier string: " + identifierString + ".");

    #endregion
}
