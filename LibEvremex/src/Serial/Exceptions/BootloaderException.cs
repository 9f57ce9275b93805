/*
 * Defines the exceptions the bootloader communicator throws, all derived from one abstract base so
 * a single catch covers them. Two of them carry no data, while three keep the command, the reply
 * or the hashes that caused the failure.
 */
using System;

namespace LibEvremex.Serial.Exceptions
{
    public abstract class BootloaderException : Exception
    {
        protected BootloaderException()
        {
        }
    }

    public class TransmissionFailedException : BootloaderException
    {
        public TransmissionFailedException()
        {
            
        }
    }

    /// <summary>
    /// ValidateFirmware throws this with 'f' when the device replies "?". The char overload stores
    /// the command as a one-character string.
    /// </summary>
    public class CommandNotSupportedException : BootloaderException
    {
        public string Command;
        
        public CommandNotSupportedException(char command)
            : this(command.ToString())
        {
        }

        public CommandNotSupportedException(string command)
        {
            Command = command;
        }
    }

    public class BootloaderNotReadyException : BootloaderException
    {
        public BootloaderNotReadyException()
        {
            
        }
    }

    public class UnexpectedResponseException : BootloaderException
    {
        public readonly string Response;

        public UnexpectedResponseException(string response)
        {
            Response = response;
        }
    }

    /// <summary>
    /// ValidateFirmware builds this from a "FAIL:a!=b" reply, passing the part before "!=" first
    /// and the part after it second. It only does so when exactly two parts result.
    /// </summary>
    public class InvalidFirmwareHashException : BootloaderException
    {
        public readonly string ExpectedFirmwareHash;
        public readonly string ActualFirmwareHash;

        public InvalidFirmwareHashException(string expectedFirmwareHash, string actualFirmwareHash)
        {
            ExpectedFirmwareHash = expectedFirmwareHash;
            ActualFirmwareHash = actualFirmwareHash;
        }
    }
}
