/*
 * Byte-sized activation type; Hold is 0 and so the default.
 */
namespace LibEvremex.Sim_Wheel_One.Enum;

public enum EActivationType : byte
{
    Hold,
    Pulse
}
