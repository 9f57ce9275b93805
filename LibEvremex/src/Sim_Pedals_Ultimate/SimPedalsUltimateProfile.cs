/*
 * Holds the throttle, brake and clutch settings of one Sim Pedals Ultimate profile in an
 * XML-serializable form, along with an identifier and a content hash. Every property setter,
 * including those the constructors call, raises the profileChanged event when one was supplied,
 * and the three pedal profiles are handed the same event object. Hash is recomputed from the pedal
 * settings on every read. Equals and GetHashCode compare the identifier and the three pedal
 * profile objects instead.
 */
using LibEvremex.Framework;
using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace LibEvremex.Sim_Pedals_Ultimate
{
    [Serializable]
    public class SimPedalsUltimateProfile
    {
        /// <summary>
        /// 255 - 206; where 206 is the APEX_MINIMUM_HIGHT_VALUE minimum loadcell value 
        /// and 255 is the hardware fixed maximum value.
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
        private Guid _profileId;

        [XmlIgnore]
        private readonly EventWrapper<object> _profileChanged;

        /// <summary>
        /// Public parameterless constructor, as XmlSerializer requires. _profileChanged stays null
        /// here, so the pedal profiles receive null and no change events are raised.
        /// </summary>
        public SimPedalsUltimateProfile()
        {
            _profileId = Guid.Empty;
            // Throttle and clutch get the deadzone cap of 49; the brake profile constructor takes
            // no cap.
            ThrottleProfile = new PedalProfileBase(_profileChanged, MAXIMUM_ALLOWED_DEADZONE_VALUE);
            BrakeProfile = new BrakeProfileBase(_profileChanged);
            ClutchProfile = new PedalProfileBase(_profileChanged, MAXIMUM_ALLOWED_DEADZONE_VALUE);
        }

        /// <summary>
        /// When a wrapper is supplied, each of the three assignments below raises the event once
        /// during construction.
        /// </summary>
        public SimPedalsUltimateProfile(EventWrapper<object> profileChanged)
        {
            _profileChanged = profileChanged;

            _profileId = Guid.Empty;
            ThrottleProfile = new PedalProfileBase(_profileChanged, MAXIMUM_ALLOWED_DEADZONE_VALUE);
            BrakeProfile = new BrakeProfileBase(_profileChanged);
            ClutchProfile = new PedalProfileBase(_profileChanged, MAXIMUM_ALLOWED_DEADZONE_VALUE);
        }
        /// <summary>
        /// Not written to XML, so a deserialized profile keeps the Guid.Empty set by the
        /// parameterless constructor.
        /// </summary>
        [XmlIgnore]
        public Guid ProfileId
        {
            get => _profileId;
            // Like the other setters, this raises the change event even when the new value equals
            // the old one.
            set
            {
                _profileId = value;
                RaiseProfileChangedEvent();
            }
        }

        /// <summary>
        /// Any value read back from XML is dropped, so Hash always reflects the settings currently
        /// held.
        /// </summary>
        public string Hash
        {
            get => CalculateHash();
            set { } //just a dummy to make the SimPedalsUltimateProfile XML serializable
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

        /// <summary>
        /// A null wrapper makes this a no-op, which is the case for profiles built by the
        /// parameterless constructor, including those XmlSerializer creates.
        /// </summary>
        protected void RaiseProfileChangedEvent()
        {
            if (_profileChanged != null)
            {
                _profileChanged.Raise(new object());
            }
        }

        /// <summary>
        /// Concatenates the listed settings in a fixed order, formatted by interpolation under the
        /// current culture. It then hashes the UTF-8 bytes with SHA-512 and returns the 64-byte
        /// digest as 128 uppercase hex characters. ProfileId is not part of the input, so profiles
        /// with equal settings but different identifiers share a hash.
        /// </summary>
        private string CalculateHash()
        {
            string hashString = string.Empty;
            byte[] hashByteValue;

            #region string values for hash calculation

            hashString = $"{ThrottleProfile.DeadzoneBottomPercentage}" +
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

            #endregion
            using (SHA512 sha512 = new SHA512Managed())
            {
                hashByteValue = sha512.ComputeHash(Encoding.UTF8.GetBytes(hashString));
            }

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hashByteValue.Length; i++)
            {
                sb.Append(hashByteValue[i].ToString("X2"));
            }
            return sb.ToString();
        }
        /// <summary>
        /// A null or non-profile argument gives false. Otherwise the identifier must match and each
        /// pedal profile must be equal by its own Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            SimPedalsUltimateProfile profile = obj as SimPedalsUltimateProfile;
            if (profile == null)
                return false;

            return _profileId.Equals(profile._profileId) && 
                _throttleProfile.Equals(profile._throttleProfile) &&
                _brakeProfile.Equals(profile._brakeProfile) && 
                _clutchProfile.Equals(profile._clutchProfile);
        }

        public override int GetHashCode()
        {
            // Anonymous types hash from their member values, so this uses the same four fields
            // that Equals compares.
            var hashCode = new { _profileId, _throttleProfile, _brakeProfile, _clutchProfile };
            return hashCode.GetHashCode();
        }
    }
}
