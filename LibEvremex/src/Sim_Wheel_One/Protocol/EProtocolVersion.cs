/*
 * Uint versions that rise in declaration order, so a numeric comparison ranks later versions
 * higher.
 */
namespace LibEvremex.Sim_Wheel_One.Protocol;

public enum EProtocolVersion : uint
{
    Initialize  = 0x00000100,
    Dev1        = 0x00010000,
    Dev2        = 0x00020000,
    Release     = 0x01000000,
    ReleasePatch1 = 0x01000100,
    ReleasePatch2 = 0x01000200,
    ReleasePatch3 = 0x01000300,
}
