/*
 * Two byte values: Active is 0 and the default, Inactive is 1.
 */
namespace LibEvremex.Sim_Wheel_One.Enum;

public enum EProfile : byte
{
    Active      = 0,
    Inactive    = 1
}
