/*
 * Immutable four-part version number with text forms of varying length and with ordering
 * operators. The operators compare a packed uint with the major part in the top byte, followed by
 * minor, patch and prerelease. Ordering is correct while each part is at most 255; a larger part
 * overlaps its neighbour in the packed value. Equals and GetHashCode compare the four parts
 * directly.
 */
using System;

namespace LibEvremex.Model
{
    public readonly struct Version : IEquatable < Version >
    {
        /// <summary>
        /// A bitfield eg: uMajorVersion << 24 | uMinorVersion << 16 | uPatchVersion << 8 | uPrereleaseVersion
        /// </summary>
        public uint AsUint => _major << 24 |
                              _minor << 16 |
                              _patch << 8 |
                              _prerelease;

        private readonly uint _major;
        private readonly uint _minor;
        private readonly uint _patch;
        private readonly uint _prerelease;

        public Version(uint major, uint minor = 0, uint patch = 0, uint prerelease = 0)
        {
            _major = major;
            _minor = minor;
            _patch = patch;
            _prerelease = prerelease;
        }

        /// <summary>
        /// Negative ints wrap on the cast, e.g. -1 becomes 4294967295.
        /// </summary>
        public Version(int major, int minor = 0, int patch = 0, int prerelease = 0) : this((uint) major,
                (uint) minor,
                (uint) patch,
                (uint) prerelease
        )
        {
        }

        public string Shortest()
        {
            if (_prerelease > 0)
            {
                return FullRepresentation();
            }

            if (_patch > 0)
            {
                return $"{_major}.{_minor}.{_patch}";
            }

            if (_minor > 0)
            {
                return $"{_major}.{_minor}";
            }

            return $"{_major}";
        }

        public string ShortRepresentation()
        {
            if (_prerelease > 0)
            {
                return FullRepresentation();
            }

            return $"{_major}.{_minor}.{_patch}";
        }

        public string FullRepresentation()
        {
            return $"{_major}.{_minor}.{_patch}.{_prerelease}";
        }

        /// <summary>
        /// Uses ShortRepresentation, so interpolating a version yields the three- or four-part
        /// form.
        /// </summary>
        public override string ToString()
        {
            return ShortRepresentation();
        }

        #region Operators under Object sized uints

        public static bool operator ==(Version one, Version other)
        {
            return one.AsUint == other.AsUint;
        }

        public static bool operator !=(Version one, Version other)
        {
            return one.AsUint != other.AsUint;
        }

        /// <summary>
        /// 1.10.0 is greater than 1.9.0 because 10 &gt; 9 in the minor byte, unlike an ordinal
        /// string comparison.
        /// </summary>
        public static bool operator >(Version one, Version other)
        {
            return one.AsUint > other.AsUint;
        }

        public static bool operator <(Version one, Version other)
        {
            return one.AsUint < other.AsUint;
        }

        public static bool operator >=(Version one, Version other)
        {
            return one.AsUint >= other.AsUint;
        }

        public static bool operator <=(Version one, Version other)
        {
            return one.AsUint <= other.AsUint;
        }

        #endregion

        #region IEquatable<Version> implementation

        public bool Equals(Version other)
        {
            return _major == other._major
                   && _minor == other._minor
                   && _patch == other._patch
                   && _prerelease == other._prerelease;
        }

        public override bool Equals(object obj)
        {
            return obj is Version version && Equals(version);
        }

        /// <summary>
        /// Multiplying by 397 between parts makes swapped parts such as 1.2 and 2.1 hash
        /// differently; unchecked lets the products wrap on overflow.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (int) _major;
                hashCode = (hashCode * 397) ^ (int) _minor;
                hashCode = (hashCode * 397) ^ (int) _patch;
                hashCode = (hashCode * 397) ^ (int) _prerelease;
                return hashCode;
            }
        }

        #endregion
    }
}
