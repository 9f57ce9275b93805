using System;

namespace LibEvremex.Sim_Handbrake_V2.Enum
{
    /// <summary>
    /// HID command bytes for the handbrake. 0x00 to 0x3F is the common range, and 0x40 to 0x5F is
    /// handbrake-only.
    /// </summary>
    public enum ESimHandbrakeV2Command
    {
        // Common Commands 0x00 - 0x3F
        HID_CMD_VERSION_MAJOR = 0x00,                   // Get the device an profile Major version
        HID_CMD_VERSION_MINOR = 0x01,                   // Get the device an profile Minor version
        HID_CMD_VERSION_REV = 0x02,                     // Get the device an profile Revision number
        HID_CMD_PRODUCT_NUMBER = 0x03,                  // Get the serial or product number of the MCU
        HID_CMD_PRODUCT_TYPE = 0x04,                    // Get the product type
        /// <summary>
        /// The device identifier is spread over eight commands, one for each slot.
        /// </summary>
        HID_CMD_ID_0 = 0x05,                            // ID 
        HID_CMD_ID_1 = 0x06,                            // ID
        HID_CMD_ID_2 = 0x07,                            // ID
        HID_CMD_ID_3 = 0x08,                            // ID
        HID_CMD_ID_4 = 0x09,                            // ID
        HID_CMD_ID_5 = 0x0A,                            // ID
        HID_CMD_ID_6 = 0x0B,                            // ID
        HID_CMD_ID_7 = 0x0C,                            // ID
        HID_CMD_DEVICE_SETTINGS_SAVE = 0x0D,            // Save device config to flash
        HID_CMD_DEVICE_SETTINGS_LOAD = 0x0E,            // Load the device settings from flash
        /// <summary>
        /// 0x0F is skipped, so the command values are not contiguous.
        /// </summary>
        HID_CMD_REQUEST_DATA = 0x10,                    // Request the application data frame
        /// <summary>
        /// Turns on calibration values in the data frame returned by HID_CMD_REQUEST_DATA.
        /// </summary>
        HID_CMD_CALIB_ENABLE = 0x11,                    // Enable calibration. This will send calibration values in the request_data frame
        HID_CMD_CALIB_ADC = 0x12,                       // Send the ADC output values in the request_data frame

        // Handbrake Commands 0x40 - 0x5F
        HID_CMD_HANDBRAKE_SAVE = 0x40,                  // Save handbrake settings (this will save the slected profile)
        HID_CMD_HANDBRAKE_CALIB_MIN = 0x41,             // Set brake calibration minimum
        HID_CMD_HANDBRAKE_CALIB_MAX = 0x42,             // Set brake calibration maximum
        HID_CMD_HANDBRAKE_AXIS = 0x43,
        HID_CMD_HANDBRAKE_DEADZONE_MIN = 0x44,          // Set the minimum deadzon value (the value can be undershot)
        HID_CMD_HANDBRAKE_DEADZONE_MIN_OFFSET = 0x45,   // Set the minimum deadzon offset (set value cannot be undershot)
        HID_CMD_HANDBRAKE_DEADZONE_MAX = 0x46,          // Set the maximum deadzone value
        /// <summary>
        /// Six torque profile points, set at 0, 20, 40, 60, 80 and 100.
        /// </summary>
        HID_CMD_HANDBRAKE_PROFILE_0 = 0x47,             // Write torque profile
        HID_CMD_HANDBRAKE_PROFILE_20 = 0x48,            // Write torque profile
        HID_CMD_HANDBRAKE_PROFILE_40 = 0x49,            // Write torque profile
        HID_CMD_HANDBRAKE_PROFILE_60 = 0x4A,            // Write torque profile
        HID_CMD_HANDBRAKE_PROFILE_80 = 0x4B,            // Write torque profile
        HID_CMD_HANDBRAKE_PROFILE_100 = 0x4C,           // Write torque profile
        /// <summary>
        /// Stays within the handbrake range, which ends at 0x5F.
        /// </summary>
        HID_CMD_HANDBRAKE_LOAD = 0x4D,
    }
}
