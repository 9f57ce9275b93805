/*
 * Holds the handbrake part of a sim profile: a profile Guid and a BrakeProfileBase. Replacing
 * either one raises the optional profile-changed event. Hash is a SHA-512 digest recomputed from
 * the brake values on every read; its setter discards whatever is assigned. Because ProfileId is
 * XmlIgnore, XML output carries the brake profile and hash but not the Guid, and equality compares
 * Guid and brake profile.
 */
using System;
using System.Data.SqlTypes;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using LibEvremex.Framework;
using LibEvremex.Sim_Wheel_One;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.Lib;

namespace LibEvremex.Sim_Handbrake_V2
{
    public class SimHandbrakeV2Profile
    {
        [XmlIgnore]
        private BrakeProfileBase _handbrakeProfile;
        [XmlIgnore]
        private Guid _profileId;
        [XmlIgnore]
        private EventWrapper<object>? _profileChanged;

        /// <summary>
        /// With no event wrapper, _profileChanged stays null, so neither this object nor its brake
        /// profile raises change events.
        /// </summary>
        public SimHandbrakeV2Profile()
        {
            _profileId = Guid.Empty;
            HandbrakeProfile = new BrakeProfileBase(_profileChanged);
        }

        /// <summary>
        /// The same wrapper is shared with the brake profile, so changes at either level go to one
        /// event.
        /// </summary>
        public SimHandbrakeV2Profile(EventWrapper<object> profileChanged)
        {
            _profileChanged = profileChanged;
            _profileId = Guid.Empty;
            HandbrakeProfile = new BrakeProfileBase(_profileChanged);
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
        /// Read-only in effect: the getter always recomputes the value and the empty setter drops
        /// any assigned value.
        /// </summary>
        public string Hash
        {
            get
            {
                return CalculateHash();
            }
            set { }
        }

        public BrakeProfileBase HandbrakeProfile
        {
            get => _handbrakeProfile;
            // Raises the event only when the whole brake profile object is replaced.
            set 
            {
                _handbrakeProfile = value;
                RaiseProfileChangedEvent();
            }
        }

        /// <summary>
        /// Does nothing when no wrapper was supplied; otherwise it raises with a fresh object as
        /// the payload.
        /// </summary>
        private void RaiseProfileChangedEvent() => _profileChanged?.Raise(new object());


        private string CalculateHash()
        {
            byte[] hash;
            string concat = string.Empty;

            // The values are concatenated in a fixed order with no separators, and ProfileId is
            // not included. Reordering these terms changes every stored hash.
            concat = $"{HandbrakeProfile.DeadzoneBottomPercentage}" + $"{HandbrakeProfile.ZeroPercentage}" +
                $"{HandbrakeProfile.TwentyPercentage}" + $"{HandbrakeProfile.FourtyPercentage}" +
                $"{HandbrakeProfile.SixtyPercentage}" + $"{HandbrakeProfile.EightyPercentage}" +
                $"{HandbrakeProfile.HundredPercentage}" + $"{HandbrakeProfile.MaximumCalibratedForceInKilogram}";

            // SHA-512 yields 64 bytes, which the loop turns into 128 uppercase hex characters.
            using (SHA512 sha512 = new SHA512Managed())
            {
                hash = sha512.ComputeHash(Encoding.UTF8.GetBytes(concat));
            }

            var sb = new StringBuilder();

            for (int i = 0; i < hash.Length; ++i)
            {
                sb.Append(hash[i].ToString("X2"));
            }

            return sb.ToString();
        }

        public override bool Equals(object? obj)
        {
            if (obj is not SimHandbrakeV2Profile profile)
                return false;
            // Hash is not compared; two profiles are equal when their Guids match and their brake
            // profiles' Equals returns true.
            return _profileId.Equals(profile._profileId) && _handbrakeProfile.Equals(profile._handbrakeProfile);
        }

        public override int GetHashCode()
        {
            return (_profileId, _handbrakeProfile).GetHashCode();
        }
    }
}
