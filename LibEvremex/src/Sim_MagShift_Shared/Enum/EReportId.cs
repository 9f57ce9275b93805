namespace LibEvremex.Sim_MagShift_Shared.Enum
{
    /// <summary>
    /// 0x04, 0x07 and 0x08 have no member here.
    /// </summary>
    public enum EReportId : byte
    {
        GamepadInput               = 0x01,

        // Used when the host sends a single command with optional data to the device,
        // or such a command reply from device to hosts.
        SingleCommandHostToDevice  = 0x02,
        /// <summary>
        /// Paired with 0x02 for replies to single commands.
        /// </summary>
        SingleCommandDeviceToHost  = 0x03,

        // For the device -> host direction, see SingleCommand report.
        CommandListHostToDevice    = 0x05,

        GenericInterfaceResponse   = 0x06,
        RawInput                   = 0x09
    }
}
