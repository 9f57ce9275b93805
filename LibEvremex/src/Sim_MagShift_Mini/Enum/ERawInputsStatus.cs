/*
 * Two bit flags, 1 and 2, that can be combined into a mask.
 */
using System;

namespace LibEvremex.Sim_MagShift_Mini.Enum
{
    [Flags]
    public enum ERawInputsStatus
    {
        OptoCouplerOneEnabled = 1,
        OptoCouplerTwoEnabled = 2
    }
}
