/*
 * MagShift command numbers: general codes from 0, a device status code after the bootloader code,
 * settings codes from 32, and status codes from 0xFC upward.
 */
namespace LibEvremex.Sim_MagShift_Shared.Enum
{
    public enum ESimMagShiftCommand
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
        /// 13 to 15 are unused, since REQUEST_DATA is fixed at 16.
        /// </summary>
        HID_CMD_REQUEST_DATA = 16,
        HID_CMD_START_BOOTLOADER = 19,  // 19
        HID_CMD_DEVICE_STATUS,  // 20
        /// <summary>
        /// SETTINGS_SAVE is fixed at 32 and the next four codes count on from it up to 36.
        /// </summary>
        HID_CMD_SETTINGS_SAVE = 32,   //32
        HID_CMD_SETTINGS_LOAD,    //33
		HID_CMD_SETTINGS_GET,     //34
		HID_CMD_OUTPUT_DISABLED,  //35
		HID_CMD_RAW_INPUT_REPORT_ENABLED, //36

		/// <summary>
		/// 0xFC restarts the counting: ERR is 0xFD, VERSION_REQUEST is 0xFE, and UNKNOWN is fixed
		/// at 0xFF.
		/// </summary>
		HID_CMD_OK = 0xFC,
		HID_CMD_ERR,
		HID_CMD_VERSION_REQUEST,
		HID_CMD_UNKNOWN = 0xFF
	}
}
