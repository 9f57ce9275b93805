/*
 * Byte report identifiers with explicit values, so reordering the members leaves the numbers
 * unchanged.
 */
namespace LibEvremex.Sim_MagShift_Shared.Enum;

public enum EReportId : byte
{
    GamepadInput = 0x01,
    SingleCommandHostToDevice = 0x02,
    SingleCommandDeviceToHost = 0x03,
    CommandListHostToDevice = 0x05,
    GenericInterfaceResponse = 0x06,
    RawInput = 0x09
}
