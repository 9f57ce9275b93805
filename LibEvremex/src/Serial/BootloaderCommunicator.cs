using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LibEvremex.Serial.Exceptions;
using XModemProtocol;
using XModemProtocol.EventData;

namespace LibEvremex.Serial
{
    /// <summary>
    /// Wraps one serial port that is expected to be talking to a bootloader. It owns the port and
    /// closes and disposes it on Dispose.
    /// </summary>
    public class BootloaderCommunicator : IDisposable
    {
        private const int SERIAL_READ_TIMEOUT_MS = 1500;

        private readonly SerialPort SerialPort;
        private readonly StringComparer ResponseComparer = StringComparer.OrdinalIgnoreCase;
        private readonly BootloaderCommunicatorInstrumentation _instrumentation = new BootloaderCommunicatorInstrumentation();

        /// <summary>
        /// Open failures are logged and swallowed, so a constructed instance may hold a closed
        /// port. Later calls then fail in AssertSerialPortReady with SerialPortClosedException.
        /// </summary>
        public BootloaderCommunicator(SerialPort serialPort)
        {
            SerialPort = serialPort ?? throw new ArgumentNullException(nameof(serialPort));
            // This overrides any ReadTimeout set by the caller, so each ReadLine waits at most 1.5
            // s.
            SerialPort.ReadTimeout = SERIAL_READ_TIMEOUT_MS;
            
            try
            {
                if (SerialPort.IsOpen == false)
                {
                    SerialPort.Open();
                    AssertSerialPortReady();
                }
            }
            catch (Exception e)
            {
                _instrumentation.ExceptionOccurredWhileOpeningSerialPort(e, serialPort);
            }
        }

        /// <summary>
        /// Throws only when the port is closed. Every other failure while draining is logged and
        /// swallowed.
        /// </summary>
        private void AssertSerialPortReady()
        {
            try
            {
                
                if (SerialPort.IsOpen == false)
                {
                    _instrumentation.FailedToOpenSerialPort(SerialPort);
                    throw new SerialPortClosedException();
                }

                // Keeps reading until a read returns nothing, so stale bytes from an earlier
                // command are not taken as the reply to the next one. A device that never stops
                // sending keeps this loop running.
                while (string.Empty.Equals(SerialPort.ReadExisting()) == false)
                {
                    Thread.Sleep(10);
                }

                SerialPort.DiscardInBuffer();
                SerialPort.DiscardOutBuffer();
            }
            catch (SerialPortClosedException)
            {
                throw;
            }
            catch (Exception e)
            {
                _instrumentation.ExceptionOccurredWhileAssertingSerialPort(e, SerialPort);
            }
        }

        /// <summary>
        /// Entry point to bootloader mode. Returns bootloader identity.
        /// </summary>
        /// <returns>A string describing bootloader application</returns>
        public string GetBootloaderId()
        {
            // The identifier string is comma separated, and the bootloader id is the text before
            // the first comma. On a failed request the string is empty and the result is an empty
            // string.
            var result = RequestIdentifierString().Split(',').FirstOrDefault();

            _instrumentation.LogBootloaderId(result);
            return result;
        }

        /// <summary>
        /// Returns the chip ID of the device currently in update mode
        /// </summary>
        public string GetChipID()
        {
            // The chip id is the text after the last comma. With no comma, the whole identifier
            // string is returned.
            var identifierString = RequestIdentifierString().Split(',').LastOrDefault();
            var result = identifierString?.TrimStart();

            _instrumentation.LogChipId(result);
            return result;
        }

        /// <summary>
        /// Errors are logged and not rethrown, so the caller cannot tell whether the device
        /// received the reboot command.
        /// </summary>
        public async Task Reboot()
        {
            AssertSerialPortReady();
            try
            {
                SerialPort.Write("r");
                // Waits briefly before closing so the command can leave the port before it is
                // shut.
                await Task.Delay(TimeSpan.FromMilliseconds(100));
                SerialPort.Close();
            }
            catch (Exception e)
            {
                _instrumentation.ExceptionOccurredWhileRebootingDevice(e);
            }
        }

        /// <summary>
        /// Enters update mode. Must be called before requesting id, transmitting firmware or anything else
        /// </summary>
        public void EnterUpdateMode()
        {
            AssertSerialPortReady();
            try
            {
                SerialPort.Write("u");
                // The first line read is discarded, and only the second is checked for "Ready".
                SerialPort.ReadLine();
                var response = SerialPort.ReadLine().Trim();
                
                if (ResponseComparer.Equals(response, "Ready"))
                    return;

                _instrumentation.FailedToSetUpdateModeBootloaderNotReady(response, "Ready");
                throw new BootloaderNotReadyException();
            }
            catch (BootloaderNotReadyException)
            {
                throw;
            }
            catch (Exception e)
            {
                _instrumentation.ExceptionOccurredWhileEnteringUpdateMode(e);
                throw new BootloaderNotReadyException();
            }
        }

