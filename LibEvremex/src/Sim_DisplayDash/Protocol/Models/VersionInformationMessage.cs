using System;

namespace LibEvremex.Sim_DisplayDash.Protocol.Models
{
    public readonly struct VersionInformationMessage : IEquatable<VersionInformationMessage>
    {
        private const byte PrereleaseUnused = 0;

        /// <summary>
        /// Accepts 3 or 4 bytes. A 4th byte becomes PreRelease, while a longer array ignores
        /// everything after index 2 and leaves PreRelease at 0. A PreRelease of 0 is left out of
        /// AsString, so {1,2,3} and {1,2,3,0} both give "1.2.3".
        /// </summary>
        public VersionInformationMessage(in byte[] version)
        {
            if (version.Length < 3)
                throw new ArgumentException("Need at least 3 bytes");
            Major = version[0];
            Minor = version[1];
            Patch = version[2];
            PreRelease = version.Length == 4 ? version[3] : PrereleaseUnused;
            AsString = PreRelease == 0 ? $"{Major}.{Minor}.{Patch}" : $"{Major}.{Minor}.{Patch}.{PreRelease}";
        }

        public readonly byte Major;
        public readonly byte Minor;
        public readonly byte Patch;
        public readonly byte PreRelease;
        public readonly string AsString;

        public override string ToString() => AsString;
        public Model.Version GetVersion() => new Model.Version(Major, Minor, Patch, PreRelease);

        /// <summary>
        /// The version as a uint.
        /// </summary>
        /// <remarks>
        /// Useful for comparision.
        /// </remarks>
        public uint AsUint
            => (uint) ((Major << 24) | (Minor << 16) | (Patch << 8) | (PreRelease));

        public bool Equals(VersionInformationMessage other)
        {
            // Compares AsString too, so a default instance, whose AsString is null, never equals a
            // constructed 0.0.0.
            return Major == other.Major && Minor == other.Minor && Patch == other.Patch && PreRelease == other.PreRelease && AsString == other.AsString;
        }

        public override bool Equals(object obj)
        {
            if (obj is VersionInformationMessage message)
            {
                return Equals(message);
            }

            return false;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Major.GetHashCode();
                hashCode = (hashCode * 397) ^ Minor.GetHashCode();
                hashCode = (hashCode * 397) ^ Patch.GetHashCode();
                hashCode = (hashCode * 397) ^ PreRelease.GetHashCode();
                // The null check covers default instances, whose AsString is null.
                hashCode = (hashCode * 397) ^ (AsString != null ? AsString.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
