/*
 * Turns events from the legacy bootloader's serial exchange into log entries. A device reply that
 * differs from the expected one becomes a warning, a failed serial step becomes an error that
 * carries the caught exception, and identifier strings become info entries. Each method only
 * formats one message and writes it through the inherited _logger. None of them returns a value or
 * throws on purpose, so the caller decides on its own whether to go on or raise.
 */
using System;
using System.IO.Ports;

namespace LibEvremex.Serial
{
    public class BootloaderCommunicatorInstrumentation : Instrumentation.InstrumentationBase<LegacyBootloader>
    {
        /// <summary>
        /// A null port is allowed here: the null-conditional access leaves the name empty in the
        /// message instead of throwing.
        /// </summary>
        public void FailedToOpenSerialPort(SerialPort serialPort)
        {
            _logger.Warn($"Failed to open {serialPort?.PortName}.");
        }

        public void FailedToSetUpdateModeBootloaderNotReady(string response, string expectedResponse)
        {
            _logger.Warn($"Failed to set the bootloader in update mode. Response from bootloader: {response} expected: {expectedResponse}.");
        }

        public void ExceptionOccurredWhileSendingFirmware(Exception exception)
        {
            _logger.Error(exception, "Exception occurred while sending the firmware to the device.");
        }

        public void FailedToValidateFirmwareUnsupportedCommand(string response)
        {
            _logger.Warn($"Failed to validate firmware unsupported command. Response from bootloader: {response}.");
        }

        /// <summary>
        /// LegacyBootloader passes the second value of a FAIL reply as crc and the first as
        /// expectedCrc. For "FAIL:1234!=ABCD" this logs "ABCD expected: 1234".
        /// </summary>
        public void FirmwareValidationFailedInvalidCrc(string crc, string expectedCrc)
        {
            _logger.Warn($"Firmware validation failed invalid CRC: {crc} expected: {expectedCrc}.");
        }

        public void FailedToValidateFirmwareUnknownCommand(string response)
        {
            _logger.Warn($"Failed to validate firmware unknow command.: Response from bootloader: {response}");
        }

        /// <summary>
        /// Concatenating a null PortName adds nothing, so a null port still yields a complete
        /// message.
        /// </summary>
        public void ExceptionOccurredWhileOpeningSerialPort(Exception exception, SerialPort serialPort)
        {
            _logger.Error(exception, "Exception occurred while opening the serial port: " + serialPort?.PortName + ".");
        }

        public void ExceptionOccurredWhileAssertingSerialPort(Exception exception, SerialPort serialPort)
        {
            _logger.Error(exception, "Exception occurred while asserting the serial port: " + serialPort?.PortName + ".");
        }

        public void ExceptionOccurredWhileRebootingDevice(Exception exception)
        {
            _logger.Error(exception, "Exception occurred while rebooting the device.");
        }
        
        public void ExceptionOccurredWhileEnteringUpdateMode(Exception exception)
        {
            _logger.Error(exception, "Exception occurred while entering the update mode.");
        }

        public void ExceptionOccurredWhileRequestingIdentifierString(Exception exception)
        {
            _logger.Error(exception, "Exception occurred while requesting the bootloader identifier string.");
        }

        public void ExceptionOccurredWhileValidatingFirmware(Exception exception)
        {
            _logger.Error(exception, "Exception occurred while validating firmware.");
        }

        public void LogBootloaderId(string bootloaderId)
        {
            _logger.Info($"Bootloader ID string: {bootloaderId}.");
        }

        public void LogChipId(string chipId)
        {
            _logger.Info($"Chip ID string: {chipId}.");
        }

        public void LogIdentifierString(string identifierString)
        {
            _logger.Info($"Received identifier string: {identifierString}.");
        }
    }
}
