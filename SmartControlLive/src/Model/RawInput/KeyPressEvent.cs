using System;

namespace SmartControlLive.Model.RawInput
{
    /// <summary>
    /// One key event from the raw keyboard input: the key's name as the bindings store it
    /// (upper case, e.g. "LCONTROL", "NUMPAD1", "D") and whether it went down ("MAKE") or up
    /// ("BREAK").
    /// </summary>
    public class KeyPressEvent
    {
        public IntPtr DeviceHandle { get; set; }

        public int VKey { get; set; }

        public string VKeyName { get; set; }

        public string KeyPressState { get; set; }

        public override string ToString()
        {
            return $"{VKeyName} {KeyPressState}";
        }
    }
}
