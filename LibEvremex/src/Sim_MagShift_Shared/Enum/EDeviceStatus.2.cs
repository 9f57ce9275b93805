/*
 * Bit flags for settings load and save outcomes, one bit each, which combine by OR.
 */
using System;

namespace LibEvremex.Sim_MagShift_Shared.Enum
{
    [Flags]
    public enum EDeviceStatus : int
    {
        SettingsLoaded = 0x00000001,
        SettingsLoadError = 0x00000002,
        SettingsSaved = 0x00000004,
        SettingsSaveError = 0x00000008,
    }
}
