/*
 * An XML-serializable profile that groups one settings object per device type. The same
 * ProfileChanged wrapper is handed to every device profile it creates. Setting Id or any device
 * profile copies the profile's Id into every non-null device profile through SynchronizeIds and
 * then raises ProfileChanged. Equals and GetHashCode both cover Id, all device profiles, the
 * version fields and Description.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using LibEvremex.Database;
using LibEvremex.Framework;
using LibEvremex.Sim_MagShift;
using LibEvremex.Sim_MagShift_Mini;
using LibEvremex.Sim_Pedals_Racecenter;
using LibEvremex.Sim_Pedals_Sprint;
using LibEvremex.Sim_Pedals_Ultimate;
using LibEvremex.Sim_Wheel_One;

namespace LibEvremex
{
    /// <summary>
    /// Shares the XML type name Profile with SimProfile; Version joins the mutable fields, so Major
    /// 1, Minor 2, Patch 0 yields "1.2.0", and XmlIgnore keeps it out of the XML.
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "Profile")]
    public class SimProfileBase
    {
        public int Major = 1;
        public int Minor = 2;
        public int Patch;

        [XmlIgnore]
        public string Version => $"{Major}.{Minor}.{Patch}";
    }

    [Serializable]
    [XmlType(TypeName = "Profile")]
    public class SimProfile
    {
        /// <summary>
        /// XmlSerializer does not write readonly fields, so this 1.1.0 version is fixed in code and
        /// never read from or written to a file.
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

        /// <summary>
        /// Id is XmlIgnore, so a deserialized profile keeps the Guid.Empty set by the constructor
        /// until a caller assigns an Id.
        /// </summary>
        [XmlIgnore]
        public Guid Id {
            get => _id;
            set
            {
                _id = value;
                SynchronizeIds();
                ProfileChanged.Raise(new object());
            }
        }

        /// <summary>
        /// This setter and the next three have no equality check: assigning the same instance again
        /// still resyncs Ids and raises ProfileChanged.
        /// </summary>
        [XmlElement(ElementName = "SimPedalsSprint")]
        public SimPedalsSprintProfile SimPedalsSprint
        {
            get => _simPedalsSprint;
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
        public SimMagShiftProfile SimMagShift {
            get => _simMagShift;
            set
            {
                // Static object.Equals is true for the same reference, for two nulls, or when the
                // device profile's Equals says so; in those cases there is no resync and no event.
                if (Equals(_simMagShift, value))
                    return;
                _simMagShift = value;
                SynchronizeIds();
                ProfileChanged.Raise(new object());
            }
        }
        
        
        [XmlElement(ElementName = "SimMagShiftMini")]
        public SimMagShiftMiniProfile SimMagShiftMini {
            get => _simMagShiftMini;
            set
            {
                if (Equals(_simMagShiftMini, value))
                    return;
                _simMagShiftMini = value;
                SynchronizeIds();
                ProfileChanged.Raise(new object());
            }
        }

        [XmlElement(ElementName = "SimWheelOne")]
        public SimWheelOneProfile SimWheelOne {
            get => _simWheelOne;
            set
            {
                if (Equals(_simWheelOne, value))
                    return;
                _simWheelOne = value;
                SynchronizeIds();
                ProfileChanged.Raise(new object());
            }
        }
        
        /// <summary>
        /// IsNullable makes a null Description serialize as an element marked nil instead of being
        /// left out.
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string Description { get; set; }
        
        /// <summary>
        /// Field initializers run before the constructor body, so this wrapper exists when the
        /// constructor's setters raise it and when it is passed into each device profile.
        /// </summary>
        [XmlIgnore]
        public EventWrapper<object> ProfileChanged = new EventWrapper<object>();

        /// <summary>
        /// Id is set first, while no device profiles exist, so its SynchronizeIds does nothing;
        /// each device setter then copies Guid.Empty into its new profile. Construction therefore
        /// raises ProfileChanged eight times.
        /// </summary>
        public SimProfile()
        {
            Id = Guid.Empty;
            
            SimPedalsSprint = new SimPedalsSprintProfile(ProfileChanged);
            SimPedalsUltimate = new SimPedalsUltimateProfile(ProfileChanged);
            SimPedalsRacecenter = new SimPedalsRacecenterProfile(ProfileChanged);
            SimHandbrakeV2 = new SimHandbrakeV2Profile(ProfileChanged);
            SimMagShift = new SimMagShiftProfile(ProfileChanged);
            SimMagShiftMini = new SimMagShiftMiniProfile(ProfileChanged);
            SimWheelOne = new SimWheelOneProfile(ProfileChanged);
        }

        /// <summary>
        /// The null checks matter during construction, when device profiles are created one at a
        /// time, and whenever a device property is set to null.
        /// </summary>
        private void SynchronizeIds()
        {
            if (_simPedalsSprint != null)
                _simPedalsSprint.ProfileId = _id;
            if (_simMagShift != null)
                _simMagShift.ProfileId = _id;
            if (_simMagShiftMini != null)
                _simMagShiftMini.ProfileId = _id;
            if (_simHandbrakeV2 != null)
                _simHandbrakeV2.ProfileId = _id;
            if (_simPedalsUltimate != null)
                _simPedalsUltimate.ProfileId = _id;
            if (_simPedalsRacecenter != null)
                _simPedalsRacecenter.ProfileId = _id;
            if (_simWheelOne != null)
                _simWheelOne.ProfileId = _id;
        }

        /// <summary>
        /// True when the device's GetMyProfile finds a non-null settings object in this profile.
        /// </summary>
        public bool ContainsProfileFor(IEvremexDevice device)
        {
            return device.GetMyProfile(this) != null;
        }

        /// <summary>
        /// The Description test treats null and "" as equal: null against "" passes the first
        /// clause, while any other pair falls through to an ordinal string.Equals.
        /// </summary>
        public override bool Equals(object? obj)
        {
            var other = obj as SimProfile;
            if (other == null)
                return false;

            if (Id.Equals(other.Id) &&
                _simPedalsSprint.Equals(other._simPedalsSprint) &&
                _simPedalsUltimate.Equals(other._simPedalsUltimate) &&
                _simPedalsRacecenter.Equals(other._simPedalsRacecenter) &&
                _simHandbrakeV2.Equals(other._simHandbrakeV2) &&
                _simMagShift.Equals(other._simMagShift) &&
                _simMagShiftMini.Equals(other._simMagShiftMini) &&
                _simWheelOne.Equals(other._simWheelOne) &&
                Major.Equals(other.Major) &&
                Minor.Equals(other.Minor) &&
                Patch.Equals(other.Patch) &&
                (string.IsNullOrEmpty(Description) && string.IsNullOrEmpty(other.Description) || string.Equals(Description, other.Description)))
                return true;
            
            return false;
        }

        /// <summary>
        /// The anonymous type combines the same fields that Equals compares, in the same order.
        /// </summary>
        public override int GetHashCode()
        {
            return new {Id, _simPedalsSprint, _simPedalsUltimate, _simPedalsRacecenter, _simHandbrakeV2, _simMagShift, _simMagShiftMini, _simWheelOne, Major, Minor, Patch, Description}.GetHashCode();
        }
    }
}
