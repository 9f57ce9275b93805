/*
 * The vendor id is a ushort, the 16-bit width of a USB vendor id.
 */
namespace LibEvremex.Enum
{
    public enum EVendorId : ushort
    {
        Evremex = 0x30b7  // 0x30b7 - 12471
    }
}
