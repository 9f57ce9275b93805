/*
 * Drives a bootloader over a serial port with single-letter commands: 'i' to identify, 'u' to
 * enter update mode, 'f' to validate firmware and 'r' to reboot, plus an XMODEM-CRC firmware
 * transfer. Every command first calls AssertSerialPortReady, which throws if the port is closed
 * and drains pending input. Commands that expect an answer discard the first line as the echo and
 * take the second, trimmed line as the reply. Identifiers are requested lazily and cached. The
 * instance owns the port and disposes it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using LibEvremex.Serial.Exceptions;
using XModemProtocol;
using XModemProtocol.EventData;
using System.IO.Ports;

namespace LibEvremex.Serial
{
    public class LegacyBootloader : IDisposable
    {
        /// <summary>
        /// Each ReadLine below waits at most this long. A silent device makes ReadLine throw
        /// TimeoutException, which each command's own catch then handles.
        /// </summary>
        private const int SerialReadTimeoutMs = 1500;
        private const int SerialWriteTimeoutMs = 500;

        private readonly SerialPort _serialPort;

        private string _bootloaderId;
        private string _chipId;
        private readonly BootloaderCommunicatorInstrumentation _instrumentation = new BootloaderCommunicatorInstrumentation();
        private readonly StringComparer _responseComparer = StringComparer.OrdinalIgnoreCase;

        /// <summary>
        /// Timeouts are set before opening so that they apply from the first read. Exceptions from
        /// Open or AssertSerialPortReady, including SerialPortClosedException, are logged and not
        /// rethrown, so construction always succeeds. If the port stayed closed, the next command
        /// throws from AssertSerialPortReady.
        /// </summary>
        public LegacyBootloader(SerialPort serialPort)
        {
            _serialPort = serialPort ?? throw new ArgumentNullException(nameof(serialPort));
            _serialPort.ReadTimeout = SerialReadTimeoutMs;
            _serialPort.WriteTimeout = SerialWriteTimeoutMs;
            try
            {
                if (!_serialPort.IsOpen)
                    _serialPort.Open();
                AssertSerialPortReady();
            }
            catch (Exception exception)
            {
                _instrumentation.ExceptionOccurredWhileOpeningSerialPort(exception, serialPort);
            }
        }

        /// <summary>
        /// Identify fills both identifiers from one request, so reading this property also caches
        /// ChipId. A failed request leaves both empty, and the next read tries again.
        /// </summary>
        public string BootloaderId
        {
            get
            {
                if (string.IsNullOrEmpty(_bootloaderId))
                    Identify();
                return _bootloaderId;
            }
        }

        public string ChipId
        {
            get
            {
                if (string.IsNullOrEmpty(_chipId))
                    Identify();
                return _chipId;
            }
        }

        public void Dispose()
        {
            _serialPort?.Dispose();
        }

        private void Identify()
        {
            // Example: the reply "A1, B2" splits into "A1" and " B2", which gives BootloaderId
            // "A1" and ChipId "B2". A reply without a comma yields one element, so both properties
            // get the same string.
            var identifierString = RequestIdentifierString().Split(',');
            _bootloaderId = identifierString.FirstOrDefault()?.Trim();
            _chipId = identifierString.LastOrDefault()?.TrimStart();
        }

        private void AssertSerialPortReady()
        {
            try
            {
                if (!_serialPort.IsOpen)
                {
                    _instrumentation.FailedToOpenSerialPort(_serialPort);
                    throw new SerialPortClosedException();
                }

                //  Clear out the input buffer as some boards send CRLF after connecting
                while (!string.Empty.Equals(_serialPort.ReadExisting()))
                {
                    // The pause lets bytes still in transit arrive, so the loop ends only once a
                    // read finds nothing.
                    Thread.Sleep(10);
                }

                // Drops input that arrived after the last empty read, and any unsent output, so
                // the next ReadLine sees only the reply to the command about to be written.
                _serialPort.DiscardInBuffer();
                _serialPort.DiscardOutBuffer();
            }
            catch (SerialPortClosedException)
            {
                throw;
            }
            catch (Exception exception)
            {
                // Only a closed port stops the caller. Other failures here, such as an IO error
                // while draining, are logged and the command goes on.
                _instrumentation.ExceptionOccurredWhileAssertingSerialPort(exception, _serialPort);
            }
        }

        public void Reboot()
        {
            AssertSerialPortReady();
            try
            {
                // No reply is read. Once Close succeeds, every later command on this instance
                // throws SerialPortClosedException.
                _serialPort.Write("r");
                _serialPort.Close();
            }
            catch (IOException)
            {
                //  ignore, happens when the device really does restart
            }
            catch (Exception exception)
            {
                _instrumentation.ExceptionOccurredWhileRebootingDevice(exception);
            }
        }

        public void EnterUpdateMode()
        {
            AssertSerialPortReady();

            try
            {
                // The first line is the device echoing the command and only the second is the
                // reply. "Ready" matches in any letter case.
                _serialPort.Write("u");
                _serialPort.ReadLine(); // echo
                var response = _serialPort.ReadLine().Trim();
                if (_responseComparer.Equals(response, "Ready"))
                {
                    return;
                }
                
                _instrumentation.FailedToSetUpdateModeBootloaderNotReady(response, "Ready");
                throw new BootloaderNotReadyException();
            }
            catch (BootloaderNotReadyException)
            {
                throw;
            }
            catch (Exception exception)
            {
                // A timeout or IO error is only logged and the method returns normally. Only a
                // reply other than Ready raises BootloaderNotReadyException.
                _instrumentation.ExceptionOccurredWhileEnteringUpdateMode(exception);
            }
        }

        public void TransmitFirmware(in byte[] data, EventHandler<CompletedEventArgs> onCompleted = null, EventHandler<AbortedEventArgs> onAborted = null)
        {
            AssertSerialPortReady();

            try
            {
                // The transfer runs on this same open port in CRC mode. Handlers are attached
                // before Send so that they receive its Completed and Aborted events.
                var communicator = new XModemCommunicator
                {
                    Port = _serialPort,
                    Mode = XModemMode.CRC,
                    Data = data
                };

                if (onCompleted != null)
                    communicator.Completed += onCompleted;

                if (onAborted != null)
                    communicator.Aborted += onAborted;

                communicator.Send();
            }
            catch (Exception exception)
            {
                // Every failure, including one from Send, is logged with its details and replaced
                // by TransmissionFailedException, which does not carry the original exception.
                _instrumentation.ExceptionOccurredWhileSendingFirmware(exception);
                throw new TransmissionFailedException();
            }
        }

        private string RequestIdentifierString()
        {
            AssertSerialPortReady();
            try
            {
                _serialPort.Write("i");
                _serialPort.ReadLine(); // echo
                var result = _serialPort.ReadLine().Trim();
                _instrumentation.LogIdentifierString(result);
                return result;
            }
            catch (Exception exception)
            {
                _instrumentation.ExceptionOccurredWhileRequestingIdentifierString(exception);
            }

            // Reached only after a caught failure. Identify splits this into a single empty
            // element, which leaves both identifiers empty.
            return string.Empty;
        }

        public void ValidateFirmware()
        {
            AssertSerialPortReady();
            try
            {
                _serialPort.Write("f");
                _serialPort.ReadLine(); // echo
                var response = _serialPort.ReadLine().Trim();

                // OK and ? are compared without regard to case, while the FAIL: prefix check below
                // is case-sensitive.
                if (_responseComparer.Equals(response, "OK"))
                {
                    return;
                }

                if (_responseComparer.Equals(response, "?"))
                {
                    _instrumentation.FailedToValidateFirmwareUnsupportedCommand(response);
                    throw new CommandNotSupportedException('f');
                }

                if (response.StartsWith("FAIL:"))
                {
                    // Example: "FAIL:1234!=ABCD" loses its prefix, "!=" becomes a space, and the
                    // split gives ["1234", "ABCD"]. The log treats the first value as expected and
                    // the last as actual. With extra spaces, as in "FAIL: 1234 != ABCD", the split
                    // yields 5 elements, so the reply falls through to
                    // UnexpectedResponseException.
                    var values = response.Replace("FAIL:", string.Empty).Replace("!=", " ").Split(' ');
                    _instrumentation.FirmwareValidationFailedInvalidCrc(values.LastOrDefault(), values.FirstOrDefault());

                    if (values.Length == 2)
                        throw new InvalidFirmwareHashException(values.FirstOrDefault(), values.LastOrDefault());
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
            catch (Exception exception)
            {
                // Timeouts and IO errors are logged and rethrown too, so firmware that was not
                // validated is never taken as valid.
                _instrumentation.ExceptionOccurredWhileValidatingFirmware(exception);
                throw;
            }
        }
    }
}
