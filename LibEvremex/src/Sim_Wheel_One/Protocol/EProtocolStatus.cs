/*
 * Int-backed status from 0 to 2; NoDevice is 0 and the default.
 */
namespace LibEvremex.Sim_Wheel_One.Protocol;

public enum EProtocolStatus
{
    NoDevice = 0,
    Initializing = 1,
    Ready = 2,
}
