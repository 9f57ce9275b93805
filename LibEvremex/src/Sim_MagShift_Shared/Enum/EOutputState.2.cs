/*
 * Flags: 0 leaves both outputs enabled, and 3 disables both.
 */
using System;

namespace LibEvremex.Sim_MagShift_Shared.Enum;

[Flags]
public enum EOutputState : int
{
    PrimaryAndSecondaryOutputEnabled = 0,
    PrimaryOutputDisabled = 1 << 0,
    SecondaryOutputDisabled = 1 << 1,
}
