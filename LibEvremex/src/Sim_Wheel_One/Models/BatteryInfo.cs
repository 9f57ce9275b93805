/*
 * Holds one snapshot of USB cable and battery state and compares two snapshots by value. All five
 * properties are mutable and all five take part in Equals.
 */
using System;
using LibEvremex.Sim_Wheel_One.Enum;

namespace LibEvremex.Sim_Wheel_One.Models
{
	public class BatteryInfo : IEquatable<BatteryInfo>
	{
		public EUsbCableStatus    UsbCableStatus     { get; set; }
		public ushort             BatteryPercentage  { get; set; }
		public EBatteryStatus     BatteryStatus      { get; set; }
		public TimeSpan           BatteryTime        { get; set; }
		public EBatteryHealth     BatteryHealth      { get; set; }
		public bool Equals(BatteryInfo other)
		{
			if (other == null)
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			// BatteryTime uses TimeSpan.Equals, so two equal durations match even when they are
			// separate values.
			return UsbCableStatus == other.UsbCableStatus && BatteryPercentage == other.BatteryPercentage && BatteryStatus == other.BatteryStatus && BatteryTime.Equals(other.BatteryTime) && BatteryHealth == other.BatteryHealth;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			// The exact-type check keeps an instance of a derived type from equalling a plain
			// BatteryInfo.
			return obj.GetType() == GetType() && Equals((BatteryInfo) obj);
		}
	}
}
