/*
 * Holds one set of pedal settings as plain settable integers, with no validation or range checks.
 * The throttle and clutch groups each have a bottom and a top deadzone plus six profile points
 * named 0, 20, 40, 60, 80 and 100. The brake group has a bottom deadzone and MaximumForce in place
 * of a top deadzone.
 */
using System.Data.SQLite;
using Dapper;
using LibEvremex.Enum;

namespace LibEvremex
{
	/// <summary>
	/// Has exactly the same property names and types as SimPedalsUltimate, so code that copies
	/// values between the two can map them one to one.
	/// </summary>
	public class SimPedalsRacecenter
	{
		public int ThrottleDeadzoneBottom { get; set; }
		public int ThrottleDeadzoneTop { get; set; }
		public int ThrottleProfileZero { get; set; }
		public int ThrottleProfileTwenty { get; set; }
		public int ThrottleProfileFourty { get; set; }
		public int ThrottleProfileSixty { get; set; }
		public int ThrottleProfileEighty { get; set; }
		public int ThrottleProfileHundred { get; set; }

		public int BrakeDeadzoneBottom { get; set; }
		/// <summary>
		/// This sits in the brake group, where the throttle and clutch groups have a top deadzone.
		/// </summary>
		public int MaximumForce { get; set; }
		public int BrakeProfileZero { get; set; }
		public int BrakeProfileTwenty { get; set; }
		public int BrakeProfileFourty { get; set; }
		public int BrakeProfileSixty { get; set; }
		public int BrakeProfileEighty { get; set; }
		public int BrakeProfileHundred { get; set; }

		public int ClutchDeadzoneBottom { get; set; }
		public int ClutchDeadzoneTop { get; set; }
		public int ClutchProfileZero { get; set; }
		public int ClutchProfileTwenty { get; set; }
		public int ClutchProfileFourty { get; set; }
		public int ClutchProfileSixty { get; set; }
		public int ClutchProfileEighty { get; set; }
		public int ClutchProfileHundred { get; set; }
	}
}
