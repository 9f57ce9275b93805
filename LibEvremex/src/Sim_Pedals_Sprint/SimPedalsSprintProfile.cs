/*
 * Groups the throttle, brake and clutch profiles of a Sprint pedal set into one XML-serializable
 * object. Each change is reported through an event wrapper that all three sub-profiles share. Both
 * constructors build fresh sub-profiles. The parameterless one, which XmlSerializer uses, leaves
 * the wrapper null, so no change events are raised. Hash is a SHA-512 digest of the settings,
 * recomputed on every read. Equals and GetHashCode compare the id together with the three
 * sub-profile objects.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using LibEvremex.Framework;

namespace LibEvremex.Sim_Pedals_Sprint
{
    [Serializable]
    public class SimPedalsSprintProfile
    {
        /// <summary>
        /// Deadzone limit passed to the throttle and clutch profiles; the brake profile is built
        /// without one.
        /// </summary>
        [XmlIgnore]
        private const int MAXIMUM_ALLOWED_DEADZONE_VALUE = 100;

        [XmlIgnore]
        private PedalProfileBase _throttleProfile;

        [XmlIgnore]
        private BrakeProfileBase _brakeProfile;

        [XmlIgnore]
        private PedalProfileBase _clutchProfile;

        /// <summary>
        /// Marked XmlIgnore, so the id is not written to XML, and a deserialized profile keeps the
        /// Guid.Empty set by the constructor.
        /// </summary>
        [XmlIgnore]
        private Guid _profileId;

        /// <summary>
        /// Readonly, so a profile built without a wrapper can never raise change events later.
        /// </summary>
        [XmlIgnore]
        private readonly EventWrapper<object> _profileChanged;

        /// <summary>
        /// Sub-profiles here receive a null wrapper. Assigning them through the property setters
        /// raises nothing, because RaiseProfileChangedEvent checks for null.
        /// </summary>
        public SimPedalsSprintProfile()
        {
            _profileId = Guid.Empty;
            ThrottleProfile = new PedalProfileBase(_profileChanged, MAXIMUM_ALLOWED_DEADZONE_VALUE);
            BrakeProfile = new BrakeProfileBase(_profileChanged);
            ClutchProfile = new PedalProfileBase(_profileChanged, MAXIMUM_ALLOWED_DEADZONE_VALUE);
        }

        /// <summary>
        /// Each property assignment below already raises the event once, so a new profile reports
        /// three changes while it is being built.
        /// </summary>
        public SimPedalsSprintProfile(EventWrapper<object> profileChanged)
        {
            _profileChanged = profileChanged;
            _profileId = Guid.Empty;
            ThrottleProfile = new PedalProfileBase(_profileChanged, MAXIMUM_ALLOWED_DEADZONE_VALUE);
            BrakeProfile = new BrakeProfileBase(_profileChanged);
            ClutchProfile = new PedalProfileBase(_profileChanged, MAXIMUM_ALLOWED_DEADZONE_VALUE);
        }

        /// <summary>
        /// Changing the id raises the change event even though the id is not serialized.
        /// </summary>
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
        /// XmlSerializer writes only public properties that have a setter, so the empty setter puts
        /// Hash into the output. A value read back is discarded, and the getter always recomputes
        /// it from the current settings.
        /// </summary>
        public string Hash
        {
            get => CalculateHash();
            set
            {
            }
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
        /// Passes a new empty object as the event argument; listeners learn only that something
        /// changed, not what changed.
        /// </summary>
        private void RaiseProfileChangedEvent()
        {
            if (_profileChanged != null)
            {
                _profileChanged.Raise(new object());
            }
        }

        /// <summary>
        /// Builds one string from the pedal settings in a fixed order: throttle, then brake, then
        /// clutch. The brake contributes no top deadzone but adds its calibrated force. The values
        /// are joined without separators, and the profile id is not part of the string.
        /// </summary>
        private string CalculateHash()
        {
            var hash = string.Empty;
            hash = string.Format("{0}", ThrottleProfile.DeadzoneBottomPercentage) +
                   string.Format("{0}", ThrottleProfile.DeadzoneTopPercentage) +
                   string.Format("{0}", ThrottleProfile.ZeroPercentage) +
                   string.Format("{0}", ThrottleProfile.TwentyPercentage) +
                   string.Format("{0}", ThrottleProfile.FourtyPercentage) +
                   string.Format("{0}", ThrottleProfile.SixtyPercentage) +
                   string.Format("{0}", ThrottleProfile.EightyPercentage) +
                   string.Format("{0}", ThrottleProfile.HundredPercentage) +
                   string.Format("{0}", BrakeProfile.DeadzoneBottomPercentage) +
                   string.Format("{0}", BrakeProfile.ZeroPercentage) +
                   string.Format("{0}", BrakeProfile.TwentyPercentage) +
                   string.Format("{0}", BrakeProfile.FourtyPercentage) +
                   string.Format("{0}", BrakeProfile.SixtyPercentage) +
                   string.Format("{0}", BrakeProfile.EightyPercentage) +
                   string.Format("{0}", BrakeProfile.HundredPercentage) +
                   string.Format("{0}", BrakeProfile.MaximumCalibratedForceInKilogram) +
                   string.Format("{0}", ClutchProfile.DeadzoneBottomPercentage) +
                   string.Format("{0}", ClutchProfile.DeadzoneTopPercentage) +
                   string.Format("{0}", ClutchProfile.ZeroPercentage) +
                   string.Format("{0}", ClutchProfile.TwentyPercentage) +
                   string.Format("{0}", ClutchProfile.FourtyPercentage) +
                   string.Format("{0}", ClutchProfile.SixtyPercentage) +
                   string.Format("{0}", ClutchProfile.EightyPercentage) +
                   string.Format("{0}", ClutchProfile.HundredPercentage);
            // SHA-512 yields 64 bytes; writing each as two uppercase hex digits gives a
            // 128-character string.
            byte[] calculatedHash;
            using (SHA512 sha512 = new SHA512Managed())
            {
                calculatedHash = sha512.ComputeHash(Encoding.UTF8.GetBytes(hash));
            }

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < calculatedHash.Length; i++)
            {
                sb.Append(calculatedHash[i].ToString("X2"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Two profiles with identical settings but different ids are not equal, even though their
        /// Hash values match.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as SimPedalsSprintProfile;
            if (other == null)
            {
                return false;
            }

            return _profileId.Equals(other._profileId) &&
                   _throttleProfile.Equals(other._throttleProfile) &&
                   _brakeProfile.Equals(other._brakeProfile) &&
                   _clutchProfile.Equals(other._clutchProfile);
        }

        /// <summary>
        /// Combines the id and the three sub-profile hash codes through an anonymous type, using
        /// the same members that Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            return new { _profileId, _throttleProfile, _brakeProfile, _clutchProfile }.GetHashCode();
        }
    }
}
