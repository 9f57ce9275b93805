namespace SmartControl.Hid.Keyboard
{
    /// <summary>
    /// Usage ids of the media keys the presets name, from the USB HID usage tables, consumer page
    /// (0x0C).
    /// </summary>
    public enum ConsumerControlUsageCodes : ushort
    {
        ScanNextTrack = 0xB5,
        PlayPause = 0xCD,
        VolumeIncrement = 0xE9,
        VolumeDecrement = 0xEA
    }
}
