/*
 * Eight indexes from 0 to 7, with each value written in hex.
 */
namespace LibEvremex.Enum
{
    public enum EActiveProfileGuidIdMessageIndex
    {
        Zero = 0x00, One = 0x01, Two = 0x02, Three = 0x03,
        Four = 0x04, Five = 0x05, Six = 0x06, Seven = 0x07
    }
}
