namespace LibEvremex.Sim_Pedals_Ultimate.Enum
{
    /// <summary>
    /// Values sent with HID_CMD_CALIB_ENABLE, as the other legacy pedals send 1 and 0.
    /// </summary>
    public enum ESimPedalsUltimateCalibration
    {
        HID_CMD_CALIB_DISABLE = 0,
        HID_CMD_CALIB_ENABLE = 1
    }
}
