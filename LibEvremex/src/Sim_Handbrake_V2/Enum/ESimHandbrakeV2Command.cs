/*
 * Handbrake command numbers: general commands count up from 0, and the handbrake commands form a
 * block that starts at 64.
 */
namespace LibEvremex.Sim_Handbrake_V2.Enum
{
    public enum ESimHandbrakeV2Command
    {
        HID_CMD_VERSION_MAJOR,
        HID_CMD_VERSION_MINOR,
        HID_CMD_VERSION_REV,
        HID_CMD_PRODUCT_NUMBER,
        HID_CMD_PRODUCT_TYPE,
        /// <summary>
        /// ID_0 to ID_7 take the eight consecutive codes 5 to 12.
        /// </summary>
        HID_CMD_ID_0,
        HID_CMD_ID_1,
        HID_CMD_ID_2,
        HID_CMD_ID_3,
        HID_CMD_ID_4,
        HID_CMD_ID_5,
        HID_CMD_ID_6,
        HID_CMD_ID_7,
        /// <summary>
        /// Settings save is 13 and load is 14; no name has 15, since REQUEST_DATA is fixed at 16.
        /// </summary>
        HID_CMD_DEVICE_SETTINGS_SAVE,
        HID_CMD_DEVICE_SETTINGS_LOAD,
        /// <summary>
        /// The explicit 16 restarts the counting, so CALIB_ENABLE is 17 and CALIB_ADC is 18.
        /// </summary>
        HID_CMD_REQUEST_DATA = 16,
        HID_CMD_CALIB_ENABLE,
        HID_CMD_CALIB_ADC,

        /// <summary>
        /// The handbrake block starts at 64, the base the pedal enums use for brake, and its codes
        /// 64 to 77 match the brake codes of the same names.
        /// </summary>
        HID_CMD_HANDBRAKE_SAVE = 64,
        HID_CMD_HANDBRAKE_CALIB_MIN,            //65
        HID_CMD_HANDBRAKE_CALIB_MAX,            //66
        HID_CMD_HANDBRAKE_AXIS,                     //67
        HID_CMD_HANDBRAKE_DEADZONE_MIN,         //68
        HID_CMD_HANDBRAKE_DEADZONE_MIN_OFFSET,  //69
        HID_CMD_HANDBRAKE_DEADZONE_MAX,         //70

        /// <summary>
        /// Six consecutive profile codes, one for each step of 20 from 0 to 100.
        /// </summary>
        HID_CMD_HANDBRAKE_PROFILE_0,            //71
        HID_CMD_HANDBRAKE_PROFILE_20,           //72
        HID_CMD_HANDBRAKE_PROFILE_40,           //73
        HID_CMD_HANDBRAKE_PROFILE_60,           //74
        HID_CMD_HANDBRAKE_PROFILE_80,           //75
        HID_CMD_HANDBRAKE_PROFILE_100,          //76
        HID_CMD_HANDBRAKE_LOAD,                     //77
    }
}
