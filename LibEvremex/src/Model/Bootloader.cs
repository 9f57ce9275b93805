/*
 * Tracks the serial port of a connected bootloader and publishes its online state through an
 * observable that starts false. SetPort and Disconnect keep Port and IsOnline in step.
 */
using LibEvremex.Framework;
using LibEvremex.Serial;

namespace LibEvremex.Model
{
    public class Bootloader
    {
        public Win32SerialPort? Port { get; private set; }

        public ObservableValue < bool > IsOnline { get; } = new ObservableValue < bool > (false);

        public void SetPort(Win32SerialPort port)
        {
            Port = port;
            // Observers registered on IsOnline are called with true here.
            IsOnline.Update(true);
        }

        public void Disconnect()
        {
            Port = null;
            IsOnline.Update(false);
        }
    }
}
