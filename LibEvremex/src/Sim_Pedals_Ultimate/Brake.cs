/*
 * A brake pedal that adds force handling in kilograms to BrakeBase. Raw ADC readings become
 * kilograms by dividing by 25. Forces go to the device as the maximum calibration value, converted
 * through Converter.KiloGramToTwelveBit with 25 raw units per kilogram. Loading a profile, saving
 * it to EEPROM, resetting to defaults and SetBrakeForce all send that calibration value first.
 * SetBrakeForce clamps the requested force between 15 kg and RubberMaximumForce, and the rubber
 * force command is both sent and read back.
 */
using System;
using System.Threading;
using LibEvremex.Sim_Pedals_Ultimate.Enum;
using LibEvremex.Framework;

namespace LibEvremex.Sim_Pedals_Ultimate
{
    public class Brake : BrakeBase
    {
        /// <summary>
        /// 25 raw ADC units equal one kilogram; for example, a raw value of 2000 is 80 kg.
        /// </summary>
        public const double RAW_VALUE_IS_KILOGRAM = 25.0d;
        public const double MAXIMUM_FORCE_IN_KILOGRAM = 163.8d;
        public const int MINIMUM_FORCE_IN_KILOGRAM = 15;
        public const int MAXIMUM_FORCE_SOFT_RUBBER_IN_KILOGRAM = 100;
        public const int MAXIMUM_FORCE_HARD_RUBBER_IN_KILOGRAM = 140;

        private const int DEFAULT_VALUE_DEADZONE_BOTTOM_PERCENTAGE = 5;
        private const int DEFAULT_VALUE_FORCE_IN_KILOGRAM = 80;
        private const int DEFAULT_VALUE_PROFILE_ZERO_PERCENTAGE = 0;
        private const int DEFAULT_VALUE_PROFILE_TWENTY_PERCENTAGE = 20;
        private const int DEFAULT_VALUE_PROFILE_FOURTY_PERCENTAGE = 40;
        private const int DEFAULT_VALUE_PROFILE_SIXTY_PERCENTAGE = 60;
        private const int DEFAULT_VALUE_PROFILE_EIGHTY_PERCENTAGE = 80;
        private const int DEFAULT_VALUE_PROFILE_HUNDRED_PERCENTAGE = 100;

        /// <summary>
        /// Sent as a command in its own right and also as the payload of the request-data command,
        /// so the device reports the rubber force back.
        /// </summary>
        private readonly ESimPedalsUltimateCommand _cmdRubberMaxForce;

        public BrakeProfileBase ActiveProfile { get; set; }
        /// <summary>
        /// This is the upper bound in SetBrakeForce. It stays 0 until set, and while it is 0 any
        /// positive request is clamped to 0 and 0 is sent.
        /// </summary>
        public int RubberMaximumForce { get; set; }

        public double TotalForceAppliedOnBrake
        {
            get
            {
                if (RawAdcOutputValue == 0)
                {
                    return 0;
                }
                // Example: a raw value of 1000 gives 40 kg.
                return RawAdcOutputValue / RAW_VALUE_IS_KILOGRAM;
            }
        }

        public double ForceAppliedOnBrakeByUser
        {
            get
            {
                // Subtracts the base class's MinimumRawAdc, so a pedal at rest reads 0. Example:
                // raw 1000 with minimum 250 gives 30 kg; a raw value below the minimum would go
                // negative and is clamped to 0.
                var result = (RawAdcOutputValue - MinimumRawAdc) / RAW_VALUE_IS_KILOGRAM;
                if (result < 0)
                    return 0;
                return result;
            }
        }

        /// <summary>
        /// The profile goes to the base constructor and is also kept in ActiveProfile. The stored
        /// command codes are the ones the inherited SendUsbMessage methods use.
        /// </summary>
        public Brake(string pedalName, UsbDeviceControllerBase usbController, BrakeProfileBase activeProfile, ESimPedalsUltimateCommand cmdDeadzoneMax, ESimPedalsUltimateCommand cmdDeadzoneMin,
                     ESimPedalsUltimateCommand cmdProfileZero, ESimPedalsUltimateCommand cmdProfileTwenty, ESimPedalsUltimateCommand cmdProfileFourty, ESimPedalsUltimateCommand cmdProfileSixty,
                     ESimPedalsUltimateCommand cmdProfileEighty, ESimPedalsUltimateCommand cmdProfileHundred, ESimPedalsUltimateCommand cmdSave,
                     ESimPedalsUltimateCommand cmdCalibrationMaximum, ESimPedalsUltimateCommand cmdCalibrationMinumum,
                     ESimPedalsUltimateCommand cmdAxis, ESimPedalsUltimateCommand cmdDeadZoneMinOffset, ESimPedalsUltimateCommand cmdLoad,
                     ESimPedalsUltimateCommand cmdRubberMaxForce, ESimPedalsUltimateCommand cmdRequestData) : base(activeProfile)
        {
            Name = pedalName;
            _usbDeviceController = usbController;
            ActiveProfile = activeProfile;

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

            _cmdRubberMaxForce = cmdRubberMaxForce;

            _cmdRequestData = cmdRequestData;
        }

