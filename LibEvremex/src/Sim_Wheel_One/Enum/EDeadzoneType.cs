/*
 * Two byte-sized deadzone kinds; FullScale is 0 and so the default.
 */
namespace LibEvremex.Sim_Wheel_One.Enum;

public enum EDeadzoneType : byte
{
    FullScale,
    FirstAndLastPoint
}
