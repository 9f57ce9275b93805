/*
 * Plain settable container for clutch calibration values: Y and Z sleep bounds, X and Y offsets,
 * and start and end angles, with no validation.
 */
namespace LibEvremex.Sim_Wheel_One.Models
{
	public class ClutchCalibration
	{
            public short  SleepYAxisUpperBound { get; set; }
            public short  SleepYAxisLowerBound { get; set; }
            public short  SleepZAxisUpperBound { get; set; }
            public short  SleepZAxisLowerBound { get; set; }
            public short  XOffset              { get; set; }
            public short  YOffset              { get; set; }
            public ushort StartAngle           { get; set; }
            public ushort EndAngle             { get; set; }
	}
}
