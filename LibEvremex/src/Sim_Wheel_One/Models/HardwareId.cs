/*
 * Describes a hardware identifier built either from explicit parts or by reading them in sequence
 * from a binary stream, and formats it as readable text. A product number of 0xFFFF is treated as
 * unknown and short-circuits the formatting.
 */
using System.IO;

namespace LibEvremex.Sim_Wheel_One.Models
{
	public class HardwareId
	{
		private const string HardwareIdUnknown = "Unknown (pre-production unit)";
		private const ushort ProductNumberUnknown = 0xFFFF;

		public HardwareId(ushort productNumber, char productType, byte productTypeNumber, char hardwareRevisionMajor,
		                  byte hardwareRevisionMinor, byte hardwarePatchLevel)
		{
			ProductNumber = productNumber;
			ProductType = productType;
			ProductTypeNumber = productTypeNumber;
			HardwareRevisionMajor = hardwareRevisionMajor;
			HardwareRevisionMinor = hardwareRevisionMinor;
			HardwarePatchLevel = hardwarePatchLevel;
		}

		/// <summary>
		/// Reads in field order: a 16-bit product number, a char, a byte, a char, then two bytes;
		/// the reader's encoding decides how many bytes each char takes.
		/// </summary>
		public HardwareId(in BinaryReader reader)
		{
			ProductNumber = reader.ReadUInt16();
			ProductType = reader.ReadChar();
			ProductTypeNumber = reader.ReadByte();
			HardwareRevisionMajor = reader.ReadChar();
			HardwareRevisionMinor = reader.ReadByte();
			HardwarePatchLevel = reader.ReadByte();
		}

		public ushort ProductNumber       { get; }
		public char   ProductType         { get; }
		public byte   ProductTypeNumber   { get; }
		public char   HardwareRevisionMajor { get; }
		public byte   HardwareRevisionMinor { get; }
		public byte   HardwarePatchLevel    { get; }

		public override string ToString()
		{
			// Any other fields are ignored for this product number.
			if (ProductNumber == ProductNumberUnknown)
			{
				return HardwareIdUnknown;
			}

			// Example: product number 0x1A2B, type 'W', type number 3, major 'B', minor 2 gives
			// "1A2B-W3-PB2"; a patch level of 1 would append " (1)".
			var result = $"{ProductNumber:X4}" + $"-{ProductType}{ProductTypeNumber}" +
			             $"-P{HardwareRevisionMajor}{HardwareRevisionMinor}";
			// A patch level of zero adds nothing.
			if (HardwarePatchLevel > 0)
			{
				result += $" ({HardwarePatchLevel})";
			}

			return result;
		}
	}
}
