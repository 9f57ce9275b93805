using System.Collections.Generic;

namespace SmartControl.Hid.Keyboard
{
    /// <summary>
    /// Display names of keyboard usage ids (USB HID usage tables, keyboard/keypad page 0x07), for
    /// the keys AvailableOutputs offers.
    /// </summary>
    public static class Scancodes
    {
        private static readonly Dictionary<byte, string> Names = new Dictionary<byte, string>
        {
            { 0x28, "Enter" }, { 0x29, "Escape" }, { 0x2A, "Backspace" }, { 0x2B, "Tab" },
            { 0x2C, "Space" }, { 0x2D, "-" }, { 0x2E, "=" }, { 0x2F, "[" }, { 0x30, "]" },
            { 0x31, "\\" }, { 0x32, "# (non-US)" }, { 0x33, ";" }, { 0x34, "'" }, { 0x35, "`" },
            { 0x36, "," }, { 0x37, "." }, { 0x38, "/" }, { 0x39, "Caps Lock" },
            { 0x46, "Print Screen" }, { 0x47, "Scroll Lock" }, { 0x48, "Pause" }, { 0x49, "Insert" },
            { 0x4A, "Home" }, { 0x4B, "Page Up" }, { 0x4C, "Delete" }, { 0x4D, "End" },
            { 0x4E, "Page Down" }, { 0x4F, "Right Arrow" }, { 0x50, "Left Arrow" },
            { 0x51, "Down Arrow" }, { 0x52, "Up Arrow" },
            { 0x53, "Num Lock" }, { 0x54, "Keypad /" }, { 0x55, "Keypad *" }, { 0x56, "Keypad -" },
            { 0x57, "Keypad +" }, { 0x58, "Keypad Enter" }, { 0x62, "Keypad 0" }, { 0x63, "Keypad ." },
            { 0x67, "Keypad =" }, { 0xB6, "Keypad (" }, { 0xB7, "Keypad )" }
        };

        /// <summary>
        /// Letters run from 0x04 (A), digits from 0x1E (1) to 0x27 (0), keypad digits from 0x59
        /// (Keypad 1), F1 to F12 from 0x3A and F13 to F24 from 0x68. A code without a name shows
        /// as its hex value.
        /// </summary>
        public static string GetName(byte scancode)
        {
            if (scancode >= 0x04 && scancode <= 0x1D) return ((char)('A' + scancode - 0x04)).ToString();
            if (scancode >= 0x1E && scancode <= 0x27) return ((scancode - 0x1E + 1) % 10).ToString();
            if (scancode >= 0x59 && scancode <= 0x61) return $"Keypad {scancode - 0x59 + 1}";
            if (scancode >= 0x3A && scancode <= 0x45) return $"F{scancode - 0x3A + 1}";
            if (scancode >= 0x68 && scancode <= 0x73) return $"F{scancode - 0x68 + 13}";
            return Names.TryGetValue(scancode, out var name) ? name : $"0x{scancode:X2}";
        }
    }
}
