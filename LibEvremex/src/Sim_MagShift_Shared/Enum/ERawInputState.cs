/*
 * Disabled is 0, so an unset value reads as disabled.
 */
namespace LibEvremex.Sim_MagShift_Shared.Enum
{
    public enum ERawInputState
    {
        Disabled, 
        Enabled
    }
}
