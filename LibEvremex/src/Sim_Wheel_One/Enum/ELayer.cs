/*
 * Two layers, Primary as 0 and Fn as 1, with display descriptions.
 */
using System.ComponentModel;

namespace LibEvremex.Sim_Wheel_One.Enum;

public enum ELayer : byte
{
    [Description("Main (primary layer)")]   Primary     = 0,
    [Description("Fn (secondary layer)")]   Fn          = 1
}
