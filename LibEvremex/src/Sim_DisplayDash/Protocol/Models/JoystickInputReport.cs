/*
 * Holds one joystick input state: one bit per button, four hat switch directions and the active
 * layer. The setters are internal, so only this library fills them in. Directions run clockwise
 * from Up at 0 to Left at 3, and 0x0F means not pressed.
 */
using System.Collections;

namespace LibEvremex.Sim_DisplayDash.Protocol.Models
{
    public class JoystickInputReport
    {
        public BitArray Buttons { get; internal set; }
        public EHatswitchDirection HatSwitch0 { get; internal set; }
        public EHatswitchDirection HatSwitch1 { get; internal set; }
        public EHatswitchDirection HatSwitch2 { get; internal set; }
        public EHatswitchDirection HatSwitch3 { get; internal set; }
        public byte Layer { get; internal set; }

        public enum EHatswitchDirection : byte
        {
            Up = 0x0,
            Right = 0x01,
            Down = 0x02,
            Left = 0x03,
            None = 0x0F,
        }
    }
}
