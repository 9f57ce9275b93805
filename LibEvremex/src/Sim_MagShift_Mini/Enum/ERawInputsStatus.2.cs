/*
 * Bit flags for the two optocoupler inputs; both set gives 0x3.
 */
using System;

namespace LibEvremex.Sim_MagShift_Mini.Enum
{
    [Flags]
    public enum ERawInputsStatus : int
    {
        OptoCouplerOneEnabled = 0x1,
        OptoCouplerTwoEnabled = 0x2,
    }
}
