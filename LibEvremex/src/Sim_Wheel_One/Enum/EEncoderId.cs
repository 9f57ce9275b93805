/*
 * Six encoder ids, 0 to 5, each tagged as a turned rotary encoder with a display label.
 */
using LibEvremex.Framework;

namespace LibEvremex.Sim_Wheel_One.Enum;

public enum EEncoderId : byte
{
    [PhysicalInput(EPhysicalInputType.RotaryEncoder, EInputAction.Turn, "Top left encoder")] TopLeft = 0,
    [PhysicalInput(EPhysicalInputType.RotaryEncoder, EInputAction.Turn, "Bottom left encoder")] BottomLeft = 1,
    [PhysicalInput(EPhysicalInputType.RotaryEncoder, EInputAction.Turn, "Top right encoder")] TopRight = 2,
    [PhysicalInput(EPhysicalInputType.RotaryEncoder, EInputAction.Turn, "Bottom right encoder")] BottomRight = 3,
    /// <summary>
    /// CenterLeft and CenterRight carry the 7-way switch labels. The turn of each switch is listed
    /// here, while its press and tilts are in EDigitalInputId at 18 to 27.
    /// </summary>
    [PhysicalInput(EPhysicalInputType.RotaryEncoder, EInputAction.Turn, "Left 7-way switch")] CenterLeft = 4,
    [PhysicalInput(EPhysicalInputType.RotaryEncoder, EInputAction.Turn, "Right 7-way switch")] CenterRight = 5
}
