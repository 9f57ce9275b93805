/*
 * Holds the handbrake part of a sim profile: a profile id and a BrakeProfileBase, with an optional
 * event raised whenever either one is replaced. The id is excluded from XML. Hash is a SHA-512 hex
 * digest of the brake values, recomputed on every read, and equality compares the id and the brake
 * profile.
 */
using LibEvremex.Framework;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace LibEvremex.Sim_Handbrake_V2
{
    public class SimHandbrakeV2Profile 
    {
        [XmlIgnore]
        private BrakeProfileBase _handbrakeProfile;

        [XmlIgnore]
        private Guid _profileId;

        [XmlIgnore]
        private EventWrapper<object> _profileChanged;

        /// <summary>
        /// Here _profileChanged is still null, so the brake profile receives a null event and the
        /// setters raise nothing.
        /// </summary>
        public SimHandbrakeV2Profile()
        {
            _profileId = Guid.Empty;
            HandbrakeProfile = new BrakeProfileBase(_profileChanged);
        }

        public SimHandbrakeV2Profile(EventWrapper<object> profileChanged)
        {
            _profileChanged = profileChanged;
            _profileId = Guid.Empty;
            HandbrakeProfile = new BrakeProfileBase(_profileChanged);
        }

        [XmlIgnore]
        public Guid ProfileId
        {
            get { return _profileId; }
            set
            {
                _profileId = value;
                RaiseProfileChangedEvent();
            }
        }

        /// <summary>
        /// Recomputed on every read; the empty setter makes it a public read/write property, which
        /// is what XmlSerializer writes out.
        /// </summary>
        public string Hash
        {
            get { return CalculateHash(); }
            set { }
        }

        public BrakeProfileBase HandbrakeProfile
        {
            get { return _handbrakeProfile; }
            set
            {
                _handbrakeProfile = value;
                RaiseProfileChangedEvent();
            }
        }

        private void RaiseProfileChangedEvent()
        {
            if (_profileChanged != null)
            {
                _profileChanged.Raise(new object());
            }
        }

        /// <summary>
        /// The id is not part of the text, so two profiles with the same brake values but different
        /// ids get the same hash.
        /// </summary>
        private string CalculateHash()
        {
            string hash = string.Empty;
            
            hash = $"{HandbrakeProfile.DeadzoneBottomPercentage}" +
                   $"{HandbrakeProfile.ZeroPercentage}" +
                   $"{HandbrakeProfile.TwentyPercentage}" +
                   $"{HandbrakeProfile.FourtyPercentage}" +
                   $"{HandbrakeProfile.SixtyPercentage}" +
                   $"{HandbrakeProfile.EightyPercentage}" +
                   $"{HandbrakeProfile.HundredPercentage}" +
                   $"{HandbrakeProfile.MaximumCalibratedForceInKilogram}";

            byte[] hashBuffer;

            // The 64-byte digest is written as 128 uppercase hex characters, two per byte.
            using (SHA512 sha512 = new SHA512Managed())
            {
                hashBuffer = sha512.ComputeHash(System.Text.Encoding.UTF8.GetBytes(hash));
            }

            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < hashBuffer.Length; i++)
            {
                sb.Append(hashBuffer[i].ToString("X2"));
            }

            return sb.ToString();
        }


        /// <summary>
        /// Equals compares the id and the brake profile, and GetHashCode builds an anonymous type
        /// from the same two fields so that equal objects hash alike.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is SimHandbrakeV2Profile n))
                return false;

            return _profileId == n._profileId &&
                   _handbrakeProfile.Equals(n._handbrakeProfile);
        }

        public override int GetHashCode()
        {
            return new { _profileId, _handbrakeProfile }.GetHashCode();
        }
    }
}
