/*
 * Two edge kinds; RisingEdge is 0 and so the default.
 */
namespace LibEvremex.Sim_MagShift_Shared.Enum;

public enum EInputEvent : byte
{
    RisingEdge,
    FallingEdge
}
