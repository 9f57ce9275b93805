/*
 * One-byte function selector: Single is 0, And is 1, Or is 2.
 */
namespace LibEvremex.Sim_MagShift_Shared.Enum
{
    public enum EFunction : byte
    {
        Single,
        And,
        Or
    }
}
