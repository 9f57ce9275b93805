/*
 * One-byte output behaviours, numbered 0 to 3.
 */
namespace LibEvremex.Sim_DisplayDash
{
    public enum EOutputFunction : byte
    {
        Regular = 0,
        LayerHold = 1,
        LayerSwitch = 2,
        Sleep = 3
    }
}
