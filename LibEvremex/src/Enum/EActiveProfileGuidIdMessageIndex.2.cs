/*
 * Names eight indices, Zero to Seven, with values 0 through 7.
 */
using System;

namespace LibEvremex.Enum
{
    public enum EActiveProfileGuidIdMessageIndex
    {
        Zero,
        One,
        Two,
        Three,
        Four,
        Five,
        Six,
        Seven,
    }
}
