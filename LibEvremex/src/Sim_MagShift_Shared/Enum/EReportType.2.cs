/*
 * Two byte-sized report types with explicit values 0x01 and 0x10.
 */
namespace LibEvremex.Sim_MagShift_Shared.Enum;

public enum EReportType : byte
{
    COMMAND_LIST = 0x01,
    MAGSHIFT_INPUT_SETTINGS = 0x10
}
