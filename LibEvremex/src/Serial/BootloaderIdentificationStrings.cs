/*
 * Text constants naming each device's bootloader and its version; Sprint, Handbrake and MagShift
 * have two entries each.
 */
namespace LibEvremex.Serial
{
    public static class BootloaderIdentificationStrings
    {
        public const string Sprint = "BOOTLOADER version 2.06";
        public const string Sprint_G18 = "BOOTLOADER SPC-S G18 v1.0.0";

        /// <summary>
        /// Spaces inside these strings are part of the value, for example the two spaces in the
        /// Ultimate+ string, so an exact comparison has to match them.
        /// </summary>
        public const string UltimatePlus = "BOOTLOADER SPC-U  v1.00";
        public const string Handbrake = "BOOTLOADER SHC    v1.00";
        public const string Handbrake_SHC309 = "BOOTLOADER SHC309 v1.00";

        public const string MagShift = "MagShift Bootloader version 1.0.0";
        public const string MagShiftV2 = "MagShift Bootloader version 2.0.0";

        public const string RaceCenterEdition = "Evremex RaceCenter Bootloader version 2.0.1";

        public const string MagShiftMini = "MagShift Mini Bootloader version 2.0.0";
    }
}
