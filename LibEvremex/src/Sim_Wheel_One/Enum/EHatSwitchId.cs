/*
 * Four hat switch ids numbered 0 to 3, one byte each.
 */
namespace LibEvremex.Sim_Wheel_One.Enum;

public enum EHatSwitchId : byte
{
    First   = 0,
    Second  = 1,
    Third   = 2,
    Fourth  = 3
}
