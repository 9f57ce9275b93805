/*
 * Numbers every digital input of the wheel from 0 to 33 without gaps. Each member carries a
 * PhysicalInput attribute giving the control type, the action and a display label. Several members
 * share one label and differ only in action, as the 7-way switch and shifter members do. The same
 * labels appear on EEncoderId and EClutchId, which tie these digital entries to the encoder turns
 * and clutch axes of the same controls.
 */
using LibEvremex.Framework;

namespace LibEvremex.Sim_Wheel_One.Enum;

public enum EDigitalInputId : byte
{
    /// <summary>
    /// Plain buttons take ids 0 to 13 and are labelled Button 1 to Button 14, so the label number
    /// is id + 1. The order interleaves clusters, with the center cluster buttons at 5, 6, 12 and
    /// 13.
    /// </summary>
    [PhysicalInput(EPhysicalInputType.Button,           EInputAction.Press,     "Button 1")]         TopLeftClusterTopLeftButton     = 0,
    [PhysicalInput(EPhysicalInputType.Button,           EInputAction.Press,     "Button 2")]         TopLeftClusterTopMiddleButton   = 1,
    [PhysicalInput(EPhysicalInputType.Button,           EInputAction.Press,     "Button 3")]         TopLeftClusterTopRightButton    = 2,
    [PhysicalInput(EPhysicalInputType.Button,           EInputAction.Press,     "Button 4")]         TopLeftClusterBottomLeftButton  = 3,
    [PhysicalInput(EPhysicalInputType.Button,           EInputAction.Press,     "Button 5")]         TopLeftClusterBottomRightButton = 4,
    [PhysicalInput(EPhysicalInputType.Button,           EInputAction.Press,     "Button 6")]         CenterClusterTopLeftButton      = 5,
    [PhysicalInput(EPhysicalInputType.Button,           EInputAction.Press,     "Button 7")]         CenterClusterBottomLeftButton   = 6,
    [PhysicalInput(EPhysicalInputType.Button,           EInputAction.Press,     "Button 8")]         TopRightClusterTopLeftButton    = 7,
    [PhysicalInput(EPhysicalInputType.Button,           EInputAction.Press,     "Button 9")]         TopRightClusterTopMiddleButton  = 8,
    [PhysicalInput(EPhysicalInputType.Button,           EInputAction.Press,     "Button 10")]        TopRightClusterTopRightButton   = 9,
    [PhysicalInput(EPhysicalInputType.Button,           EInputAction.Press,     "Button 11")]        TopRightClusterBottomLeftButton = 10,
    [PhysicalInput(EPhysicalInputType.Button,           EInputAction.Press,     "Button 12")]        TopRightClusterBottomRightButton = 11,
    [PhysicalInput(EPhysicalInputType.Button,           EInputAction.Press,     "Button 13")]        CenterClusterTopRightButton     = 12,
    [PhysicalInput(EPhysicalInputType.Button,           EInputAction.Press,     "Button 14")]        CenterClusterBottomRightButton  = 13,
    /// <summary>
    /// Encoder pushes use the RotaryEncoder type with the Press action and take ids 14 to 17.
    /// </summary>
    [PhysicalInput(EPhysicalInputType.RotaryEncoder,    EInputAction.Press,     "Top left encoder")]    TopLeftRotaryEncoderPush        = 14,
    [PhysicalInput(EPhysicalInputType.RotaryEncoder,    EInputAction.Press,     "Bottom left encoder")] BottomLeftRotaryEncoderPush     = 15,
    [PhysicalInput(EPhysicalInputType.RotaryEncoder,    EInputAction.Press,     "Top right encoder")]   TopRightRotaryEncoderPush       = 16,
    [PhysicalInput(EPhysicalInputType.RotaryEncoder,    EInputAction.Press,     "Bottom right encoder")]BottomRightRotaryEncoderPush    = 17,
    /// <summary>
    /// Each 7-way switch takes five consecutive ids in the order press, up, right, down, left. The
    /// left switch uses 18 to 22 and the right uses 23 to 27, so a right-hand id is the matching
    /// left one plus 5.
    /// </summary>
    [PhysicalInput(EPhysicalInputType.SevenWaySwitch,   EInputAction.Press,     "Left 7-way switch")]   LeftJoystickPush                = 18,
    [PhysicalInput(EPhysicalInputType.SevenWaySwitch,   EInputAction.TiltUp,    "Left 7-way switch")]   LeftJoystickUp                  = 19,
    [PhysicalInput(EPhysicalInputType.SevenWaySwitch,   EInputAction.TiltRight, "Left 7-way switch")]   LeftJoystickRight               = 20,
    [PhysicalInput(EPhysicalInputType.SevenWaySwitch,   EInputAction.TiltDown,  "Left 7-way switch")]   LeftJoystickDown                = 21,
    [PhysicalInput(EPhysicalInputType.SevenWaySwitch,   EInputAction.TiltLeft,  "Left 7-way switch")]   LeftJoystickLeft                = 22,
    [PhysicalInput(EPhysicalInputType.SevenWaySwitch,   EInputAction.Press,     "Right 7-way switch")]  RightJoystickPush               = 23,
    [PhysicalInput(EPhysicalInputType.SevenWaySwitch,   EInputAction.TiltUp,    "Right 7-way switch")]  RightJoystickUp                 = 24,
    [PhysicalInput(EPhysicalInputType.SevenWaySwitch,   EInputAction.TiltRight, "Right 7-way switch")]  RightJoystickRight              = 25,
    [PhysicalInput(EPhysicalInputType.SevenWaySwitch,   EInputAction.TiltDown,  "Right 7-way switch")]  RightJoystickDown               = 26,
    [PhysicalInput(EPhysicalInputType.SevenWaySwitch,   EInputAction.TiltLeft,  "Right 7-way switch")]  RightJoystickLeft               = 27,
    /// <summary>
    /// Each shifter has a pull id followed by a push id: left is 28 and 29, right is 30 and 31.
    /// </summary>
    [PhysicalInput(EPhysicalInputType.Button,           EInputAction.Pull,      "Left shifter")]        LeftShifterPull                 = 28,
    [PhysicalInput(EPhysicalInputType.Button,           EInputAction.Push,      "Left shifter")]        LeftShifterPush                 = 29,
    [PhysicalInput(EPhysicalInputType.Button,           EInputAction.Pull,      "Right shifter")]       RightShifterPull                = 30,
    [PhysicalInput(EPhysicalInputType.Button,           EInputAction.Push,      "Right shifter")]       RightShifterPush                = 31,
    /// <summary>
    /// The clutches appear here as Button-type pulls with ids 32 and 33, while EClutchId tags the
    /// same labels as axes.
    /// </summary>
    [PhysicalInput(EPhysicalInputType.Button,           EInputAction.Pull,      "Left clutch")]         LeftClutch                      = 32,
    [PhysicalInput(EPhysicalInputType.Button,           EInputAction.Pull,      "Right clutch")]        RightClutch                     = 33
}
