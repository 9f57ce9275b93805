/*
 * Selects a lever input by byte code, or 0xFF for all.
 */
using System;

namespace LibEvremex.Sim_MagShift_Mini.Enum
{
    public enum EGetInputSetting : byte
    {
        LeverPull = 0x00,
        LeverPush = 0x01,
        AllInputs = 0xFF,
    }
}