        public void SendUsbMessageRubberMaxForce(int rubberMaxForce)
        {
            _usbDeviceController.SendCommand((int)_cmdRubberMaxForce, rubberMaxForce); //Send max rubber force
            // Sleep(0) gives up the rest of the thread's time slice between sending the value and
            // requesting it back.
            Thread.Sleep(0);
            _usbDeviceController.SendCommand((int)_cmdRequestData, (int)_cmdRubberMaxForce); // Read rubber force response
        }

        public override void SendUsbMessageRequestSettings()
        {
            base.SendUsbMessageRequestSettings();
            // Runs after the base request, so a settings refresh also asks for the rubber maximum
            // force.
            _usbDeviceController.SendCommand((int)_cmdRequestData, (int)_cmdRubberMaxForce); // Read rubber force response
        }

        public void SendUsbMessageSetDefaultSettings()
        {
            // The 25.0 factor is cast to int 25 for the converter. The defaults set 80 kg maximum
            // calibration and a 5% bottom deadzone, and each curve point outputs the same
            // percentage it takes in, giving a straight line.
            SendUsbMessageMaxCalibrationValue(LibEvremex.Framework.Converter.KiloGramToTwelveBit(DEFAULT_VALUE_FORCE_IN_KILOGRAM, (int)RAW_VALUE_IS_KILOGRAM));
            SendUsbMessageDeadzoneBottom(DEFAULT_VALUE_DEADZONE_BOTTOM_PERCENTAGE);

            SendUsbMessageOutputValueWhenInpuValueIsZeroProcent(DEFAULT_VALUE_PROFILE_ZERO_PERCENTAGE);
            SendUsbMessageOutputValueWhenIputValueIsTwentyProcent(DEFAULT_VALUE_PROFILE_TWENTY_PERCENTAGE);
            SendUsbMessageOutputValueWhenIputValueIsFourtyProcent(DEFAULT_VALUE_PROFILE_FOURTY_PERCENTAGE);
            SendUsbMessageOutputValueWhenIputValueIsSixtyProcent(DEFAULT_VALUE_PROFILE_SIXTY_PERCENTAGE);
            SendUsbMessageOutputValueWhenIputValueIsEightyProcent(DEFAULT_VALUE_PROFILE_EIGHTY_PERCENTAGE);
            SendUsbMessageOutputValueWhenIputValueIsHundredProcent(DEFAULT_VALUE_PROFILE_HUNDRED_PERCENTAGE);
        }

        public void SetLoadedProfile(BrakeProfileBase brakeProfileBase)
        {
            // The profile's maximum force is converted and sent before the base class applies the
            // rest of the profile.
            SendUsbMessageMaxCalibrationValue(LibEvremex.Framework.Converter.KiloGramToTwelveBit(brakeProfileBase.MaximumCalibratedForceInKilogram, (int)RAW_VALUE_IS_KILOGRAM));
            base.SetLoadedProfile(brakeProfileBase);
        }

        public void SaveProfileToEeprom(BrakeProfileBase brakeProfileBase)
        {
            SendUsbMessageMaxCalibrationValue(LibEvremex.Framework.Converter.KiloGramToTwelveBit(brakeProfileBase.MaximumCalibratedForceInKilogram, (int)RAW_VALUE_IS_KILOGRAM));
            base.SaveProfileToEeprom(brakeProfileBase);
        }

        public double SetBrakeForce(double requestedBrakeForceInKilogram)
        {
            // Example with RubberMaximumForce 100: a request of 50 sends and returns 50, 120 gives
            // 100, and 10 gives 15. The returned value is always the force that was sent.
            if (requestedBrakeForceInKilogram >= MINIMUM_FORCE_IN_KILOGRAM && requestedBrakeForceInKilogram <= RubberMaximumForce)
            {
                SendUsbMessageMaxCalibrationValue(LibEvremex.Framework.Converter.KiloGramToTwelveBit(requestedBrakeForceInKilogram, (int)RAW_VALUE_IS_KILOGRAM));
                return requestedBrakeForceInKilogram;
            }
            else
            {
                if (requestedBrakeForceInKilogram > RubberMaximumForce)
                {
                    SendUsbMessageMaxCalibrationValue(LibEvremex.Framework.Converter.KiloGramToTwelveBit(RubberMaximumForce, (int)RAW_VALUE_IS_KILOGRAM));
                    return RubberMaximumForce;
                }
                SendUsbMessageMaxCalibrationValue(LibEvremex.Framework.Converter.KiloGramToTwelveBit(MINIMUM_FORCE_IN_KILOGRAM, (int)RAW_VALUE_IS_KILOGRAM));
                return MINIMUM_FORCE_IN_KILOGRAM;
            }
        }
    }
}
