using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SmartControlLive.Model.RawInput
{
    /// <summary>
    /// Registers a window for raw keyboard input and turns each WM_INPUT packet into a
    /// KeyPressEvent.
    /// </summary>
    public class RawKeyboard
    {
        public event EventHandler<RawInputEventArg> KeyPressed;

        /// <summary>
        /// Without captureOnlyInForeground the window gets keys while another program has the
        /// focus (RIDEV_INPUTSINK).
        /// </summary>
        public RawKeyboard(IntPtr hwnd, bool captureOnlyInForeground)
        {
            var devices = new[]
            {
                new RawInputDevice
                {
                    UsagePage = Win32.HID_USAGE_PAGE_GENERIC,
                    Usage = Win32.HID_USAGE_GENERIC_KEYBOARD,
                    Flags = captureOnlyInForeground ? 0 : (uint)Win32.RIDEV_INPUTSINK,
                    Target = hwnd
                }
            };

            if (!Win32.RegisterRawInputDevices(devices, (uint)devices.Length, (uint)Marshal.SizeOf(devices[0])))
            {
                throw new ApplicationException("Failed to register the raw keyboard input.");
            }
        }

        /// <summary>
        /// Reads the packet behind a WM_INPUT message; anything but keyboard input is ignored.
        /// </summary>
        public void ProcessRawInput(IntPtr hRawInput)
        {
            uint size = (uint)Marshal.SizeOf(typeof(InputData));
            if (Win32.GetRawInputData(hRawInput, DataCommand.RID_INPUT, out InputData rawBuffer, ref size, (uint)Marshal.SizeOf(typeof(Rawinputheader))) == unchecked((uint)-1))
            {
                return;
            }

            if (rawBuffer.header.dwType != DeviceType.RimTypekeyboard)
            {
                return;
            }

            Rawkeyboard keyboard = rawBuffer.data.keyboard;
            int virtualKey = ToLeftOrRightKey(keyboard.VKey, keyboard.Makecode, keyboard.Flags);

            KeyPressed?.Invoke(this, new RawInputEventArg(new KeyPressEvent
            {
                DeviceHandle = rawBuffer.header.hDevice,
                VKey = virtualKey,
                VKeyName = KeyName(virtualKey),
                KeyPressState = (keyboard.Flags & Win32.RI_KEY_BREAK) != 0 ? "BREAK" : "MAKE"
            }));
        }

        /// <summary>
        /// Shift, control and alt arrive without a side; the scan code or the E0 flag tells it.
        /// </summary>
        private static int ToLeftOrRightKey(int virtualKey, int makeCode, int flags)
        {
            bool isE0 = (flags & Win32.RI_KEY_E0) != 0;
            switch (virtualKey)
            {
                case Win32.VK_SHIFT:
                    return makeCode == Win32.SC_RSHIFT ? Win32.VK_RSHIFT : Win32.VK_LSHIFT;
                case Win32.VK_CONTROL:
                    return isE0 ? Win32.VK_RCONTROL : Win32.VK_LCONTROL;
                case Win32.VK_MENU:
                    return isE0 ? Win32.VK_RMENU : Win32.VK_LMENU;
                default:
                    return virtualKey;
            }
        }

        /// <summary>
        /// The names of the Windows virtual keys without "VK_" ("LCONTROL", "RMENU"); the other
        /// keys by their Keys name in upper case ("NUMPAD1", "D", "F5").
        /// </summary>
        private static string KeyName(int virtualKey)
        {
            switch (virtualKey)
            {
                case Win32.VK_LSHIFT: return "LSHIFT";
                case Win32.VK_RSHIFT: return "RSHIFT";
                case Win32.VK_LCONTROL: return "LCONTROL";
                case Win32.VK_RCONTROL: return "RCONTROL";
                case Win32.VK_LMENU: return "LMENU";
                case Win32.VK_RMENU: return "RMENU";
                default: return ((Keys)virtualKey).ToString().ToUpperInvariant();
            }
        }
    }
}
