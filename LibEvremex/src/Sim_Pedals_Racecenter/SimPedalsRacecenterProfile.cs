/*
 * Holds one XML-serializable settings set for a throttle, brake and clutch pedal. Each of the
 * three pedal profiles is created with the shared profile-changed event wrapper. Replacing a pedal
 * profile or the profile id raises that same event, so a listener sees any swap. Hash is worked
 * out on each read as an uppercase hex SHA-512 of the pedal settings joined into one string.
 * Equality and hash code depend only on the three pedal profiles, not on the id.
 */
using LibEvremex.Framework;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace LibEvremex.Sim_Pedals_Racecenter
{
    [Serializable]
    public class SimPedalsRacecenterProfile
    {
        /// <summary>
        /// Passed to the throttle and clutch profiles as their deadzone limit. The brake profile is
        /// built without it.
        /// </summary>
        [XmlIgnore]
        private const int MAXIMUM_ALLOWED_DEADZONE_VALUE = 49;
        
        [XmlIgnore]
        private PedalProfileBase _throttleProfile;
        
        [XmlIgnore]
        private BrakeProfileBase _brakeProfile;

        [XmlIgnore]
        private PedalProfileBase _clutchProfile;
        
        [XmlIgnore]
        private Guid _profileId = Guid.Empty;
       
        [XmlIgnore]
        private EventWrapper<Object> _profileChanged;

        /// <summary>
        /// Used when no event wrapper is given, for example by XmlSerializer, which needs a
        /// parameterless constructor; _profileChanged stays null, so no change events are raised.
        /// </summary>
        public SimPedalsRacecenterProfile()
        {
            InitPedalProfiles();
        }

        public SimPedalsRacecenterProfile(EventWrapper<Object> profileChanged)
        {
            // Must be assigned before InitPedalProfiles, or the pedal profiles would be built with
            // a null event wrapper.
            _profileChanged = profileChanged;
            _profileId = Guid.Empty;
            // The property setters used inside raise the change event once per pedal, so building
            // this object fires it three times.
            InitPedalProfiles();
        }

        private void InitPedalProfiles()
        {
            ThrottleProfile = new PedalProfileBase(_profileChanged, MAXIMUM_ALLOWED_DEADZONE_VALUE)
            {
                DeadzoneTopPercentage = 8
            };
                
            BrakeProfile = new BrakeProfileBase(_profileChanged);
                
            ClutchProfile = new PedalProfileBase(_profileChanged, MAXIMUM_ALLOWED_DEADZONE_VALUE)
            {
                DeadzoneTopPercentage = 8
            };
        }

        [XmlIgnore]
        public Guid ProfileId
        {
            get => _profileId;
            set
            {
                _profileId = value;
                RaiseProfileChangedEvent();
            }
        }

        /// <summary>
        /// The empty setter makes this a read/write property, which XmlSerializer needs in order to
        /// write it out. Any value read back in is discarded, because the getter always recomputes
        /// the hash.
        /// </summary>
        public string Hash
        {
            get => CalculateHash();
            set { }
        }

        public PedalProfileBase ThrottleProfile
        {
            get => _throttleProfile;
            set
            {
                _throttleProfile = value;
                RaiseProfileChangedEvent();
            }
        }
        
        public BrakeProfileBase BrakeProfile
        {
            get => _brakeProfile;
            set
            {
                _brakeProfile = value;
                RaiseProfileChangedEvent();
            }
        }
        
        public PedalProfileBase ClutchProfile
        {
            get => _clutchProfile;
            set
            {
                _clutchProfile = value;
                RaiseProfileChangedEvent();
            }
        }

        private string CalculateHash()
        {
            // Values are joined without separators in a fixed throttle, brake, clutch order, so
            // any change in order changes every stored hash.
            string concatenatedString = 
                $"{ThrottleProfile.DeadzoneBottomPercentage}" +
                $"{ThrottleProfile.DeadzoneTopPercentage}" +
                $"{ThrottleProfile.ZeroPercentage}" +
                $"{ThrottleProfile.TwentyPercentage}" +
                $"{ThrottleProfile.FourtyPercentage}" +
                $"{ThrottleProfile.SixtyPercentage}" +
                $"{ThrottleProfile.EightyPercentage}" +
                $"{ThrottleProfile.HundredPercentage}" +
                $"{BrakeProfile.DeadzoneBottomPercentage}" +
                $"{BrakeProfile.ZeroPercentage}" +
                $"{BrakeProfile.TwentyPercentage}" +
                $"{BrakeProfile.FourtyPercentage}" +
                $"{BrakeProfile.SixtyPercentage}" +
                $"{BrakeProfile.EightyPercentage}" +
                $"{BrakeProfile.HundredPercentage}" +
                $"{BrakeProfile.MaximumCalibratedForceInKilogram}" +
                $"{ClutchProfile.DeadzoneBottomPercentage}" +
                $"{ClutchProfile.DeadzoneTopPercentage}" +
                $"{ClutchProfile.ZeroPercentage}" +
                $"{ClutchProfile.TwentyPercentage}" +
                $"{ClutchProfile.FourtyPercentage}" +
                $"{ClutchProfile.SixtyPercentage}" +
                $"{ClutchProfile.EightyPercentage}" +
                $"{ClutchProfile.HundredPercentage}";
            
            byte[] hash;
            using (SHA512 shaM = new SHA512Managed())
            {
                hash = shaM.ComputeHash(Encoding.UTF8.GetBytes(concatenatedString));
            }

            var sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                // "X2" writes each byte as two uppercase hex digits, so the 64-byte SHA-512 result
                // becomes a 128-character string.
                sb.Append(hash[i].ToString("X2"));
            }
            
            return sb.ToString();
        }

        private void RaiseProfileChangedEvent()
        {
            if (_profileChanged != null)
            {
                // A fresh object is sent as the payload, so listeners learn only that something
                // changed, not what changed.
                _profileChanged.Raise(new object());
            }
        }

        /// <summary>
        /// ProfileId is not compared, so two profiles with different ids but the same pedal
        /// settings are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is SimPedalsRacecenterProfile otherProfile))
            {
                return false;
            }
            
            return _throttleProfile.Equals(otherProfile._throttleProfile) && 
                   _brakeProfile.Equals(otherProfile._brakeProfile) && 
                   _clutchProfile.Equals(otherProfile._clutchProfile);
        }

        public override int GetHashCode()
        {
            // The anonymous type combines the hash codes of the three pedal profiles, matching the
            // fields Equals compares.
            return new {_throttleProfile, _brakeProfile, _clutchProfile}.GetHashCode();
        }
    }
}
