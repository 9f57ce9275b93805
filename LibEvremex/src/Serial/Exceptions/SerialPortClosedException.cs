/*
 * Signals a port that is not open; it is not a BootloaderException, so catches of that base miss
 * it.
 */
using System;

namespace LibEvremex.Serial.Exceptions
{
    class SerialPortClosedException : Exception
    {
        public SerialPortClosedException()
        {
            
        }
    }
}
