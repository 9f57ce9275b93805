/*
 * Input ids 0 to 4, the same values as the MagShift EGetInputSetting selectors.
 */
namespace LibEvremex.Sim_MagShift_Shared.Enum
{
    public enum EInputId : byte
    {
        LeverPull = 0,
        LeverPush = 1,
        LeftButton = 2,
        MiddleButton = 3,
        RightButton = 4,
    }
}
