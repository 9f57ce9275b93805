using System;
using System.Linq;
using System.Xml.Serialization;
using LibEvremex.Framework;

namespace LibEvremex
{
	/// <summary>
	/// The brake profile contains only 2 fields, which are the deadzone, and calibrated brake force
	/// </summary>
	[Serializable]
	public class BrakeProfileBase : ProfileBase
	{
		/// <summary>
		/// XmlIgnore has no effect on a const, since XmlSerializer never writes constants; the
		/// limit of 100 reaches the base class through the session constructor.
		/// </summary>
		[XmlIgnore]
		private const int MAXIMUM_ALLOWED_DEADZONE_VALUE = 100;

		/// <summary>
		/// The backing field is private, so XmlSerializer never writes it; the value is stored and
		/// restored through the public property.
		/// </summary>
		[XmlIgnore]
		private double _maximumCalibratedForceInKilogram;

		/// <summary>
		/// Empty constructor, used for the serializer
		/// </summary>
		public BrakeProfileBase()
		{
		}

		/// <summary>
		/// Constructor used when creating a new instance from the session
		/// </summary>
		/// <param name="profileChanged"></param>
		public BrakeProfileBase(EventWrapper<Object> profileChanged) : base(profileChanged, MAXIMUM_ALLOWED_DEADZONE_VALUE)
		{
		}

		/// <summary>
		/// Gets the maximum calibrated force in kilogram value
		/// </summary>
		public Double MaximumCalibratedForceInKilogram
		{
			get { return _maximumCalibratedForceInKilogram; }
			set
			{
				// The value is rounded to the nearest whole kilogram with banker's rounding, so
				// 2.5 becomes 2 and 3.5 becomes 4. Equality then compares whole numbers rather
				// than raw input.
				_maximumCalibratedForceInKilogram = Math.Round(value);
				// The change event fires on every set, even when the rounded value is the same as
				// before.
				RaiseProfileChangedEvent();
			}
		}

		/// <summary>
		/// Equal only when the base profile fields are equal and the rounded force matches exactly.
		/// A derived instance passes the cast, so equality depends on which side calls it.
		/// </summary>
		public override bool Equals(Object obj)
		{
			var other = obj as BrakeProfileBase;
			if (other is null) { return false; }

			return (base.Equals(other)) && (_maximumCalibratedForceInKilogram == other._maximumCalibratedForceInKilogram);
		}

		public override int GetHashCode()
		{
			// The hash combines the same two parts that Equals compares, so equal profiles always
			// give the same hash.
			return new { A = base.GetHashCode(), B = _maximumCalibratedForceInKilogram }.GetHashCode();
		}
	}
}
