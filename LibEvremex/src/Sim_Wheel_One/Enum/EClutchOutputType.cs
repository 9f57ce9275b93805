/*
 * Byte clutch output kinds numbered 0 to 3; Unused is the default.
 */
namespace LibEvremex.Sim_Wheel_One.Enum;

public enum EClutchOutputType : byte
{
    Unused,
    AnalogCombined,
    Analog,
    Digital
}
