using System;
using System.Runtime.InteropServices;

namespace SmartControlLive.Model.RawInput
{
    /// <summary>
    /// The user32 functions and constants of the raw input API.
    /// </summary>
    internal static class Win32
    {
        public const int RIDEV_INPUTSINK = 0x00000100;
        public const int RI_KEY_BREAK = 0x01;
        public const int RI_KEY_E0 = 0x02;
        public const ushort HID_USAGE_PAGE_GENERIC = 0x01;
        public const ushort HID_USAGE_GENERIC_KEYBOARD = 0x06;
        public const int VK_SHIFT = 0x10;
        public const int VK_CONTROL = 0x11;
        public const int VK_MENU = 0x12;
        public const int VK_LSHIFT = 0xA0;
        public const int VK_RSHIFT = 0xA1;
        public const int VK_LCONTROL = 0xA2;
        public const int VK_RCONTROL = 0xA3;
        public const int VK_LMENU = 0xA4;
        public const int VK_RMENU = 0xA5;
        /// <summary>
        /// The scan code of the right shift key; the left one has 0x2A.
        /// </summary>
        public const int SC_RSHIFT = 0x36;

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool RegisterRawInputDevices(RawInputDevice[] pRawInputDevice, uint numberDevices, uint size);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern uint GetRawInputData(IntPtr hRawInput, DataCommand command, out InputData buffer, ref uint size, uint sizeHeader);
    }
}
