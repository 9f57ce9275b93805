/*
 * Byte database states from 0 to 3; NotInitialized is the default.
 */
namespace LibEvremex.Sim_Wheel_One.Enum;

public enum ESteerConfigDbStatus : byte
{
    NotInitialized  = 0x00,
    Busy            = 0x01,
    Ready           = 0x02,
    Error           = 0x03,
}
