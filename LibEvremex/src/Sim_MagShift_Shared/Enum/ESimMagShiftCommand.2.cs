/*
 * Int-backed command codes, each small enough for one byte, running from 0 up to HID_CMD_UNKNOWN
 * at 0xFF. The eight HID_CMD_ID_n codes are consecutive, so HID_CMD_ID_n is 5 + n; for example,
 * ID_3 is 8.
 */
namespace LibEvremex.Sim_MagShift_Shared.Enum;

public enum ESimMagShiftCommand : int
{
    HID_CMD_VERSION_MAJOR = 0,
    HID_CMD_VERSION_MINOR = 1,
    HID_CMD_VERSION_REV = 2,
    HID_CMD_PRODUCT_NUMBER = 3,
    HID_CMD_PRODUCT_TYPE = 4,
    HID_CMD_ID_0 = 5,
    HID_CMD_ID_1 = 6,
    HID_CMD_ID_2 = 7,
    HID_CMD_ID_3 = 8,
    HID_CMD_ID_4 = 9,
    HID_CMD_ID_5 = 10,
    HID_CMD_ID_6 = 11,
    HID_CMD_ID_7 = 12,
    HID_CMD_REQUEST_DATA = 16,
    HID_CMD_START_BOOTLOADER = 19,
    HID_CMD_DEVICE_STATUS = 20,
    HID_CMD_SETTINGS_SAVE = 32,
    HID_CMD_SETTINGS_LOAD = 33,
    HID_CMD_SETTINGS_GET = 34,
    HID_CMD_OUTPUT_DISABLED = 35,
    HID_CMD_RAW_INPUT_REPORT_ENABLED = 36,
    HID_CMD_UNKNOWN = 0xFF
}
