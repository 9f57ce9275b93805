/*
 * Holds one saved profile with a settings object per device type, written to XML as the Profile
 * element. The constructor creates the ProfileChanged wrapper and passes it into every sub-profile
 * it builds. Assigning Id or any device property copies the current id onto all non-null
 * sub-profiles through SynchronizeIds and raises ProfileChanged. Equals and GetHashCode compare
 * the id, the device profiles they list, the version fields and the description.
 */
using System;
using System.Xml.Serialization;
using LibEvremex.Framework;
using LibEvremex.Interface;
using LibEvremex.Sim_DisplayDash;
using LibEvremex.Sim_Handbrake_V2;
using LibEvremex.Sim_MagShift;
using LibEvremex.Sim_MagShift_Mini;
using LibEvremex.Sim_Pedals_Racecenter;
using LibEvremex.Sim_Pedals_Sprint;
using LibEvremex.Sim_Pedals_Ultimate;
using LibEvremex.Sim_Wheel_One;

namespace LibEvremex
{
	[Serializable]
	[XmlType(TypeName = "Profile")]
	public class SimProfile
	{
		/// <summary>
		/// Public readonly fields are not written or read by XmlSerializer, so these version
		/// numbers keep their initial values, with Patch at 0, whatever the XML holds.
		/// </summary>
		public readonly int Major = 1;
		public readonly int Minor = 1;
		public readonly int Patch;

		[XmlIgnore] 
		private Guid _id;

		[XmlIgnore] 
		private SimPedalsSprintProfile _simPedalsSprint;

		[XmlIgnore] 
		private SimPedalsUltimateProfile _simPedalsUltimate;

		[XmlIgnore] 
		private SimPedalsRacecenterProfile _simPedalsRacecenter;

		[XmlIgnore] 
		private SimHandbrakeV2Profile _simHandbrakeV2;

		[XmlIgnore] 
		private SimMagShiftProfile _simMagShift;

		[XmlIgnore] 
		private SimMagShiftMiniProfile _simMagShiftMini;

		[XmlIgnore] 
		private SimWheelOneProfile _simWheelOne;

		[XmlIgnore] 
		private SimDisplayDashProfile _simDisplayDash;

		public SimProfile()
		{
			// Created before anything else because the Id and device setters below call Raise on
			// it.
			ProfileChanged = new EventWrapper<object>();

			// Assigned before any sub-profile exists, so SynchronizeIds has nothing to stamp; each
			// device assignment after it copies this id onto its sub-profile.
			Id = Guid.Empty;

			SimPedalsSprint = new SimPedalsSprintProfile(ProfileChanged);
			SimPedalsUltimate = new SimPedalsUltimateProfile(ProfileChanged);
			SimPedalsRacecenter = new SimPedalsRacecenterProfile(ProfileChanged);
			SimHandbrakeV2 = new SimHandbrakeV2Profile(ProfileChanged);
			SimMagShift = new SimMagShiftProfile(ProfileChanged);
			SimMagShiftMini = new SimMagShiftMiniProfile(ProfileChanged);
			SimWheelOne = new SimWheelOneProfile(ProfileChanged);
			SimDisplayDash = new SimDisplayDashProfile(ProfileChanged);
		}

		[XmlIgnore]
		public EventWrapper<object> ProfileChanged;

		/// <summary>
		/// Kept out of XML, so a deserialized profile's id comes only from the constructor or a
		/// later assignment.
		/// </summary>
		[XmlIgnore]
		public Guid Id
		{
			get => _id;
			set
			{
				_id = value;
				SynchronizeIds();
				ProfileChanged.Raise(new object());
			}
		}

		/// <summary>
		/// Written even when null, as an element marked nil.
		/// </summary>
		[XmlElement(IsNullable = true)]
		public string Description { get; set; }

		[XmlElement(ElementName = "SimPedalsSprint")]
		public SimPedalsSprintProfile SimPedalsSprint
		{
			get => _simPedalsSprint;
			// The first four device setters raise ProfileChanged on every assignment, even of the
			// same object.
			set
			{
				_simPedalsSprint = value;
				SynchronizeIds();
				ProfileChanged.Raise(new object());
			}
		}

		[XmlElement(ElementName = "SimPedalsUltimate")]
		public SimPedalsUltimateProfile SimPedalsUltimate
		{
			get => _simPedalsUltimate;
			set
			{
				_simPedalsUltimate = value;
				SynchronizeIds();
				ProfileChanged.Raise(new object());
			}
		}

		[XmlElement(ElementName = "SimPedalsRacecenter")]
		public SimPedalsRacecenterProfile SimPedalsRacecenter
		{
			get => _simPedalsRacecenter;
			set
			{
				_simPedalsRacecenter = value;
				SynchronizeIds();
				ProfileChanged.Raise(new object());
			}
		}

