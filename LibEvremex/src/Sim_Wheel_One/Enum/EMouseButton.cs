/*
 * Three mouse buttons with explicit byte values from 0 to 2.
 */
namespace LibEvremex.Sim_Wheel_One.Enum;

public enum EMouseButton : byte
{
    Primary         = 0x00,
    Secondary       = 0x01,
    Middle          = 0x02
}
