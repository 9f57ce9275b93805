/*
 * Byte report ids with explicit values; the numbering jumps from 0x06 to 0x09.
 */
namespace LibEvremex.Sim_Wheel_One.Enum;

public enum EReportId : byte
{
    JoystickInput   = 0x01,
    KeyboardInput   = 0x02,
    ConsumerInput   = 0x03,
    MouseInput      = 0x04,
    DongleTx        = 0x05,
    DeviceRx        = 0x06,
    TelemetryTx     = 0x09,
    TelemetryRx     = 0x0A
}
