namespace LibEvremex.Serial
{
    /// <summary>
    /// USB product IDs seen when a device sits in bootloader mode.
    /// </summary>
    public enum EBootloaderPid
    {
        EvremexGeneric = 0x1,
        McuBootDongle = 0x1007, // McuBoot dngl
        McuBootWheel = 0x1009, // McuBoot wheel
    }
}
