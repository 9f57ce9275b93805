/*
 * Turns pedal settings into USB commands for a Racecenter pedal set, and turns raw brake readings
 * into kilograms. Each Brake or Pedal is built with its own command codes. The constructor stores
 * them in base-class fields, so the inherited senders address that pedal. Brake scales readings at
 * 25 raw units per kilogram and keeps a rubber limit that caps the requested brake force. Before
 * handing a profile to the base class to load or save, Brake sends the maximum calibration value.
 * Pedal does the same with the top deadzone.
 */
using System;
using System.Threading;
using LibEvremex.Framework;
using LibEvremex.Sim_Pedals_Racecenter.Enum;

namespace LibEvremex.Sim_Pedals_Racecenter
{
    public class Brake : BrakeBase
    {
        /// <summary>
        /// Scale between raw readings and kilograms. Readings are divided by it, and its int form
        /// is passed to Converter.KiloGramToTwelveBit when kilograms go to the device.
        /// </summary>
        public const double RAW_VALUE_IS_KILOGRAM = 25;
        /// <summary>
        /// Multiplied by RAW_VALUE_IS_KILOGRAM this gives 4095, the top of a 12-bit range.
        /// </summary>
        public const double MAXIMUM_FORCE_IN_KILOGRAM = 163.8;
        /// <summary>
        /// Lower bound that SetBrakeForce applies before the rubber limit.
        /// </summary>
        public const int MINIMUM_FORCE_IN_KILOGRAM = 15;
        /// <summary>
        /// Candidate values for RubberMaximumForce, from 30 to 70 kg. A value of
        /// MAXIMUM_FORCE_UNKNOWN (0) makes SetBrakeForce return 0, because its Min step runs after
        /// the Max step.
        /// </summary>
        public const int MAXIMUM_FORCE_TWO_SOFT_ELASTOMERS_IN_KILOGRAM = 30;
        public const int MAXIMUM_FORCE_LONG_SOFT_SHORT_HARD_ELASTOMERS_IN_KILOGRAM = 40;
        public const int MAXIMUM_FORCE_LONG_HARD_SHORT_SOFT_ELASTOMERS_IN_KILOGRAM = 50;
        public const int MAXIMUM_FORCE_TWO_HARD_ELASTOMERS_IN_KILOGRAM = 70;
        public const int MAXIMUM_FORCE_UNKNOWN = 0;

        /// <summary>
        /// Used only by SendUsbMessageSetDefaultSettings. The default force of 70 kg is sent as a
        /// calibration value, not stored in RubberMaximumForce.
        /// </summary>
        private const int DEFAULT_VALUE_DEADZONE_BOTTOM_PERCENTAGE = 5;
        private const int DEFAULT_VALUE_FORCE_IN_KILOGRAM = 70;
        /// <summary>
        /// Each curve default equals the input percentage it belongs to, so the default curve is a
        /// straight line from 0 to 100.
        /// </summary>
        private const int DEFAULT_VALUE_PROFILE_ZERO_PERCENTAGE = 0;
        private const int DEFAULT_VALUE_PROFILE_TWENTY_PERCENTAGE = 20;
        private const int DEFAULT_VALUE_PROFILE_FOURTY_PERCENTAGE = 40;
        private const int DEFAULT_VALUE_PROFILE_SIXTY_PERCENTAGE = 60;
        private const int DEFAULT_VALUE_PROFILE_EIGHTY_PERCENTAGE = 80;
        private const int DEFAULT_VALUE_PROFILE_HUNDRED_PERCENTAGE = 100;

        /// <summary>
        /// Command code for the rubber limit. It is sent as a command, and also as the argument of
        /// a data request so the device reports that setting back.
        /// </summary>
        private ESimPedalsRacecenterCommand _cmdRubberMaxForce;

