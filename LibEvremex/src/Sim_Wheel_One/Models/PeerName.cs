using System;
using System.Collections;
using System.Text;

namespace LibEvremex.Sim_Wheel_One.Models
{
	public class PeerName : IEquatable<PeerName>
	{
		public readonly string AsString;
		public readonly byte[] Bytes;

		public PeerName(string peerName)
			: this(Encoding.UTF8.GetBytes(peerName))
		{
		}

		public PeerName(byte[] nameBytes)
		{
			// Longer input is cut to 32 bytes, possibly in the middle of a UTF-8 character.
			// Shorter input is zero-padded in Bytes; AsString drops the padding.
			Array.Resize(ref nameBytes, 32); // Pad to (exactly) 32 bytes
			Bytes = nameBytes;
			AsString = Encoding.UTF8.GetString(nameBytes).TrimEnd('\0');
		}

		public bool Equals(PeerName? other)
		{
			return other != null && StructuralComparisons.StructuralEqualityComparer.Equals(Bytes, other.Bytes) && AsString == other.AsString;
		}

		public override string ToString() => AsString;

		public override bool Equals(object? obj)
		{
			return obj is PeerName name && Equals(name);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				return ((Bytes != null ? StructuralComparisons.StructuralEqualityComparer.GetHashCode(Bytes) : 0) * 397) ^
				       (AsString != null ? AsString.GetHashCode() : 0);
			}
		}
	}
}