        /// <summary>
        /// Transmit firmware to device
        /// </summary>
        /// <param name="data">Firmware file binary</param>
        /// <param name="onCompleted">[optional] Callback when transmission is completed</param>
        /// <param name="onAborted">[optional] Callback when transmission is aborted</param>
        public void TransmitFirmware(in byte[] data, EventHandler<CompletedEventArgs> onCompleted = null, EventHandler<AbortedEventArgs> onAborted = null)
        {
            // Ensure we're still connected
            AssertSerialPortReady();
            
            try
            {
                var modem = new XModemCommunicator()
                {
                    Port = SerialPort,
                    Mode = XModemMode.CRC,
                    Data = data
                };

                if (onCompleted != null)
                    modem.Completed += onCompleted;

                if (onAborted != null)
                    modem.Aborted += onAborted;

                modem.Send();
            }
            catch (Exception e)
            {
                _instrumentation.ExceptionOccurredWhileSendingFirmware(e);
                throw new TransmissionFailedException();
            }
        }

        /// <summary>
        /// Returns an empty string, not null, when the request fails, so callers can split the
        /// result safely.
        /// </summary>
        private string RequestIdentifierString()
        {
            AssertSerialPortReady();
            try
            {
                SerialPort.Write("i");

                //
                // The SerialPort class seemingly drops the first line read
                // if more than one line read operation is executed
                //
                SerialPort.ReadLine();
                var result = SerialPort.ReadLine().Trim();

                _instrumentation.LogIdentifierString(result);
                return result;
            }
            catch (Exception e)
            {
                _instrumentation.ExceptionOccurredWhileRequestingIdentifierString(e);
            }

            return string.Empty;
        }

        /// <summary>
        /// Validates the firmware. The bootloader will send "OK" if the firmware is valid, otherwise it will send the firmware hash it calculated and the firmware hash included in the firmware (hash that was computed before uploading firmware)
        /// </summary>
        public void ValidateFirmware()
        {
            AssertSerialPortReady();
            try
            {
                SerialPort.Write("f");
                // Skipping the echo
                SerialPort.ReadLine();
                // The comparison is case-insensitive, so "ok" is accepted too.
                var response = SerialPort.ReadLine().Trim();
                
                if (ResponseComparer.Equals(response, "OK"))
                    return;

                if (ResponseComparer.Equals(response, "?"))
                {
                    _instrumentation.FailedToValidateFirmwareUnsupportedCommand(response);
                    throw new CommandNotSupportedException('f');
                }

                // Example: "FAIL:1A2B!=3C4D" parses to ["1A2B", "3C4D"]. The first value is what
                // the device computed and the second is the value expected in the file.
                if (response.StartsWith("FAIL:"))
                {
                    //
                    // Response from the bootloader formatted like "FAIL:" + calculatedFirmwareCRC + "!=" + expectedFirmwareCRC
                    // where + means concatenation
                    //
                    var parsedResponse = response.Replace("FAIL:", string.Empty).Replace("!=", " ").Split(' ');
                    _instrumentation.FirmwareValidationFailedInvalidCrc(parsedResponse.LastOrDefault(), parsedResponse.FirstOrDefault());
                    
                    //
                    // First element in parsed response will be the response from device, in other words the CRC it computed when transmitting
                    // Second element in parsed response will be the CRC in the parsed firmware file
                    //
                    if (parsedResponse.Length == 2)
                        throw new InvalidFirmwareHashException(parsedResponse.FirstOrDefault(), parsedResponse.LastOrDefault());
                }

                _instrumentation.FailedToValidateFirmwareUnknownCommand(response);
                throw new UnexpectedResponseException(response);
            }
            catch (CommandNotSupportedException)
            {
                throw;
            }
            catch (InvalidFirmwareHashException)
            {
                throw;
            }
            catch (UnexpectedResponseException)
            {
                throw;
            }
            catch (Exception e)
            {
                _instrumentation.ExceptionOccurredWhileValidatingFirmware(e);
                throw;
            }
        }
        
        #region IDisposable
        /// <inheritdoc/>
        public void Dispose()
        {
            SerialPort?.Close();
            SerialPort?.Dispose();

        }
        #endregion
    }
}
