/*
 * Two byte-sized modes; Hold is 0 and so the default.
 */
namespace LibEvremex.Sim_MagShift_Shared.Enum;

public enum EMode : byte
{ 
    Hold,
    Pulse
}
