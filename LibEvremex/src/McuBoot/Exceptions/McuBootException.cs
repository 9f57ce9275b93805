/*
 * Abstract base for errors from the bootloader client, so callers can catch all of them as one
 * type.
 */
using System;

namespace LibEvremex.McuBoot.Exceptions
{
    public abstract class McuBootException : Exception
    {
        protected McuBootException(string message) : base(message)
        {
        }

        protected McuBootException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
