/*
 * Byte function types from 0 to 5; Disabled is 0 and the default.
 */
namespace LibEvremex.Sim_Wheel_One.Enum;

public enum ESecondaryFunctionType : byte
{
    Disabled    = 0,
    FnHold      = 1,
    FnToggle    = 2,
    Single      = 3,
    And         = 4,
    Or          = 5
}
