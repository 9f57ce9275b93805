/*
 * Plain settable container for five shifter calibration thresholds, with no validation.
 */
using LibEvremex.Sim_Wheel_One.Protocol.Common;

namespace LibEvremex.Sim_Wheel_One.Models
{
	public class ShifterCalibration
	{
            public  short DirectionThreshold      { get; set; }
            public  short ActiveThreshold         { get; set; }
            public  short InactiveThreshold       { get; set; }
            public  short LowerSleepThreshold     { get; set; }
            public  short UpperSleepThreshold     { get; set; }
	}
}
