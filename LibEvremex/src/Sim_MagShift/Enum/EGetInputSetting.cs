/*
 * Byte selectors for inputs 0 to 4, with AllInputs at 0xFF to select every input.
 */
namespace LibEvremex.Sim_MagShift.Enum
{
    public enum EGetInputSetting : byte
    {
        LeverPull = 0,
        LeverPush = 1,
        LeftButton = 2,
        MiddleButton = 3,
        RightButton = 4,

        AllInputs = 0xFF
    }
}
