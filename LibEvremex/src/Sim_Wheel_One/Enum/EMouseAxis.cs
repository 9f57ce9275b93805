/*
 * Three mouse axes, 0 to 2, with lower-case descriptions for display.
 */
using System.ComponentModel;

namespace LibEvremex.Sim_Wheel_One.Enum;

public enum EMouseAxis : byte
{
    [Description("horizontal")] X       = 0x00,
    [Description("vertical")]   Y       = 0x01,
    [Description("wheel")]      Wheel   = 0x02
}