        /// <summary>
        /// Copies each command code into the field the base-class senders use, so swapping two
        /// arguments sends that setting to a different device function. RubberMaximumForce starts
        /// at 70 kg until a caller changes it.
        /// </summary>
        public Brake(
            string pedalName,
            UsbDeviceControllerBase usbController,
            BrakeProfileBase activeProfile,
            ESimPedalsRacecenterCommand cmdDeadzoneMax,
            ESimPedalsRacecenterCommand cmdDeadzoneMin,
            ESimPedalsRacecenterCommand cmdProfileZero,
            ESimPedalsRacecenterCommand cmdProfileTwenty,
            ESimPedalsRacecenterCommand cmdProfileFourty,
            ESimPedalsRacecenterCommand cmdProfileSixty,
            ESimPedalsRacecenterCommand cmdProfileEighty,
            ESimPedalsRacecenterCommand cmdProfileHundred,
            ESimPedalsRacecenterCommand cmdSave,
            ESimPedalsRacecenterCommand cmdCalibrationMaximum,
            ESimPedalsRacecenterCommand cmdCalibrationMinimum,
            ESimPedalsRacecenterCommand cmdAxis,
            ESimPedalsRacecenterCommand cmdDeadZoneMinOffset,
            ESimPedalsRacecenterCommand cmdLoad,
            ESimPedalsRacecenterCommand cmdRubberMaxForce,
            ESimPedalsRacecenterCommand cmdRequestData) : base(activeProfile)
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
            _cmdCalibrationMinimum = cmdCalibrationMinimum;
            _cmdAxis = cmdAxis;
            _cmdDeadZoneMinOffset = cmdDeadZoneMinOffset;
            _cmdLoad = cmdLoad;
            _cmdRequestData = cmdRequestData;
            _cmdRubberMaxForce = cmdRubberMaxForce;
            RubberMaximumForce = MAXIMUM_FORCE_TWO_HARD_ELASTOMERS_IN_KILOGRAM;
        }

        /// <summary>
        /// Holds the same profile that was passed to the base constructor; setting this property
        /// later changes only this property.
        /// </summary>
        public BrakeProfileBase ActiveProfile { get; set; }

        public int RubberMaximumForce { get; set; }

        /// <summary>
        /// Whole load on the sensor, including any preload. For example, a reading of 1750 gives
        /// 1750 / 25 = 70 kg, and a reading of 0 gives 0.
        /// </summary>
        public double TotalForceAppliedOnBrake
        {
            get
            {
                if (RawAdcOutputValue == 0)
                {
                    return 0;
                }

                return RawAdcOutputValue / RAW_VALUE_IS_KILOGRAM;
            }
        }

        /// <summary>
        /// Load above the calibrated minimum. Dividing by the double constant keeps fractions: a
        /// reading of 1260 with a minimum of 250 gives 1010 / 25 = 40.4 kg. A reading below the
        /// minimum is clamped to 0 rather than returned as a negative force.
        /// </summary>
        public double ForceAppliedOnBrakeByUser
        {
            get
            {
                double force = (RawAdcOutputValue - MinimumRawAdc) / RAW_VALUE_IS_KILOGRAM;
                if (force < 0)
                {
                    return 0;
                }

                return force;
            }
        }

        #region Methods - public

        /// <summary>
        /// Sends the new limit, yields the rest of the thread's time slice, then asks the device to
        /// report the rubber setting back. RubberMaximumForce itself is not changed here.
        /// </summary>
        public void SendUsbMessageRubberMaxForce(int rubberMaxForce)
        {
            _usbDeviceController.SendCommand((int)_cmdRubberMaxForce, rubberMaxForce);
            Thread.Sleep(0);
            _usbDeviceController.SendCommand((int)_cmdRequestData, (int)_cmdRubberMaxForce);
        }

        /// <summary>
        /// Adds a request for the rubber limit after the requests the base class sends.
        /// </summary>
        public override void SendUsbMessageRequestSettings()
        {
            base.SendUsbMessageRequestSettings();
            _usbDeviceController.SendCommand((int)_cmdRequestData, (int)_cmdRubberMaxForce);
        }

