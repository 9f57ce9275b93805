/*
 * Int-backed kinds of physical control with lower-case display text. Unknown is 0 and so the
 * default.
 */
using System.ComponentModel;

namespace LibEvremex.Sim_Wheel_One.Enum;

public enum EPhysicalInputType
{
    [Description]               Unknown = 0,
    [Description("button")]     Button,
    [Description("axis")]       Axis,
    [Description("shifter")]    Shifter,
    [Description("rotary encoder")] RotaryEncoder,
    [Description("7-way switch")] SevenWaySwitch,
}
