/*
 * Represents a discovered Bluetooth device: name, address, device and protocol versions, and a
 * signal strength kept in two forms. Each UpdateRssi call stores the raw reading and feeds it to a
 * MovingAverage, whose value becomes FilteredRssi. The constructor passes its reading through
 * UpdateRssi, so the filter already holds one sample when the object is first seen. Equality and
 * hashing cover every property, including both RSSI values, so two objects for the same device
 * stop comparing equal once their readings differ.
 */
using System;
using LibEvremex.Util;

namespace LibEvremex.Sim_Wheel_One.Models
{
	public class BluetoothDevice : IEquatable<BluetoothDevice>
	{
		/// <summary>
		/// Created with 6 and kept for the object's lifetime, so readings from every UpdateRssi
		/// call on this instance accumulate in it.
		/// </summary>
		private readonly MovingAverage _signalFilter = new MovingAverage(6);

		public BluetoothDevice(string name, MacAddress address, int rssi, Version deviceVersion, Version protocolVersion)
		{
			Name = name;
			Address = address;
			DeviceVersion = deviceVersion;
			ProtocolVersion = protocolVersion;
			UpdateRssi(rssi);
		}

		public string        Name            { get; protected set; }
		/// <summary>
		/// The address has no setter, so it stays as given to the constructor; name and versions
		/// can be replaced by derived classes.
		/// </summary>
		public MacAddress    Address         { get; }
		public int           FilteredRssi    { get; private set; }
		public int           RawRssi         { get; private set; }
		public Version       DeviceVersion   { get; protected set; }
		public Version       ProtocolVersion { get; protected set; }

		public bool Equals(BluetoothDevice? other)
		{
			if (other == null)
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			return Name == other.Name && Equals(Address, other.Address) && FilteredRssi == other.FilteredRssi && RawRssi == other.RawRssi && Equals(DeviceVersion, other.DeviceVersion) && Equals(ProtocolVersion, other.ProtocolVersion);
		}
		public void UpdateRssi(int rssi)
		{
			RawRssi = rssi;
			// RawRssi is set first so the value added to the filter matches the stored raw
			// reading.
			_signalFilter.Add(RawRssi);
			FilteredRssi = _signalFilter.Value;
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
			return obj.GetType() == GetType() && Equals((BluetoothDevice) obj);
		}

		public override int GetHashCode()
		{
			// unchecked lets the multiply-and-xor chain wrap on overflow instead of throwing in
			// checked builds.
			unchecked
			{
				var hashCode = (Name != null ? Name.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (Address  != null ? Address.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ FilteredRssi;
				hashCode = (hashCode * 397) ^ RawRssi;
				hashCode = (hashCode * 397) ^ (DeviceVersion != null ? DeviceVersion.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (ProtocolVersion != null ? ProtocolVersion.GetHashCode() : 0);
				return hashCode;
			}
		}
	}
}
