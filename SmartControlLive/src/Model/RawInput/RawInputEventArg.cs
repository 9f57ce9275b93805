/*
 * Event arguments carrying one key press, set at construction and read-only afterwards.
 */
using System;

namespace SmartControlLive.Model.RawInput
{
    public class RawInputEventArg : EventArgs
    {
        public RawInputEventArg(KeyPressEvent arg)
        {
            KeyPressEvent = arg;
        }

        public KeyPressEvent KeyPressEvent { get; private set; }
    }
}