		[XmlElement(ElementName = "SimHandbrakeV2")]
		public SimHandbrakeV2Profile SimHandbrakeV2
		{
			get => _simHandbrakeV2;
			set
			{
				_simHandbrakeV2 = value;
				SynchronizeIds();
				ProfileChanged.Raise(new object());
			}
		}

		[XmlElement(ElementName = "SimMagShift")]
		public SimMagShiftProfile SimMagShift
		{
			get => _simMagShift;
			set
			{
				// This and the following setters skip both the id copy and the event when the new
				// value equals the current one.
				if (Equals(_simMagShift, value))
				{
					return;
				}
				_simMagShift = value;
				SynchronizeIds();
				ProfileChanged.Raise(new object());
			}
		}

		[XmlElement(ElementName = "SimMagShiftMini")]
		public SimMagShiftMiniProfile SimMagShiftMini
		{
			get => _simMagShiftMini;
			set
			{
				if (Equals(_simMagShiftMini, value))
				{
					return;
				}
				_simMagShiftMini = value;
				SynchronizeIds();
				ProfileChanged.Raise(new object());
			}
		}

		[XmlElement(ElementName = "SimWheelOne")]
		public SimWheelOneProfile SimWheelOne
		{
			get => _simWheelOne;
			set
			{
				if (Equals(_simWheelOne, value))
				{
					return;
				}
				_simWheelOne = value;
				SynchronizeIds();
				ProfileChanged.Raise(new object());
			}
		}

		/// <summary>
		/// Without an XmlElement attribute the element name defaults to the property name.
		/// </summary>
		public SimDisplayDashProfile SimDisplayDash
		{
			get => _simDisplayDash;
			set
			{
				if (Equals(_simDisplayDash, value))
				{
					return;
				}
				_simDisplayDash = value;
				SynchronizeIds();
				ProfileChanged.Raise(new object());
			}
		}

		/// <summary>
		/// Copies _id into every sub-profile that is set; null ones are skipped.
		/// </summary>
		private void SynchronizeIds()
		{
			if (_simPedalsSprint != null)
			{
				_simPedalsSprint.ProfileId = _id;
			}
			if (_simMagShift != null)
			{
				_simMagShift.ProfileId = _id;
			}
			if (_simMagShiftMini != null)
			{
				_simMagShiftMini.ProfileId = _id;
			}
			if (_simHandbrakeV2 != null)
			{
				_simHandbrakeV2.ProfileId = _id;
			}
			if (_simPedalsUltimate != null)
			{
				_simPedalsUltimate.ProfileId = _id;
			}
			if (_simPedalsRacecenter != null)
			{
				_simPedalsRacecenter.ProfileId = _id;
			}
			if (_simWheelOne != null)
			{
				_simWheelOne.ProfileId = _id;
			}
			if (_simDisplayDash != null)
			{
				_simDisplayDash.ProfileId = _id;
			}
		}

		/// <summary>
		/// The device decides which sub-profile is its own; the result is true when GetMyProfile
		/// returns non-null for this profile.
		/// </summary>
		public bool ContainsProfileFor(IProfileDevice device)
		{
			var profile = device.GetMyProfile(this);
			return profile != null;
		}

		/// <summary>
		/// Descriptions match when both are null or empty, so null and an empty string count as
		/// equal; other values compare ordinally.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is SimProfile other))
			{
				return false;
			}

			return Id            .Equals(other.Id) &&
			       _simPedalsSprint.Equals(other._simPedalsSprint) &&
			       _simPedalsUltimate.Equals(other._simPedalsUltimate) &&
			       _simPedalsRacecenter.Equals(other._simPedalsRacecenter) &&
			       _simHandbrakeV2.Equals(other._simHandbrakeV2) &&
			       _simMagShift.Equals(other._simMagShift) &&
			       _simMagShiftMini.Equals(other._simMagShiftMini) &&
				   _simWheelOne.Equals(other._simWheelOne) &&
			       Major        .Equals(other.Major) &&
			       Minor.Equals(other.Minor) &&
			       Patch.Equals(other.Patch) &&
			       ((string.IsNullOrEmpty(Description) &&
			         string.IsNullOrEmpty(other.Description)) ||
			        string.Equals(Description, other.Description));
		}

		/// <summary>
		/// Combines these members through an anonymous type's own GetHashCode, which hashes each
		/// member in turn.
		/// </summary>
		public override int GetHashCode()
		{
			return new
			{
				Id,
				_simPedalsSprint,
				_simPedalsUltimate,
				_simPedalsRacecenter,
				_simHandbrakeV2,
				_simMagShift,
				_simMagShiftMini,
				_simWheelOne,
				Major,
				Minor,
				Patch,
				Description
			}.GetHashCode();
		}
	}
}
