/*
 * Holds one bootloader identification string for each device variant, grouped by product family.
 */
namespace LibEvremex.Serial
{
    public static class BootloaderIds
    {
        // Sim Pedals Sprint
        public const string SimPedalsSprint_SPC_S = @"BOOTLOADER version 2.06";
        /// <summary>
        /// These strings must match exactly, and the spacing inside them is part of the value.
        /// </summary>
        public const string SimPedalsSprint_SPC_S_G18 = @"BOOTLOADER SPC-S G18 v1.0.0";

        // Sim Pedals Ultimate
        public const string SimPedalsUltimate_SPC_U = @"BOOTLOADER SPC-U  v1.00";
        
        // Sim Handbrake V2
        public const string SimHandbrakeV2_SHC = @"BOOTLOADER SHC    v1.00";
        /// <summary>
        /// The SHC and SHC309 strings are padded to the same width before the version, so SHC is
        /// followed by four spaces and SHC309 by one.
        /// </summary>
        public const string SimHandbrakeV2_SHC309 = @"BOOTLOADER SHC309 v1.00";

        // MagShift
        public const string MagShift_1_0_0 = @"MagShift Bootloader version 1.0.0";
        public const string MagShift_2_0_0 = @"MagShift Bootloader version 2.0.0";

        // Sim Pedals Racecenter
        public const string SimPedalsRacecenter_SPC_R = @"Evremex RaceCenter Bootloader version 2.0.1";

        // Shifter MagShift Mini
        public const string MagShift_Mini_2_0_0 = @"MagShift Mini Bootloader version 2.0.0";
    }
}
