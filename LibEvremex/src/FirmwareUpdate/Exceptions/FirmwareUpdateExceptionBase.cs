/*
 * Abstract base of the firmware update exceptions; it only forwards the message to Exception.
 */
using System;
using System.CodeDom.Compiler;

namespace LibEvremex.FirmwareUpdate.Exceptions
{
    public abstract class FirmwareUpdateExceptionBase : Exception
    {
        protected FirmwareUpdateExceptionBase(string message) : base(message) { }
    }
}
