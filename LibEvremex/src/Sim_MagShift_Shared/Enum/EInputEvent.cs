/*
 * Edge selector byte: rising is 0, falling is 1.
 */
namespace LibEvremex.Sim_MagShift_Shared.Enum
{
    public enum EInputEvent : byte
    {
        RisingEdge,
        FallingEdge
    }
}
