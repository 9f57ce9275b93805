/*
 * None is 0x0F, set apart from the four directions numbered 0 to 3.
 */
namespace LibEvremex.Sim_Wheel_One.Enum;

/// <summary>
/// Hatswitch directions.
/// </summary>
public enum EHatswitchDirection : byte
{
    Up      = 0x00,
    Right   = 0x01,
    Down    = 0x02,
    Left    = 0x03,
    None    = 0x0F
}
