/*
 * Input actions, int-backed with no explicit values, so Empty is 0 and the default. Every other
 * member carries display text.
 */
using System.ComponentModel;

namespace LibEvremex.Sim_Wheel_One.Enum;

public enum EInputAction
{
    [Description] Empty,
    [Description("Press")] Press,
    [Description("Turn")] Turn,
    [Description("Push")] Push,
    [Description("Pull")] Pull,
    [Description("Tilt left")] TiltLeft,
    [Description("Tilt right")] TiltRight,
    [Description("Tilt up")] TiltUp,
    [Description("Tilt down")] TiltDown
} 
