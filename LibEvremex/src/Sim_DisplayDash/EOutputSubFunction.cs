/*
 * One-byte output kinds, numbered 0 to 5: joystick, keyboard, media and mouse.
 */
namespace LibEvremex.Sim_DisplayDash
{
    public enum EOutputSubFunction : byte
    {
        JoystickButton = 0,
        JoystickHatSwitch = 1,
        Keyboard = 2,
        ConsumerMedia = 3,
        MouseButton = 4,
        MouseMove = 5
    }
}