        /// <summary>
        /// Restores factory values in a fixed order: maximum calibration from 70 kg, a 5 % bottom
        /// deadzone, then the six curve points. No top deadzone is sent for the brake.
        /// </summary>
        public void SendUsbMessageSetDefaultSettings()
        {
            SendUsbMessageMaxCalibrationValue(Converter.KiloGramToTwelveBit(DEFAULT_VALUE_FORCE_IN_KILOGRAM, (int)RAW_VALUE_IS_KILOGRAM));
            SendUsbMessageDeadzoneBottom(DEFAULT_VALUE_DEADZONE_BOTTOM_PERCENTAGE);
            SendUsbMessageOutputValueWhenInpuValueIsZeroProcent(DEFAULT_VALUE_PROFILE_ZERO_PERCENTAGE);
            SendUsbMessageOutputValueWhenIputValueIsTwentyProcent(DEFAULT_VALUE_PROFILE_TWENTY_PERCENTAGE);
            SendUsbMessageOutputValueWhenIputValueIsFourtyProcent(DEFAULT_VALUE_PROFILE_FOURTY_PERCENTAGE);
            SendUsbMessageOutputValueWhenIputValueIsSixtyProcent(DEFAULT_VALUE_PROFILE_SIXTY_PERCENTAGE);
            SendUsbMessageOutputValueWhenIputValueIsEightyProcent(DEFAULT_VALUE_PROFILE_EIGHTY_PERCENTAGE);
            SendUsbMessageOutputValueWhenIputValueIsHundredProcent(DEFAULT_VALUE_PROFILE_HUNDRED_PERCENTAGE);
        }

        /// <summary>
        /// The calibration value is sent first, converted from the profile's kilograms. The base
        /// class then sends the rest of the profile.
        /// </summary>
        public void SetLoadedProfile(BrakeProfileBase brakeProfileBase)
        {
            SendUsbMessageMaxCalibrationValue(Converter.KiloGramToTwelveBit(brakeProfileBase.MaximumCalibratedForceInKilogram, (int)RAW_VALUE_IS_KILOGRAM));
            base.SetLoadedProfile(brakeProfileBase);
        }

        /// <summary>
        /// Same order as SetLoadedProfile: the calibration force goes out before the base class
        /// writes the profile to EEPROM.
        /// </summary>
        public void SaveProfileToEeprom(BrakeProfileBase brakeProfileBase)
        {
            SendUsbMessageMaxCalibrationValue(Converter.KiloGramToTwelveBit(brakeProfileBase.MaximumCalibratedForceInKilogram, (int)RAW_VALUE_IS_KILOGRAM));
            base.SaveProfileToEeprom(brakeProfileBase);
        }

        /// <summary>
        /// Clamps the request to the range from 15 kg to RubberMaximumForce, sends it as the
        /// maximum calibration, and returns the value actually used. With the default limit of 70,
        /// a request of 100 returns 70 and a request of 10 returns 15.
        /// </summary>
        public double SetBrakeForce(double brakeForce)
        {
            brakeForce = Math.Max(brakeForce, MINIMUM_FORCE_IN_KILOGRAM);
            brakeForce = Math.Min(brakeForce, RubberMaximumForce);
            SendUsbMessageMaxCalibrationValue(
                Converter.KiloGramToTwelveBit(brakeForce, (int)RAW_VALUE_IS_KILOGRAM));
            return brakeForce;
        }

