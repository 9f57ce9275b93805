namespace SmartControl.Hid.Keyboard
{
    /// <summary>
    /// Usage ids of the keys the presets name, from the USB HID usage tables, keyboard/keypad page
    /// (0x07).
    /// </summary>
    public enum KeyUsageCodes : byte
    {
        Return = 0x28,
        Escape = 0x29,
        Spacebar = 0x2C,
        F4 = 0x3D,
        Home = 0x4A,
        End = 0x4D
    }
}
