/*
 * Report id bytes; 1 to 6 are consecutive and Led jumps to 104, so every value is written out.
 */
namespace LibEvremex.Sim_DisplayDash.Protocol
{
    public enum EReportId : byte
    {
        JoystickInput           = 1,
        KeyboardInput           = 2,
        ConsumerInput           = 3,
        MouseInput              = 4,
        DeviceTx                = 5,
        DeviceRx                = 6,
        Led                     = 104
    }
}