        #endregion
    }

    /// <summary>
    /// Non-brake pedal. It has no force scaling and adds a top deadzone to the base settings.
    /// </summary>
    public class Pedal : PedalBase
    {
        /// <summary>
        /// Default deadzones of 5 % at the bottom and 10 % at the top; the curve defaults are a
        /// straight line, as for Brake.
        /// </summary>
        private const int DEFAULT_VALUE_DEADZONE_BOTTOM_PERCENTAGE = 5;
        private const int DEFAULT_VALUE_DEADZONE_TOP_PERCENTAGE = 10;
        private const int DEFAULT_VALUE_PROFILE_ZERO_PERCENTAGE = 0;
        private const int DEFAULT_VALUE_PROFILE_TWENTY_PERCENTAGE = 20;
        private const int DEFAULT_VALUE_PROFILE_FOURTY_PERCENTAGE = 40;
        private const int DEFAULT_VALUE_PROFILE_SIXTY_PERCENTAGE = 60;
        private const int DEFAULT_VALUE_PROFILE_EIGHTY_PERCENTAGE = 80;
        private const int DEFAULT_VALUE_PROFILE_HUNDRED_PERCENTAGE = 100;

        /// <summary>
        /// Stores every command code, including the top-deadzone command, in the base-class fields
        /// that the inherited senders use.
        /// </summary>
        public Pedal(
            string pedalName,
            UsbDeviceControllerBase usbController,
            PedalProfileBase activeProfile,
            ESimPedalsRacecenterCommand cmdDeadzoneMax,
            ESimPedalsRacecenterCommand cmdDeadzoneMin,
            ESimPedalsRacecenterCommand cmdProfileZero,
            ESimPedalsRacecenterCommand cmdProfileTwenty,
            ESimPedalsRacecenterCommand cmdProfileFourty,
            ESimPedalsRacecenterCommand cmdProfileSixty,
            ESimPedalsRacecenterCommand cmdProfileEighty,
            ESimPedalsRacecenterCommand cmdProfileHundred,
            ESimPedalsRacecenterCommand cmdSave,
            ESimPedalsRacecenterCommand cmdCalibrationMaximum,
            ESimPedalsRacecenterCommand cmdCalibrationMinumum,
            ESimPedalsRacecenterCommand cmdAxis,
            ESimPedalsRacecenterCommand cmdDeadZoneMinOffset,
            ESimPedalsRacecenterCommand cmdLoad,
            ESimPedalsRacecenterCommand cmdRequestData) : base(activeProfile)
        {
            Name = pedalName;
            _usbDeviceController = usbController;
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

        public PedalProfileBase ActiveProfile { get; set; }

        /// <summary>
        /// Sends the top deadzone first, then the bottom deadzone, then the six curve points.
        /// </summary>
        public void SendUsbMessageSetDefaultSettings()
        {
            SendUsbMessageDeadzoneTop(DEFAULT_VALUE_DEADZONE_TOP_PERCENTAGE);
            SendUsbMessageDeadzoneBottom(DEFAULT_VALUE_DEADZONE_BOTTOM_PERCENTAGE);
            SendUsbMessageOutputValueWhenInpuValueIsZeroProcent(DEFAULT_VALUE_PROFILE_ZERO_PERCENTAGE);
            SendUsbMessageOutputValueWhenIputValueIsTwentyProcent(DEFAULT_VALUE_PROFILE_TWENTY_PERCENTAGE);
            SendUsbMessageOutputValueWhenIputValueIsFourtyProcent(DEFAULT_VALUE_PROFILE_FOURTY_PERCENTAGE);
            SendUsbMessageOutputValueWhenIputValueIsSixtyProcent(DEFAULT_VALUE_PROFILE_SIXTY_PERCENTAGE);
            SendUsbMessageOutputValueWhenIputValueIsEightyProcent(DEFAULT_VALUE_PROFILE_EIGHTY_PERCENTAGE);
            SendUsbMessageOutputValueWhenIputValueIsHundredProcent(DEFAULT_VALUE_PROFILE_HUNDRED_PERCENTAGE);
        }

        /// <summary>
        /// Sends the profile's top deadzone before the base class applies the remaining settings.
        /// </summary>
        public void SetLoadedProfile(PedalProfileBase pedalProfileBase)
        {
            SendUsbMessageDeadzoneTop(pedalProfileBase.DeadzoneTopPercentage);
            base.SetLoadedProfile(pedalProfileBase);
        }

        /// <summary>
        /// Sends the top deadzone, then lets the base class store the profile in EEPROM.
        /// </summary>
        public void SaveProfileToEeprom(PedalProfileBase pedalProfileBase)
        {
            SendUsbMessageDeadzoneTop(pedalProfileBase.DeadzoneTopPercentage);
            base.SaveProfileToEeprom(pedalProfileBase);
        }
    }
}
