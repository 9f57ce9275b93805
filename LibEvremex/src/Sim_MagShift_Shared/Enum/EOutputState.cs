/*
 * Flags in which 0 means both outputs are enabled and each set bit disables one output; 3 disables
 * both.
 */
using System;

namespace LibEvremex.Sim_MagShift_Shared.Enum
{
    [Flags]
    public enum EOutputState
    {
        PrimaryAndSecondaryOutputEnabled = 0,
        PrimaryOutputDisabled = 1,
        SecondaryOutputDisabled = 2
    }
}
