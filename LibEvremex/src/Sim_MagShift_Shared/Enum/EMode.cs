/*
 * Mode byte: Hold is 0 and so is the default; Pulse is 1.
 */
namespace LibEvremex.Sim_MagShift_Shared.Enum
{
    public enum EMode : byte
    {
        Hold,
        Pulse
    }
}
