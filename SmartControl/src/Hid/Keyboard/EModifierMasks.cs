using System;

namespace SmartControl.Hid.Keyboard
{
    /// <summary>
    /// Byte enumeration of which bit mask value to set
    /// when constructing a keyboard HID byte[] array
    /// for keyboard modifier keys as defined by the
    /// USB HID standard.
    /// </summary>
    [Flags]
    public enum EModifierMasks : byte
    {
        /// <summary>
        /// There is one bit per modifier, so values combine with |. For example, LeftCtrl |
        /// RightShift is 0b00100001, or 33.
        /// </summary>
        None        = 0b00000000,
        LeftCtrl    = 0b00000001,
        LeftShift   = 0b00000010,
        LeftAlt     = 0b00000100,
        LeftGui     = 0b00001000,
        RightCtrl   = 0b00010000,
        RightShift  = 0b00100000,
        RightAlt    = 0b01000000,
        RightGui    = 0b10000000
    }
}
