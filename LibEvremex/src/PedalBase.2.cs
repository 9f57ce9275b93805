/*
 * Adds a pedal profile and top-deadzone control to SimBase: the top deadzone is sent as an
 * inverted 12-bit value, and a settings request also asks for the deadzone maximum.
 */
using LibEvremex.Framework;

namespace LibEvremex
{
    public class PedalBase : SimBase
    {
        protected dynamic _cmdDeadzoneMax;

        public PedalBase(PedalProfileBase activeProfile) : base(activeProfile)
        {
            ActiveProfile = activeProfile;
        }

        public PedalProfileBase ActiveProfile { get; set; }

        public int MaximumRawAdc { get; set; }

        public void SendUsbMessageDeadzoneTop(int percentageValue)
        {
            // Subtracting from 4095, the 12-bit full scale, counts the top deadzone down from the
            // end of the pedal's travel.
            _usbDeviceController.SendCommand(
                (int) _cmdDeadzoneMax,
                (int) (4095 - Converter.PercentageToTwelveBit(percentageValue)));
        }

        public override void SendUsbMessageRequestSettings()
        {
            base.SendUsbMessageRequestSettings();

            _usbDeviceController.SendCommand(
                (int) _cmdRequestData,
                (int) _cmdDeadzoneMax);
        }
    }
}
