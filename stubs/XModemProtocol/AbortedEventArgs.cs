// A replacement for the third-party XModemProtocol sender over a SerialPort.
// Written from its callers in LibEvremex.
using System;

namespace XModemProtocol.EventData
{
    /// <summary>
    /// The transfer ended without success: cancelled by the receiver, out of retries, or the
    /// port failed.
    /// </summary>
    public class AbortedEventArgs : EventArgs
    {
    }
}
