using LibEvremex.Framework;

namespace LibEvremex.Sim_Wheel_One.Enum;

/// <summary>
/// 7-way switch ID.
/// Selects 7-way switch of joystick data frame.
/// </summary>
public enum EJoystickId : byte
{
    /// <summary>
    /// EInputAction.Empty is used because the whole switch is meant, not one action.
    /// </summary>
    [PhysicalInput(EPhysicalInputType.SevenWaySwitch, EInputAction.Empty, "Left 7-way switch")]
    Left    = 0,
    
    [PhysicalInput(EPhysicalInputType.SevenWaySwitch, EInputAction.Empty, "Right 7-way switch")]
    Right   = 1
}
