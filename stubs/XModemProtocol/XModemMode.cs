// A replacement for the third-party XModemProtocol sender over a SerialPort.
// Written from its callers in LibEvremex.

namespace XModemProtocol
{
    /// <summary>
    /// The block check the transfer uses.
    /// </summary>
    public enum XModemMode
    {
        /// <summary>128-byte blocks with a CRC-16 (receiver starts with 'C').</summary>
        CRC
    }
}
