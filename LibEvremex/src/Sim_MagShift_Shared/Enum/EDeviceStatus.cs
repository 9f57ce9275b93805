/*
 * Bit flags for load and save outcomes; several can be set at the same time.
 */
using System;

namespace LibEvremex.Sim_MagShift_Shared.Enum
{
    [Flags]
    public enum EDeviceStatus
    {
        SettingsLoaded = 1,
        SettingsLoadError = 2,
        SettingsSaved = 4,
        SettingsSaveError = 8
    }
}
