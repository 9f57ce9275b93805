/*
 * Ushort connection states from 0 to 9. Unknown is 0xFFFF, the largest ushort, while Initialize is
 * 0 and so the default.
 */
namespace LibEvremex.Sim_Wheel_One.Enum;

public enum EPeerDiscoveryStatus : ushort
{
    Initialize          = 0x0000,
    Idle                = 0x0001,
    DiscoveryRunning    = 0x0002,
    DirectScanActive    = 0x0003,
    DirectConnecting    = 0x0004,
    Connecting          = 0x0005,
    Connected           = 0x0006,
    Disconnecting       = 0x0007,
    Disconnected        = 0x0008,
    Error               = 0x0009,
    Unknown             = 0xFFFF
}
