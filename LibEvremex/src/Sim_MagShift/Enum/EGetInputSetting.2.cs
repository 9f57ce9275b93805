/*
 * Selects one MagShift input by byte code, or 0xFF for all inputs.
 */
using System;

namespace LibEvremex.Sim_MagShift.Enum
{
    public enum EGetInputSetting : byte
    {
        LeverPull = 0x00,
        LeverPush = 0x01,
        LeftButton = 0x02,
        MiddleButton = 0x03,
        RightButton = 0x04,
        AllInputs = 0xFF,
    }
}
