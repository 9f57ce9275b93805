/*
 * Five input ids, numbered 0 to 4 in declaration order.
 */
namespace LibEvremex.Sim_MagShift_Shared.Enum;

public enum EInputId : byte
{
    LeverPull,
    LeverPush,
    LeftButton,
    MiddleButton,
    RightButton
}
