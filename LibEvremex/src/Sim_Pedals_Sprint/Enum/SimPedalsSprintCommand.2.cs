/*
 * Int-backed pedal command codes, each small enough for one byte. Device-wide codes use 0 to 18,
 * and each pedal has a block with the same layout: throttle from 32, brake from 64 and clutch from
 * 96. A pedal command is its block base plus a fixed offset; for example, calibration minimum is
 * base + 1, which gives 33, 65 and 97.
 */
namespace LibEvremex.Sim_Pedals_Sprint.Enum;

public enum SimPedalsSprintCommand : int
{
    HID_CMD_VERSION_MAJOR                   = 0, 
    HID_CMD_VERSION_MINOR                   = 1,
    HID_CMD_VERSION_REV                     = 2,
    HID_CMD_PRODUCT_NUMBER                  = 3,
    HID_CMD_PRODUCT_TYPE                    = 4,
    /// <summary>
    /// The eight ID codes are consecutive, so HID_CMD_ID_n is 5 + n.
    /// </summary>
    HID_CMD_ID_0                            = 5,
    HID_CMD_ID_1                            = 6,
    HID_CMD_ID_2                            = 7,
    HID_CMD_ID_3                            = 8,
    HID_CMD_ID_4                            = 9,
    HID_CMD_ID_5                            = 10,
    HID_CMD_ID_6                            = 11,
    HID_CMD_ID_7                            = 12,
    /// <summary>
    /// Device-wide settings save and load take 13 and 14. These are separate from the per-pedal
    /// save and load codes, which sit at block offsets 0 and 13.
    /// </summary>
    HID_CMD_DEVICE_SETTINGS_SAVE            = 13,
    HID_CMD_DEVICE_SETTINGS_LOAD            = 14,
    HID_CMD_REQUEST_DATA                    = 16,
    HID_CMD_CALIB_ENABLE                    = 17,
    HID_CMD_CALIB_ADC                       = 18,
    HID_CMD_THROTTLE_SAVE                   = 32,
    HID_CMD_THROTTLE_CALIB_MIN              = 33,
    HID_CMD_THROTTLE_CALIB_MAX              = 34,
    HID_CMD_THROTTLE_AXIS                   = 35, 
    HID_CMD_THROTTLE_DEADZONE_MIN           = 36,
    HID_CMD_THROTTLE_DEADZONE_MIN_OFFSET    = 37,
    HID_CMD_THROTTLE_DEADZONE_MAX           = 38,
    /// <summary>
    /// The profile codes, named 0 to 100 in steps of 20, are six consecutive values: 39 to 44 here,
    /// 71 to 76 for brake and 103 to 108 for clutch.
    /// </summary>
    HID_CMD_THROTTLE_PROFILE_0              = 39,    
    HID_CMD_THROTTLE_PROFILE_20             = 40,
    HID_CMD_THROTTLE_PROFILE_40             = 41,
    HID_CMD_THROTTLE_PROFILE_60             = 42,
    HID_CMD_THROTTLE_PROFILE_80             = 43,    
    HID_CMD_THROTTLE_PROFILE_100            = 44, 
    HID_CMD_THROTTLE_LOAD                   = 45, 
    HID_CMD_BRAKE_SAVE                      = 64,
    HID_CMD_BRAKE_CALIB_MIN                 = 65,
    HID_CMD_BRAKE_CALIB_MAX                 = 66,
    HID_CMD_BRAKE_AXIS                      = 67, 
    HID_CMD_BRAKE_DEADZONE_MIN              = 68,
    HID_CMD_BRAKE_DEADZONE_MIN_OFFSET       = 69,
    HID_CMD_BRAKE_DEADZONE_MAX              = 70,
    HID_CMD_BRAKE_PROFILE_0                 = 71,  
    HID_CMD_BRAKE_PROFILE_20                = 72,
    HID_CMD_BRAKE_PROFILE_40                = 73,
    HID_CMD_BRAKE_PROFILE_60                = 74,
    HID_CMD_BRAKE_PROFILE_80                = 75,
    HID_CMD_BRAKE_PROFILE_100               = 76, 
    /// <summary>
    /// Each block ends with its load code at offset 13, so the clutch block closes at 109, the
    /// largest value in the enum.
    /// </summary>
    HID_CMD_BRAKE_LOAD                      = 77, 
    HID_CMD_CLUTCH_SAVE                     = 96, 
    HID_CMD_CLUTCH_CALIB_MIN                = 97, 
    HID_CMD_CLUTCH_CALIB_MAX                = 98, 
    HID_CMD_CLUTCH_AXIS                     = 99, 
    HID_CMD_CLUTCH_DEADZONE_MIN             = 100, 
    HID_CMD_CLUTCH_DEADZONE_MIN_OFFSET      = 101, 
    HID_CMD_CLUTCH_DEADZONE_MAX             = 102, 
    HID_CMD_CLUTCH_PROFILE_0                = 103, 
    HID_CMD_CLUTCH_PROFILE_20               = 104, 
    HID_CMD_CLUTCH_PROFILE_40               = 105, 
    HID_CMD_CLUTCH_PROFILE_60               = 106, 
    HID_CMD_CLUTCH_PROFILE_80               = 107, 
    HID_CMD_CLUTCH_PROFILE_100              = 108, 
    HID_CMD_CLUTCH_LOAD                     = 109, 
}
