/*
 * Sprint pedal command numbers. General commands count up from 0; throttle starts at 32, brake at
 * 64 and clutch at 96, with the same layout in each axis block. Wherever a name appears in the
 * Racecenter or Ultimate enum too, it has the same code. Sprint has no BRAKE_RUBBER_MAX_FORCE and
 * no START_BOOTLOADER, and no name holds 15 or 19 to 31.
 */
namespace LibEvremex.Sim_Pedals_Sprint.Enum
{
    public enum SimPedalsSprintCommand
    {
        HID_CMD_VERSION_MAJOR,
        HID_CMD_VERSION_MINOR,
        HID_CMD_VERSION_REV,
        HID_CMD_PRODUCT_NUMBER,
        HID_CMD_PRODUCT_TYPE,
        HID_CMD_ID_0,
        HID_CMD_ID_1,
        HID_CMD_ID_2,
        HID_CMD_ID_3,
        HID_CMD_ID_4,
        HID_CMD_ID_5,
        HID_CMD_ID_6,
        HID_CMD_ID_7,
        /// <summary>
        /// Settings save and load are 13 and 14; no name has 15.
        /// </summary>
        HID_CMD_DEVICE_SETTINGS_SAVE,
        HID_CMD_DEVICE_SETTINGS_LOAD,
        /// <summary>
        /// The explicit 16 skips 15, so CALIB_ENABLE is 17 and CALIB_ADC is 18.
        /// </summary>
        HID_CMD_REQUEST_DATA = 16,
        HID_CMD_CALIB_ENABLE,
        HID_CMD_CALIB_ADC,

        /// <summary>
        /// The axis bases are written out, so each block starts at a fixed code whatever comes
        /// before it.
        /// </summary>
        HID_CMD_THROTTLE_SAVE = 32,
        HID_CMD_THROTTLE_CALIB_MIN,             //33
        HID_CMD_THROTTLE_CALIB_MAX,             //34
        HID_CMD_THROTTLE_AXIS,                      //35
        HID_CMD_THROTTLE_DEADZONE_MIN,          //36
        HID_CMD_THROTTLE_DEADZONE_MIN_OFFSET,   //37
        HID_CMD_THROTTLE_DEADZONE_MAX,          //38
        HID_CMD_THROTTLE_PROFILE_0,             //39
        HID_CMD_THROTTLE_PROFILE_20,            //40
        HID_CMD_THROTTLE_PROFILE_40,            //41
        HID_CMD_THROTTLE_PROFILE_60,            //42
        HID_CMD_THROTTLE_PROFILE_80,            //43
        HID_CMD_THROTTLE_PROFILE_100,           //44
        HID_CMD_THROTTLE_LOAD,                      //45
        /// <summary>
        /// An offset means the same in every block: BRAKE_AXIS is 64 + 3 = 67 and CLUTCH_AXIS is 96
        /// + 3 = 99.
        /// </summary>
        HID_CMD_BRAKE_SAVE = 64,                    //64
        HID_CMD_BRAKE_CALIB_MIN,                    //65
        HID_CMD_BRAKE_CALIB_MAX,                    //66
        HID_CMD_BRAKE_AXIS,                         //67
        HID_CMD_BRAKE_DEADZONE_MIN,                 //68
        HID_CMD_BRAKE_DEADZONE_MIN_OFFSET,          //69
        HID_CMD_BRAKE_DEADZONE_MAX,                 //70
        /// <summary>
        /// The six brake profile codes, 71 to 76, match those of the handbrake commands with the
        /// same suffixes.
        /// </summary>
        HID_CMD_BRAKE_PROFILE_0,                    //71
        HID_CMD_BRAKE_PROFILE_20,                   //72
        HID_CMD_BRAKE_PROFILE_40,                   //73
        HID_CMD_BRAKE_PROFILE_60,                   //74
        HID_CMD_BRAKE_PROFILE_80,                   //75
        HID_CMD_BRAKE_PROFILE_100,                  //76
        HID_CMD_BRAKE_LOAD,                         //77
        /// <summary>
        /// Clutch starts at its own fixed base, 32 above brake, just as brake sits 32 above
        /// throttle.
        /// </summary>
        HID_CMD_CLUTCH_SAVE = 96,                   //96
        HID_CMD_CLUTCH_CALIB_MIN,                   //97
        HID_CMD_CLUTCH_CALIB_MAX,                   //98
        HID_CMD_CLUTCH_AXIS,                        //99
        HID_CMD_CLUTCH_DEADZONE_MIN,                //100
        HID_CMD_CLUTCH_DEADZONE_MIN_OFFSET,         //101
        HID_CMD_CLUTCH_DEADZONE_MAX,                //102
        HID_CMD_CLUTCH_PROFILE_0,                   //103
        HID_CMD_CLUTCH_PROFILE_20,                  //104
        HID_CMD_CLUTCH_PROFILE_40,                  //105
        HID_CMD_CLUTCH_PROFILE_60,                  //106
        HID_CMD_CLUTCH_PROFILE_80,                  //107
        HID_CMD_CLUTCH_PROFILE_100,                 //108
        HID_CMD_CLUTCH_LOAD,                        //109
    }
}
