namespace LibEvremex.Interface
{
    /// <summary>
    /// Separate from IEvremexDevice so only devices able to reboot into the bootloader expose it.
    /// </summary>
    public interface IFirmwareRebootable : IEvremexDevice
    {
        void RebootIntoBootloader();
    }
}
