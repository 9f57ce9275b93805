/*
 * Byte health codes with explicit values from 0x00 to 0x0B. Each carries a DescriptionAttribute
 * holding its display text.
 */
using System.ComponentModel;

namespace LibEvremex.Sim_Wheel_One.Enum;

public enum EBatteryHealth : byte
{
    /// <summary>
    /// Unknown is 0, so an enum field that was never set reads as Unknown.
    /// </summary>
    [Description("Unknown")]              Unknown           = 0x00,
    [Description("Good")]                 Good              = 0x01,
    [Description("Overheat")]             Overheat          = 0x02,
    [Description("Overvoltage")]          Overvoltage       = 0x03,
    [Description("Unspecified failure")]  UnspecifiedFailure= 0x04,
    [Description("Cold")]                 Cold              = 0x05,
    /// <summary>
    /// The description text can differ from the member name: WatchdogTimerExpire reads as "Watchdog
    /// timer expired".
    /// </summary>
    [Description("Watchdog timer expired")]WatchdogTimerExpire = 0x06,
    [Description("Safety timer expired")] SafetyTimerExpire = 0x07,
    [Description("Calibration required")] CalibrationRequired = 0x08,
    [Description("Warm")]                 Warm              = 0x09,
    [Description("Cool")]                 Cool              = 0x0A,
    [Description("Hot")]                  Hot               = 0x0B
}
