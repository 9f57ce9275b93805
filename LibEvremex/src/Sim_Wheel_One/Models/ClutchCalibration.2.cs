/*
 * Plain settable container for clutch calibration values: signed upper and lower sleep bounds for
 * the Y and Z axes, X and Y offsets, and unsigned start and end angles.
 */
using LibEvremex.Sim_Wheel_One.Enum;

namespace LibEvremex.Sim_Wheel_One.Models;

public class ClutchCalibration
{
    #region Properties

    public short SleepYAxisUpperBound { get; set; }

    public short SleepYAxisLowerBound { get; set; }

    public short SleepZAxisUpperBound { get; set; }

    public short SleepZAxisLowerBound { get; set; }

    public short XOffset { get; set; }

    public short YOffset { get; set; }

    public ushort StartAngle { get; set; }

    public ushort EndAngle { get; set; }

    #endregion
}
