/*
 * Holds one set of pedal settings as plain settable integers, with no validation or range checks.
 * Throttle and clutch each have bottom and top deadzones and six profile points named 0 to 100 in
 * steps of 20. The brake group has a bottom deadzone and MaximumForce instead of a top deadzone.
 */
using Dapper;
using LibEvremex.Enum;
using System.Data.SQLite;

namespace LibEvremex
{
	/// <summary>
	/// Has exactly the same property names and types as SimPedalsRacecenter, so values can be
	/// copied between the two field by field.
	/// </summary>
	public class SimPedalsUltimate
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
