/*
 * Byte charge states numbered 0 to 4; Unknown is the default.
 */
namespace LibEvremex.Sim_Wheel_One.Enum;

public enum EBatteryStatus : byte
{ 
    Unknown,
    Charging,
    Discharging,
    NotCharging,
    Full
}
