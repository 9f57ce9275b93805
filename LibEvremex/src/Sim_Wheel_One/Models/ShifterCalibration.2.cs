/*
 * Plain settable container for five signed shifter thresholds: direction, active, inactive, and
 * lower and upper sleep.
 */
using LibEvremex.Sim_Wheel_One.Enum;

namespace LibEvremex.Sim_Wheel_One.Models;

public class ShifterCalibration
{
    #region Properties

    public short DirectionThreshold { get; set; }

    public short ActiveThreshold { get; set; }

    public short InactiveThreshold { get; set; }

    public short LowerSleepThreshold { get; set; }

    public short UpperSleepThreshold { get; set; }

    #endregion
}
