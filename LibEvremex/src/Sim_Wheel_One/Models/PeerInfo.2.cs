using LibEvremex.Sim_Wheel_One.Protocol.Models;

namespace LibEvremex.Sim_Wheel_One.Models;

/// <summary>
/// Mutable snapshot of a connected or known peer. The fields mirror HardwareId, but without its
/// parsing and formatting.
/// </summary>
public class PeerInfo
{
    #region Properties

    /// <summary>
    /// True when the peer is connected.
    /// </summary>
    public bool Connected { get; set; }

    /// <summary>
    /// Mac address of the peer.
    /// </summary>
    public MacAddress Address { get; set; } = default!;

    /// <summary>
    /// Name of the peer.
    /// </summary>
    public PeerName Name { get; set; } = default!;

    /// <summary>
    /// RSSI of the peer.
    /// </summary>
    public sbyte Rssi { get; set; }
	
    /// <summary>
    /// Version of the device
    /// </summary>
    public VersionInformationMessage DeviceVersion { get; set; } = default!;
	
    /// <summary>
    /// Version of the supported protocol.
    /// </summary>
    public VersionInformationMessage ProtocolVersion { get; set; } = default!;
	
    /// <summary>
    /// Product number identifying this wheel unit, format: XXXX.
    /// </summary>
    public ushort ProductNumber { get; set; }
    
    /// <summary>
    /// Product/board type identifier, e.g. H07.
    /// </summary>
    public char ProductType { get; set; }
    
    /// <summary>
    /// Product/board type revision number, e.g. H07.
    /// </summary>
    public byte ProductTypeNumber { get; set; }
	
    /// <summary>
    /// Hardware revision identifier, e.g. PV-V4.
    /// </summary>
    public char HardwareRevisionMajor { get; set; }
	
    /// <summary>
    /// Hardware revision identifier, e.g. PVV4.1.
    /// </summary>
    public byte HardwareRevisionMinor { get; set; }
	
    /// <summary>
    /// Board build number, e.g. PVV4.1 (0).
    /// </summary>
    public byte HardwarePatchLevel { get; set; }

    #endregion
}
