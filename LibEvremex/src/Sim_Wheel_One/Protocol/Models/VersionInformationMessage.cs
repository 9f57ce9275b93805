/*
 * Parses a version from a byte array into major, minor, patch and pre-release bytes and
 * precomputes a dotted string. It converts to the library's Version model and packs into one
 * 32-bit number with major in the top byte.
 */
using System;

namespace LibEvremex.Sim_Wheel_One.Protocol.Models
{
	public readonly struct VersionInformationMessage : IEquatable<VersionInformationMessage>
	{
		private const byte PrereleaseUnused = 0;
		public readonly byte Major;
		public readonly byte Minor;
		public readonly byte Patch;
		public readonly byte PreRelease;
		public readonly string AsString;

		public VersionInformationMessage(in byte[] version)
		{
			if (version.Length < 3)
			{
				// Fewer than three bytes throws; a null array throws on Length.
				throw new ArgumentException("Need at least 3 bytes");
			}

			Major = version[0];
			Minor = version[1];
			Patch = version[2];
			// Only a length of exactly 4 supplies a pre-release; 3 bytes or 5 and more leave it 0,
			// and bytes past the fourth are ignored.
			PreRelease = version.Length == 4 ? version[3] : PrereleaseUnused;
			AsString = PreRelease != 0 ? $"{Major}.{Minor}.{Patch}.{PreRelease}" : $"{Major}.{Minor}.{Patch}";
		}

		public override string ToString() => AsString;

		public LibEvremex.Model.Version GetVersion()
		{
			return new LibEvremex.Model.Version(Major, Minor, Patch, PreRelease);
		}

		public uint AsUint => ((uint)Major << 24) | ((uint)Minor << 16) | ((uint)Patch << 8) | PreRelease;

		public bool Equals(VersionInformationMessage other)
		{
			return Major == other.Major &&
			       Minor == other.Minor &&
			       Patch == other.Patch &&
			       PreRelease == other.PreRelease &&
			       AsString == other.AsString;
		}

		public override bool Equals(object? obj)
		{
			return obj is VersionInformationMessage message && Equals(message);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// unchecked lets the multiply-and-xor chain wrap on overflow instead of throwing
				// in checked builds.
				var hashCode = Major.GetHashCode();
				hashCode = (hashCode * 397) ^ Minor.GetHashCode();
				hashCode = (hashCode * 397) ^ Patch.GetHashCode();
				hashCode = (hashCode * 397) ^ PreRelease.GetHashCode();
				hashCode = (hashCode * 397) ^ (AsString != null ? AsString.GetHashCode() : 0);
				return hashCode;
			}
		}
	}
}
