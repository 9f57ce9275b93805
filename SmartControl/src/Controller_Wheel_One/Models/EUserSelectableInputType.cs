
namespace SmartControl.Controller_Wheel_One.Models
{
    /// <summary>
    /// Enumeration of user selectable types of input over the GUI.
    /// </summary>
    public enum EUserSelectableInputType
    {
        /// <summary>
        /// DigitalInput is 0, so a default value is DigitalInput, not None.
        /// </summary>
        DigitalInput,
        LargeRotaryEncoder,
        JoystickRotaryEncoder,
        Shifter,
        Clutch,
        None,
    }
}
