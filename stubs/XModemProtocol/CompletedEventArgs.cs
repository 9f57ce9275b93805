// A replacement for the third-party XModemProtocol sender over a SerialPort.
// Written from its callers in LibEvremex.
using System;

namespace XModemProtocol.EventData
{
    /// <summary>
    /// The receiver acknowledged every block and the end of transmission.
    /// </summary>
    public class CompletedEventArgs : EventArgs
    {
    }
}
