namespace LibEvremex.Enum
{
    /// <summary>
    /// ushort matches the 16-bit USB product id field.
    /// </summary>
    public enum EProductId : ushort
    {
        /// <summary>
        /// The only id outside the 0x1001 to 0x100C range.
        /// </summary>
        LegacyBootloader = 1,

        Sprint = 0x1001,  // Evremex S SPRINT - 4097
        HandbrakeV2 = 0x1002,     // Evremex Handbrake - 4098
        UltimatePlus = 0x1003,    // Evremex Ultimate+ pedals - 4099
        RaceCenterEdition = 0x1004,    // Evremex RaceCenter pedals - 4100

        MagShift = 0x1005,  // MagShift - 4101
        MagShiftMini = 0x1006,  // MagShift Mini - 4102

        /// <summary>
        /// The One and DisplayDash families each have separate bootloader and app ids.
        /// </summary>
        OneDongleBootloader = 0x1007,
        OneDongleApp = 0x1008,

        OneWheelBootloader = 0x1009,
        OneWheelApp = 0x100A,

        DisplayDashBootloader = 0x100B,
        DisplayDashApp = 0x100C,
    }
}
