/*
 * Signals that the external client process could not be started. It keeps the start settings used,
 * so a handler can inspect the file name, arguments and working directory.
 */
using System;
using System.Diagnostics;

namespace LibEvremex.McuBoot.Exceptions
{
    public class ProcessFailedException : McuBootException
    {
        private const string DefaultMessage = "Failed to start mcumgr-client.exe";

        /// <summary>
        /// Holds the object passed in, not a copy, so later changes to it show here too.
        /// </summary>
        public readonly ProcessStartInfo ProcessStartInfo;

        public ProcessFailedException(ProcessStartInfo processStartInfo) : base(DefaultMessage)
        {
            ProcessStartInfo = processStartInfo;
        }

        public ProcessFailedException(ProcessStartInfo processStartInfo, Exception innerException) : base(
                DefaultMessage,
                innerException
        )
        {
            ProcessStartInfo = processStartInfo;
        }
    }
}
