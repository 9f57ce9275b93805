/*
 * Raw input flags, one bit each, so several can be combined with bitwise OR.
 */
using System;

namespace LibEvremex.Sim_MagShift.Enum
{
    [Flags]
    public enum ERawInputsStatus
    {
        OptoCouplerOneEnabled = 1,
        OptoCouplerTwoEnabled = 2,
        ButtonLeftEnabled = 4,
        ButtonMiddleEnabled = 8,
        ButtonRightEnabled = 16
    }
}
