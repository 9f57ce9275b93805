/*
 * Racecenter pedal command numbers. General commands take 0 to 31, then throttle starts at 32,
 * brake at 64 and clutch at 96, one block of 32 codes per axis. Unlike the Sprint and Ultimate
 * enums, every code from 15 to 31 has a name, through HID_CMD_EMPTY and the placeholders, and
 * HID_CMD_NO_GET sits at 255.
 */
namespace LibEvremex.Sim_Pedals_Racecenter.Enum
{
    public enum ESimPedalsRacecenterCommand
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
        HID_CMD_DEVICE_SETTINGS_SAVE,
        HID_CMD_DEVICE_SETTINGS_LOAD,
        /// <summary>
        /// EMPTY takes 15, so the explicit 16 on the next line is the same value that counting
        /// order would give.
        /// </summary>
        HID_CMD_EMPTY,
        HID_CMD_REQUEST_DATA = 16,
        HID_CMD_CALIB_ENABLE,
        HID_CMD_CALIB_ADC,
        /// <summary>
        /// START_BOOTLOADER follows CALIB_ADC and so is 19, the same code that MagShift uses for
        /// its bootloader command.
        /// </summary>
        HID_CMD_START_BOOTLOADER,
        /// <summary>
        /// The placeholders fill 20 to 31, so counting alone would give THROTTLE_SAVE 32; the
        /// explicit 32 gives the same value.
        /// </summary>
        HID_CMD_UNDEFINED_20,
        HID_CMD_UNDEFINED_21,
        HID_CMD_UNDEFINED_22,
        HID_CMD_UNDEFINED_23,
        HID_CMD_UNDEFINED_24,
        HID_CMD_UNDEFINED_25,
        HID_CMD_UNDEFINED_26,
        HID_CMD_UNDEFINED_27,
        HID_CMD_UNDEFINED_28,
        HID_CMD_UNDEFINED_29,
        HID_CMD_UNDEFINED_30,
        HID_CMD_UNDEFINED_31,

        /// <summary>
        /// Every axis block has the same layout: save, calib min, calib max, axis, deadzone min,
        /// its offset, deadzone max, six profile points and load. A code is therefore its axis base
        /// plus its offset; BRAKE_DEADZONE_MAX, for example, is 64 + 6 = 70.
        /// </summary>
        HID_CMD_THROTTLE_SAVE = 32,
        HID_CMD_THROTTLE_CALIB_MIN,             //33
        HID_CMD_THROTTLE_CALIB_MAX,             //34
        HID_CMD_THROTTLE_AXIS,                      //35
        HID_CMD_THROTTLE_DEADZONE_MIN,          //36
        HID_CMD_THROTTLE_DEADZONE_MIN_OFFSET,   //37
        HID_CMD_THROTTLE_DEADZONE_MAX,          //38
        /// <summary>
        /// The profile codes step by one for each point, so THROTTLE_PROFILE_60 is 39 + 3 = 42.
        /// </summary>
        HID_CMD_THROTTLE_PROFILE_0,             //39
        HID_CMD_THROTTLE_PROFILE_20,            //40
        HID_CMD_THROTTLE_PROFILE_40,            //41
        HID_CMD_THROTTLE_PROFILE_60,            //42
        HID_CMD_THROTTLE_PROFILE_80,            //43
        HID_CMD_THROTTLE_PROFILE_100,           //44
        HID_CMD_THROTTLE_LOAD,                      //45
        HID_CMD_BRAKE_SAVE = 64,                    //64
        HID_CMD_BRAKE_CALIB_MIN,                    //65
        HID_CMD_BRAKE_CALIB_MAX,                    //66
        HID_CMD_BRAKE_AXIS,                         //67
        HID_CMD_BRAKE_DEADZONE_MIN,                 //68
        HID_CMD_BRAKE_DEADZONE_MIN_OFFSET,          //69
        HID_CMD_BRAKE_DEADZONE_MAX,                 //70
        HID_CMD_BRAKE_PROFILE_0,                    //71
        HID_CMD_BRAKE_PROFILE_20,                   //72
        HID_CMD_BRAKE_PROFILE_40,                   //73
        HID_CMD_BRAKE_PROFILE_60,                   //74
        HID_CMD_BRAKE_PROFILE_80,                   //75
        HID_CMD_BRAKE_PROFILE_100,                  //76
        HID_CMD_BRAKE_LOAD,                         //77
        /// <summary>
        /// Only brake has this extra entry after LOAD, so the brake block ends at 78 while the
        /// throttle and clutch blocks end at offset 13.
        /// </summary>
        HID_CMD_BRAKE_RUBBER_MAX_FORCE,             //78
        /// <summary>
        /// The clutch base is fixed at 96, so brake's extra entry does not shift any clutch code.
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
        /// <summary>
        /// NO_GET is fixed at 255, the largest value one byte can hold, far above the last clutch
        /// code, 109.
        /// </summary>
        HID_CMD_NO_GET = 255
    }
}
