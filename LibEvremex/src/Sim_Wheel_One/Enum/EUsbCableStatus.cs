/*
 * Cable connection state with display text; NotConnected is 0 and the default.
 */
using System.ComponentModel;

namespace LibEvremex.Sim_Wheel_One.Enum;

public enum EUsbCableStatus : byte
{
    [Description("Not connected")]      NotConnected = 0,
    [Description("Connected")]          Connected = 1
}
