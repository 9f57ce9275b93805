using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace SmartControlLive.Model.RawInput
{
    // From MSDN
    internal struct Rawinputdevicelist
    {
        public IntPtr hDevice;
        public uint dwType;
    }

    // RID_INPUT
    public struct InputData
    {
        public Rawinputheader header;
        public RawData data;
    }

    /// <summary>
    /// Explicit layout with every member at offset 0 overlays mouse, keyboard and HID data as a
    /// union, matching the native RAWINPUT data member; the header type says which one is valid.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct RawData
    {
        [FieldOffset(0)]
        internal Rawmouse mouse;

        [FieldOffset(0)]
        internal Rawkeyboard keyboard;

        [FieldOffset(0)]
        internal Rawhid hid;
    }

    /// <summary>
    /// Command values passed to GetRawInputData to choose between header-only and full input data.
    /// </summary>
    public enum DataCommand : uint
    {
        // Variables to be set to the function in order to create the desired output<br />
        RID_HEADER = 0x10000005,

        RID_INPUT = 0x10000003,
    }

    /// <summary>
    /// Values of the header's dwType that identify which RawData member holds the input.
    /// </summary>
    public static class DeviceType
    {
        // Variable that lets you identify what causes the message WM_INPUT
        public const int RimTypemouse = 0;
        public const int RimTypekeyboard = 1;
        public const int RimTypeHid = 2;
    }

    // Only useful if you wish to get the name of the device. <p/>
    // Not useful for us, but useful for debugging.
    internal enum RawInputDeviceInfo : uint
    {
        /// <summary>
        /// Commands passed to GetRawInputDeviceInfo to select the device name, device info or
        /// preparsed data.
        /// </summary>
        RIDI_DEVICENAME = 0x20000007
    ,

        RIDI_DEVICEINFO = 0x2000000B
    ,

        PREPARSEDDATA = 0x20000005
    }

    // BROADCAST_DEVICEINTERFACE message during A_SETSHOW event
    // https://msdn.microsoft.com/en-us/library/windows/desktop/aa363244(v=vs.85).aspx
    internal struct BroadcastDeviceInterface
    {
        public int DbccSize;
        public BroadcastDeviceType BroadcastDeviceType;
        public int DbccReserved;
        public Guid DbccClassguid;
        /// <summary>
        /// A single char marking the start of the variable-length name; the native structure
        /// carries the full string past this field.
        /// </summary>
        public char DbccName;
    }

    internal enum DeviceNotification : int
    {
        /// <summary>
        /// Flags for RegisterDeviceNotification: the recipient handle is either a window or a
        /// service, and the last value asks for notifications from every interface class.
        /// </summary>
        DEVICE_NOTIFY_WINDOW_HANDLE = 0x00000000,

        DEVICE_NOTIFY_SERVICE_HANDLE = 0x00000001,

        DEVICE_NOTIFY_ALL_INTERFACE_CLASSES = 0x0000004
    }
}
