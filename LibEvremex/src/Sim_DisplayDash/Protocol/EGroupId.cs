/*
 * One-byte group ids 0 to 2, for device info and two kinds of configuration.
 */
namespace LibEvremex.Sim_DisplayDash.Protocol
{
    public enum EGroupId : byte
    { 
        DeviceInfo          = 0,
        DeviceConfiguration = 1,
        InputConfiguration  = 2
    }
}
