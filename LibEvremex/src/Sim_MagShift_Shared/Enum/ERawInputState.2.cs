/*
 * Int-backed on/off state, with Disabled as 0 and Enabled as 1.
 */
namespace LibEvremex.Sim_MagShift_Shared.Enum;

public enum ERawInputState : int
{
    Disabled = 0,
    Enabled = 1,
}
