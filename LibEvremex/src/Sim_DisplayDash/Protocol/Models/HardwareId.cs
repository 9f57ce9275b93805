/*
 * Holds a hardware identity, either from explicit values or read from a report, and formats it as
 * a compact part number. The fields are immutable once constructed. ToString gives the unknown
 * text for one reserved product number and otherwise builds the code from every field.
 */
using System.IO;
using System.Text.RegularExpressions;

namespace LibEvremex.Sim_DisplayDash.Protocol.Models
{
    public class HardwareId
    {
        private const string HardwareIdUnknown = "Unknown (pre-production unit)";
        private const ushort ProductNumberUnknown = 0xFFFF;


        public HardwareId(ushort productNumber, char productType, byte productTypeNumber, char hardwareRevisionMajor,
            byte hardwareRevisionMinor,
            byte hardwarePatchLevel)
        {
            ProductNumber = productNumber;
            ProductType = productType;
            ProductTypeNumber = productTypeNumber;
            HardwareRevisionMajor = hardwareRevisionMajor;
            HardwareRevisionMinor = hardwareRevisionMinor;
            HardwarePatchLevel = hardwarePatchLevel;
        }

        /// <summary>
        /// ProductNumber is 2 bytes little-endian, as BinaryReader always reads, and the other
        /// fields follow in declaration order. The two char fields are decoded with the reader's
        /// encoding, which takes one byte each for ASCII.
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

        public ushort ProductNumber { get; }
        public char ProductType { get; }
        public byte ProductTypeNumber { get; }
        public char HardwareRevisionMajor { get; }
        public byte HardwareRevisionMinor { get; }
        public byte HardwarePatchLevel { get; }


        public override string ToString()
        {
            // ProductNumber 0xFFFF returns the fixed unknown text and ignores every other field.
            if (ProductNumber == ProductNumberUnknown)
                return HardwareIdUnknown;

            // Example: 0x1A2B, 'D', 3, 'B', 1 with patch 2 gives "1A2B-D3-PB1 (#2)"; with patch 0
            // the suffix is left off. The Regex then strips any whitespace, such as a space in a
            // char field.
            string asString = $"{ProductNumber:X4}" +
                              $"-{ProductType}" +
                              $"{ProductTypeNumber}" +
                              $"-P" +
                              $"{HardwareRevisionMajor}" +
                              $"{HardwareRevisionMinor}";
            asString = Regex.Replace(asString, @"\s+", string.Empty);
            if (HardwarePatchLevel > 0)
                asString += $" (#{HardwarePatchLevel})";
            return asString;
        }
    }
}
