/*
 * Byte status codes from 0 to 6, with display text in their DescriptionAttribute. Ok is 0, so a
 * zero byte or an unset field reads as success.
 */
using System.ComponentModel;

namespace LibEvremex.Sim_Wheel_One.Enum;

public enum EDongleGenericStatusCode : byte
{
    [Description("OK")]                               Ok                 = 0,
    [Description("Invalid report")]                  InvalidReport       = 1,
    [Description("Unknown command")]                 UnknownCommand      = 2,
    [Description("Peer not connected")]              PeerNotConnected    = 3,
    [Description("Steer configuration queue full")]  SteerConfigQueueFull= 4,
    [Description("Peer busy")]                       PeerBusy            = 5,
    [Description("Internal error")]                  InternalError       = 6
}
