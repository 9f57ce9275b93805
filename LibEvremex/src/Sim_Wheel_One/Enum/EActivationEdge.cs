/*
 * Byte-sized edge choice; RisingEdge is 0 and so the default.
 */
namespace LibEvremex.Sim_Wheel_One.Enum;

public enum EActivationEdge : byte
{
    RisingEdge,
    FallingEdge
}
