/*
 * Wraps a six-byte MAC address, keeping the byte array and a colon-separated hex string computed
 * once in the constructor. Equality and hashing use the byte sequence only.
 */
using System;
using System.Linq;

namespace LibEvremex.Sim_Wheel_One.Models
{
	public class MacAddress : IEquatable<MacAddress>
	{
		public readonly string AsString;
		public readonly byte[] Bytes;

		public MacAddress(byte byte0, byte byte1, byte byte2, byte byte3, byte byte4, byte byte5)
			: this(new[] {byte0, byte1, byte2, byte3, byte4, byte5})
		{
		}

		public MacAddress(byte[] addressBytes)
		{
			// Any length other than 6 throws.
			if (addressBytes.Length != 6)
			{
				throw new ArgumentException(nameof(addressBytes));
			}

			// The array is stored as given, so later changes to it by the caller show in Bytes but
			// not in AsString.
			Bytes = addressBytes;
			// Bytes are printed last to first, e.g. {01,02,03,04,05,06} gives "06:05:04:03:02:01".
			AsString = string.Join(":", Array.ConvertAll(Bytes.Reverse().ToArray(), b => b.ToString("X2")));
		}

		public bool Equals(MacAddress? other)
		{
			if (other == null)
			{
				return false;
			}

			return ReferenceEquals(this, other) || Bytes.SequenceEqual(other.Bytes);
		}

		public override string ToString() => AsString;

		public override bool Equals(object? obj)
		{
			if (obj == null)
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			return obj.GetType() == GetType() && Equals((MacAddress) obj);
		}

		public override int GetHashCode()
		{
			// Folds each byte as acc × 31 xor b, so equal sequences hash equally.
			return Bytes.Aggregate(0, (acc, b) => acc * 31 ^ b);
		}
	}
}
