/*
 * Byte LED colors: Off is 0, and the colors follow as 1 to 7.
 */
namespace LibEvremex.Sim_Wheel_One.Enum;

public enum ELedColor : byte
{
    Off = 0,
    Red,
    Green,
    Blue,
    Yellow,
    Cyan,
    Magenta,
    White
}
