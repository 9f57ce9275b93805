/*
 * Two shifter ids, 0 and 1, each tagged as a shifter with the Empty action and a label.
 */
using LibEvremex.Framework;

namespace LibEvremex.Sim_Wheel_One.Enum;

public enum EShifterId : byte
{
    [PhysicalInput(EPhysicalInputType.Shifter, EInputAction.Empty, "Left shifter")] Left = 0,
    [PhysicalInput(EPhysicalInputType.Shifter, EInputAction.Empty, "Right shifter")] Right = 1
}
