/*
 * Extends a Bluetooth device with a connection flag and hardware identification parts, and formats
 * those parts into a hardware ID string. UpdateFrom refreshes the mutable state (name, connection,
 * versions and signal strength) from a newer Peer while keeping this instance's address and
 * hardware fields. The new raw reading goes through this instance's own filter, so FilteredRssi
 * blends earlier and new readings instead of copying the other's. Equality and hashing start from
 * the base class and then add the connection and hardware fields.
 */
using System;

namespace LibEvremex.Sim_Wheel_One.Models
{
	public class Peer : BluetoothDevice, IEquatable<Peer>
	{
		/// <summary>
		/// The unknown text here is shorter than the one HardwareId uses for the same 0xFFFF
		/// product number.
		/// </summary>
		private const string HardwareIdUnknown = "Unknown";
		private const ushort ProductNumberUnknown = 0xFFFF;

		public Peer(bool connected, string name, MacAddress address, int rssi, Version deviceVersion,
		            Version protocolVersion,
		            ushort productNumber, char productType, byte productTypeNumber, char hardwareRevisionMajor,
		            byte hardwareRevisionMinor, byte hardwarePatchLevel)
			: base(name, address, rssi, deviceVersion, protocolVersion)
		{
			Connected = connected;

			ProductNumber = productNumber;
			ProductType = productType;
			ProductTypeNumber = productTypeNumber;
			HardwareRevisionMajor = hardwareRevisionMajor;
			HardwareRevisionMinor = hardwareRevisionMinor;
			HardwarePatchLevel = hardwarePatchLevel;
		}

		public bool   Connected             { get; private set; }
		public ushort ProductNumber         { get; }
		public char   ProductType           { get; }
		public byte   ProductTypeNumber     { get; }
		public char   HardwareRevisionMajor { get; }
		public byte   HardwareRevisionMinor { get; }
		public byte   HardwarePatchLevel    { get; }

		public string HardwareId
		{
			get
			{
				// 0xFFFF marks an unset product number; the other hardware fields are then
				// ignored.
				if (ProductNumber == ProductNumberUnknown)
				{
					return HardwareIdUnknown;
				}

				// Format is the product number as four uppercase hex digits, then type and type
				// number, then 'P' with major and minor; e.g. 0x00C4, 'S', 1, 'A', 3 gives
				// "00C4-S1-PA3".
				var result = $"{ProductNumber:X4}" + $"-{ProductType}{ProductTypeNumber}" +
				             $"-P{HardwareRevisionMajor}{HardwareRevisionMinor}";
				// A patch level of 2 would add " (2)"; zero adds nothing.
				if (HardwarePatchLevel > 0)
				{
					result += $" ({HardwarePatchLevel})";
				}

				return result;
			}
		}

		public bool Equals(Peer? other)
		{
			if (other == null)
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			// base.Equals(other) picks the BluetoothDevice overload, comparing name, address, both
			// RSSI values and both versions before the fields below.
			return base.Equals(other) && Connected == other.Connected && ProductNumber == other.ProductNumber &&
			       ProductType == other.ProductType && ProductTypeNumber == other.ProductTypeNumber &&
			       HardwareRevisionMajor == other.HardwareRevisionMajor &&
			       HardwareRevisionMinor == other.HardwareRevisionMinor &&
			       HardwarePatchLevel == other.HardwarePatchLevel;
		}

		/// <summary>
		/// Copies only settable state; hardware parts and address are taken to describe the same
		/// device and are left unchanged.
		/// </summary>
		public void UpdateFrom(Peer other)
		{
			Name = other.Name;
			Connected = other.Connected;
			DeviceVersion = other.DeviceVersion;
			ProtocolVersion = other.ProtocolVersion;
			// Passing RawRssi rather than FilteredRssi avoids smoothing an already smoothed value.
			UpdateRssi(other.RawRssi);
		}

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

			// A subclass instance never equals a Peer even when all fields match.
			if (obj.GetType() != GetType())
			{
				return false;
			}

			return Equals((Peer) obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Chaining from the base hash keeps the hash consistent with Equals, which also
				// includes the base fields.
				var hashCode = base.GetHashCode();
				hashCode = (hashCode * 397) ^ Connected.GetHashCode();
				hashCode = (hashCode * 397) ^ ProductNumber.GetHashCode();
				hashCode = (hashCode * 397) ^ ProductType.GetHashCode();
				hashCode = (hashCode * 397) ^ ProductTypeNumber.GetHashCode();
				hashCode = (hashCode * 397) ^ HardwareRevisionMajor.GetHashCode();
				hashCode = (hashCode * 397) ^ HardwareRevisionMinor.GetHashCode();
				hashCode = (hashCode * 397) ^ HardwarePatchLevel.GetHashCode();
				return hashCode;
			}
		}
	}
}
