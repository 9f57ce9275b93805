/*
 * A non-brake pedal built on PedalBase. The constructor stores the device command codes the base
 * class uses to send settings. This class adds handling of the top deadzone. Resetting to defaults
 * sends 5% top and bottom deadzones and a straight-line curve, and loading or saving a profile
 * sends its top deadzone before the base class handles the rest.
 */
using LibEvremex.Sim_Pedals_Ultimate.Enum;

namespace LibEvremex.Sim_Pedals_Ultimate
{
    #region Pedal
    public class Pedal : PedalBase
    {
        private const int DEFAULT_VALUE_DEADZONE_BOTTOM_PERCENTAGE = 5;

        private const int DEFAULT_VALUE_DEADZONE_TOP_PERCENTAGE = 5;

        /// <summary>
        /// Each curve point outputs the same percentage it takes in, so the default response is
        /// linear from 0 to 100.
        /// </summary>
        private const int DEFAULT_VALUE_PROFILE_ZERO_PERCENTAGE = 0;
        private const int DEFAULT_VALUE_PROFILE_TWENTY_PERCENTAGE = 20;
        private const int DEFAULT_VALUE_PROFILE_FOURTY_PERCENTAGE = 40;
        private const int DEFAULT_VALUE_PROFILE_SIXTY_PERCENTAGE = 60;
        private const int DEFAULT_VALUE_PROFILE_EIGHTY_PERCENTAGE = 80;
        private const int DEFAULT_VALUE_PROFILE_HUNDRED_PERCENTAGE = 100;

        /// <summary>
        /// Holds the same profile that is passed to the base constructor.
        /// </summary>
        public PedalProfileBase ActiveProfile { get; set; }

        /// <summary>
        /// The parameters follow the same order as Brake's constructor, without the rubber force
        /// command.
        /// </summary>
        public Pedal(string pedalName, UsbDeviceControllerBase usbDeviceController, PedalProfileBase activeProfile,
                           ESimPedalsUltimateCommand cmdDeadzoneMax, ESimPedalsUltimateCommand cmdDeadzoneMin,
                           ESimPedalsUltimateCommand cmdProfileZero, ESimPedalsUltimateCommand cmdProfileTwenty, ESimPedalsUltimateCommand cmdProfileFourty,
                           ESimPedalsUltimateCommand cmdProfileSixty, ESimPedalsUltimateCommand cmdProfileEighty, ESimPedalsUltimateCommand cmdProfileHundred,
                           ESimPedalsUltimateCommand cmdSave,
                           ESimPedalsUltimateCommand cmdCalibrationMaximum, ESimPedalsUltimateCommand cmdCalibrationMinumum,
                           ESimPedalsUltimateCommand cmdAxis,
                           ESimPedalsUltimateCommand cmdDeadZoneMinOffset,
                           ESimPedalsUltimateCommand cmdLoad, ESimPedalsUltimateCommand cmdRequestData) : base(activeProfile)
        {
            Name = pedalName;
            _usbDeviceController = usbDeviceController;
            ActiveProfile = activeProfile;

            _cmdDeadzoneMax = cmdDeadzoneMax;
            _cmdDeadzoneMin = cmdDeadzoneMin;

            _cmdProfileZero = cmdProfileZero;
            _cmdProfileTwenty = cmdProfileTwenty;
            _cmdProfileFourty = cmdProfileFourty;
            _cmdProfileSixty = cmdProfileSixty;
            _cmdProfileEighty = cmdProfileEighty;
            _cmdProfileHundred = cmdProfileHundred;

            _cmdSave = cmdSave;

            _cmdCalibrationMaximum = cmdCalibrationMaximum;
            _cmdCalibrationMinimum = cmdCalibrationMinumum;

            _cmdAxis = cmdAxis;

            _cmdDeadZoneMinOffset = cmdDeadZoneMinOffset;

            _cmdLoad = cmdLoad;

            _cmdRequestData = cmdRequestData;
        }

        public void SendUsbMessageSetDefaultSettings()
        {
            // Sends the top deadzone, then the bottom deadzone, then the six curve points in
            // ascending order.
            SendUsbMessageDeadzoneTop(DEFAULT_VALUE_DEADZONE_TOP_PERCENTAGE);
            SendUsbMessageDeadzoneBottom(DEFAULT_VALUE_DEADZONE_BOTTOM_PERCENTAGE);

            SendUsbMessageOutputValueWhenInpuValueIsZeroProcent(DEFAULT_VALUE_PROFILE_ZERO_PERCENTAGE);
            SendUsbMessageOutputValueWhenIputValueIsTwentyProcent(DEFAULT_VALUE_PROFILE_TWENTY_PERCENTAGE);
            SendUsbMessageOutputValueWhenIputValueIsFourtyProcent(DEFAULT_VALUE_PROFILE_FOURTY_PERCENTAGE);
            SendUsbMessageOutputValueWhenIputValueIsSixtyProcent(DEFAULT_VALUE_PROFILE_SIXTY_PERCENTAGE);
            SendUsbMessageOutputValueWhenIputValueIsEightyProcent(DEFAULT_VALUE_PROFILE_EIGHTY_PERCENTAGE);
            SendUsbMessageOutputValueWhenIputValueIsHundredProcent(DEFAULT_VALUE_PROFILE_HUNDRED_PERCENTAGE);
        }

        public void SetLoadedProfile(PedalProfileBase pedalProfileBase)
        {
            // The top deadzone is sent first, then the base class applies the rest of the profile.
            SendUsbMessageDeadzoneTop(pedalProfileBase.DeadzoneTopPercentage);
            base.SetLoadedProfile(pedalProfileBase);
        }

        public void SaveProfileToEeprom(PedalProfileBase pedalProfileBase)
        {
            // As with loading, the top deadzone is sent before the base class writes the profile
            // to EEPROM.
            SendUsbMessageDeadzoneTop(pedalProfileBase.DeadzoneTopPercentage);
            base.SaveProfileToEeprom(pedalProfileBase);
        }
    }
    #endregion
}
