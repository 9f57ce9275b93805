/*
 * Raised when reading the client's output fails; the message is fixed, and an optional inner
 * exception carries the cause.
 */
using System;

namespace LibEvremex.McuBoot.Exceptions
{
    public class ResponseBufferingFailedException : McuBootException
    {
        private const string DefaultMessage = "Failed to buffer mcumgr-client response";

        public ResponseBufferingFailedException(Exception innerException) : base(DefaultMessage, innerException)
        {
        }

        public ResponseBufferingFailedException() : base(DefaultMessage)
        {
        }
    }
}
