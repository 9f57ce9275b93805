/*
 * Byte selectors for the two levers, 0 and 1, and 0xFF for all inputs.
 */
namespace LibEvremex.Sim_MagShift_Mini.Enum
{
    public enum EGetInputSetting : byte
    {
        LeverPull = 0,
        LeverPush = 1,
        AllInputs = 0xFF
    }
}
