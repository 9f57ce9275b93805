using System;
using System.IO;

namespace LibEvremex.Sim_Wheel_One.Models;

/// <summary>
/// Identifies the wheel's hardware, either from a report or from explicit values.
/// </summary>
public class HardwareId
{
    #region Properties

    private const string HARDWARE_ID_UNKNOWN = "Unknown (pre-production unit)";
    /// <summary>
    /// A product number of 0xFFFF marks a unit without an assigned hardware ID.
    /// </summary>
    private const ushort PRODUCT_NUMBER_UNKNOWN = 0xFFFF;

    /// <summary>
    /// Product number identifying this wheel unit, format: XXXX.
    /// </summary>
    public ushort ProductNumber { get; }
    
    /// <summary>
    /// Product/board type identifier, e.g. H07.
    /// </summary>
    public char ProductType { get; }
    
    /// <summary>
    /// Product/board type revision number, e.g. H07.
    /// </summary>
    public Byte ProductTypeNumber { get; }
	
    /// <summary>
    /// Hardware revision identifier, e.g. PV-V4.
    /// </summary>
    public Char HardwareRevisionMajor { get; }
	
    /// <summary>
    /// Hardware revision identifier, e.g. PVV4.1.
    /// </summary>
    public Byte HardwareRevisionMinor { get; }
	
    /// <summary>
    /// Board build number, e.g. PVV4.1 (0).
    /// </summary>
    public Byte HardwarePatchLevel { get; }

    #endregion
    #region Methods

    public HardwareId(ushort productNumber, char productType, byte productTypeNumber, char hardwareRevisionMajor, byte hardwareRevisionMinor, byte hardwarePatchLevel)
    {
        ProductNumber = productNumber;
        ProductType = productType;
        ProductTypeNumber = productTypeNumber;
        HardwareRevisionMajor = hardwareRevisionMajor;
        HardwareRevisionMinor = hardwareRevisionMinor;
        HardwarePatchLevel = hardwarePatchLevel;
    }

    /// <summary>
    /// Reads 7 bytes in order. The product number is little-endian. Each char is decoded with the
    /// reader's encoding, so it takes one byte only for ASCII.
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
    
    public override String ToString()
    {
        if (ProductNumber == PRODUCT_NUMBER_UNKNOWN)
        {
            return HARDWARE_ID_UNKNOWN;
        }

        // Example: 0x1234, 'H', 7, 'V', 4, 0 gives "1234-H7-PV4". The number is always four hex
        // digits.
        var result =
            $"{ProductNumber:X4}" +
            $"-{ProductType}{ProductTypeNumber}" +
            $"-P{HardwareRevisionMajor}{HardwareRevisionMinor}";

        // A patch level of 0 is omitted. Patch level 2 adds " (2)".
        if (HardwarePatchLevel > 0) return result + $" ({HardwarePatchLevel})";

        return result;
    }

    #endregion
}
