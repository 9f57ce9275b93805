/*
 * Two clutch ids, 0 and 1, each tagged as a pulled axis with a display label.
 */
using LibEvremex.Framework;

namespace LibEvremex.Sim_Wheel_One.Enum;

public enum EClutchId : byte
{
    [PhysicalInput(EPhysicalInputType.Axis, EInputAction.Pull, "Left clutch")] Left = 0,
    [PhysicalInput(EPhysicalInputType.Axis, EInputAction.Pull, "Right clutch")] Right = 1
}
