/*
 * Bit flags for raw input states; they combine by OR, so 0x4 | 0x10 gives 0x14.
 */
namespace LibEvremex.Sim_MagShift.Enum
{
    using System;

    [Flags]
    public enum ERawInputsStatus : int
    {
        OptoCouplerOneEnabled = 0x1,
        OptoCouplerTwoEnabled = 0x2,
        ButtonLeftEnabled = 0x4,
        ButtonMiddleEnabled = 0x8,
        ButtonRightEnabled = 0x10,
    }
}
