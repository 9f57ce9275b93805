/*
 * Drives the brake of a handbrake device by turning force values in kilograms into device
 * messages. The class sends them through the USB messages it inherits from BrakeBase. It reads
 * force from the raw ADC output by dividing by a fixed raw-counts-per-kilogram factor. It writes a
 * limit as a maximum calibration value, whether that value comes from defaults, a loaded or saved
 * profile, or a clamped force request. Each public write method sends the calibration message
 * first and then hands any profile work to the base class.
 */
using System;
using LibEvremex.Framework;
using LibEvremex.Sim_Handbrake_V2.Enum;

namespace LibEvremex.Sim_Handbrake_V2
{
    public class Brake : BrakeBase
    {
        /// <summary>
        /// Together with MAXIMUM_FORCE_RUBBER_IN_KILOGRAM below, this gives the inclusive range
        /// that SetBrakeForce clamps requests into.
        /// </summary>
        public const int MINIMUM_FORCE_IN_KILOGRAM = 5;
        public const double MAXIMUM_FORCE_RUBBER_IN_KILOGRAM = 22;
        private const int DEFAULT_VALUE_DEADZONE_BOTTOM_PERCENTAGE = 5;
        private const int DEFAULT_VALUE_FORCE_IN_KILOGRAM = 15;
        private const int DEFAULT_VALUE_DEADZONE_TOP_PERCENTAGE = 0;
        private const int DEFAULT_VALUE_PROFILE_ZERO_PERCENTAGE = 0;
        private const int DEFAULT_VALUE_PROFILE_TWENTY_PERCENTAGE = 20;
        private const int DEFAULT_VALUE_PROFILE_FOURTY_PERCENTAGE = 40;
        private const int DEFAULT_VALUE_PROFILE_SIXTY_PERCENTAGE = 60;
        private const int DEFAULT_VALUE_PROFILE_EIGHTY_PERCENTAGE = 80;
        private const int DEFAULT_VALUE_PROFILE_HUNDRED_PERCENTAGE = 100;

        /// <summary>
        /// Number of raw ADC counts per kilogram, so a raw reading of 2300 means 20 kg. Every
        /// conversion passes this to Converter as an int (115).
        /// </summary>
        public readonly double RAW_VALUE_IS_KILOGRAM = 115;
        public readonly double MAXIMUM_FORCE_IN_KILOGRAM = 35;

        public Brake(string pedalName,
            UsbDeviceControllerBase usbDeviceController,
            BrakeProfileBase activeProfile,
            ESimHandbrakeV2Command cmdDeadzoneMax,
            ESimHandbrakeV2Command cmdDeadzoneMin,
            ESimHandbrakeV2Command cmdProfileZero,
            ESimHandbrakeV2Command cmdProfileTwenty,
            ESimHandbrakeV2Command cmdProfileFourty,
            ESimHandbrakeV2Command cmdProfileSixty,
            ESimHandbrakeV2Command cmdProfileEighty,
            ESimHandbrakeV2Command cmdProfileHundred,
            ESimHandbrakeV2Command cmdSave,
            ESimHandbrakeV2Command cmdCalibrationMaximum,
            ESimHandbrakeV2Command cmdCalibrationMinumum, 
            ESimHandbrakeV2Command cmdAxis,
            ESimHandbrakeV2Command cmdDeadZoneMinOffset,
            ESimHandbrakeV2Command cmdLoad,
            ESimHandbrakeV2Command cmdRequestData) : base(activeProfile)
        {
            Name = pedalName;
            _usbDeviceController = usbDeviceController;
            
            // The same profile is also handed to the base constructor, so the base class and this
            // property start from one shared object.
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
            _cmdRequestData = cmdRequestData;
        }

        public BrakeProfileBase ActiveProfile { get; set; }

        /// <summary>
        /// Counts the whole reading, including any resting offset, so raw 2300 gives 2300 / 115 =
        /// 20 kg.
        /// </summary>
        public double TotalForceAppliedOnBrake
        {
            get => RawAdcOutputValue != 0 
                ? RawAdcOutputValue / RAW_VALUE_IS_KILOGRAM 
                : 0;
        }

        public double ForceAppliedOnBrakeByUser
        {
            get
            {
                // Subtracts the resting minimum first: raw 1000 with MinimumRawAdc 425 gives 575 /
                // 115 = 5 kg. A raw value under the minimum gives a negative result, which is
                // reported as 0.
                double valueInKilogram = (RawAdcOutputValue - MinimumRawAdc) / RAW_VALUE_IS_KILOGRAM;
                return valueInKilogram < 0 ? 0 : valueInKilogram;
            }
        }

        /// <summary>
        /// Sends eight separate messages: a 15 kg maximum calibration, a 5 % bottom deadzone, and a
        /// straight-line curve where input 0/20/40/60/80/100 % maps to the same output percentage.
        /// </summary>
        public void SendUsbMessageSetDefaultSettings()
        {
            SendUsbMessageMaxCalibrationValue(Converter.KiloGramToTwelveBit(DEFAULT_VALUE_FORCE_IN_KILOGRAM, (int) RAW_VALUE_IS_KILOGRAM));
            SendUsbMessageDeadzoneBottom(DEFAULT_VALUE_DEADZONE_BOTTOM_PERCENTAGE);
            SendUsbMessageOutputValueWhenInpuValueIsZeroProcent(DEFAULT_VALUE_PROFILE_ZERO_PERCENTAGE);
            SendUsbMessageOutputValueWhenIputValueIsTwentyProcent(DEFAULT_VALUE_PROFILE_TWENTY_PERCENTAGE);
            SendUsbMessageOutputValueWhenIputValueIsFourtyProcent(DEFAULT_VALUE_PROFILE_FOURTY_PERCENTAGE);
            SendUsbMessageOutputValueWhenIputValueIsSixtyProcent(DEFAULT_VALUE_PROFILE_SIXTY_PERCENTAGE);
            SendUsbMessageOutputValueWhenIputValueIsEightyProcent(DEFAULT_VALUE_PROFILE_EIGHTY_PERCENTAGE);
            SendUsbMessageOutputValueWhenIputValueIsHundredProcent(DEFAULT_VALUE_PROFILE_HUNDRED_PERCENTAGE);
        }

        /// <summary>
        /// The profile's calibrated maximum force is pushed to the device before the base class
        /// applies the rest of the profile.
        /// </summary>
        public void SetLoadedProfile(BrakeProfileBase brakeProfileBase)
        {
            SendUsbMessageMaxCalibrationValue(Converter.KiloGramToTwelveBit(brakeProfileBase.MaximumCalibratedForceInKilogram, (int) RAW_VALUE_IS_KILOGRAM));
            
            base.SetLoadedProfile(brakeProfileBase);
        }

        /// <summary>
        /// The calibrated maximum is sent first, so the device holds the profile's force limit
        /// before the base class asks it to persist the settings.
        /// </summary>
        public void SaveProfileToEeprom(BrakeProfileBase brakeProfileBase)
        {
            SendUsbMessageMaxCalibrationValue(Converter.KiloGramToTwelveBit(brakeProfileBase.MaximumCalibratedForceInKilogram, (int) RAW_VALUE_IS_KILOGRAM));
            base.SaveProfileToEeprom(brakeProfileBase);
        }

        /// <summary>
        /// Returns the force actually sent, which may differ from the request, so callers can show
        /// the value that took effect.
        /// </summary>
        public double SetBrakeForce(double requestedBrakeForceInKilogram)
        {
            // Inside the inclusive 5–22 kg range the request goes to the device unchanged, so 12
            // kg is sent and returned as 12.
            if (requestedBrakeForceInKilogram >= MINIMUM_FORCE_IN_KILOGRAM && requestedBrakeForceInKilogram <= MAXIMUM_FORCE_RUBBER_IN_KILOGRAM)
            {
                SendUsbMessageMaxCalibrationValue(Converter.KiloGramToTwelveBit(requestedBrakeForceInKilogram, (int) RAW_VALUE_IS_KILOGRAM));
                return requestedBrakeForceInKilogram;
            }

            // A request above the range is capped, so 30 kg sends and returns 22.
            if (requestedBrakeForceInKilogram > MAXIMUM_FORCE_RUBBER_IN_KILOGRAM)
            {
                SendUsbMessageMaxCalibrationValue(Converter.KiloGramToTwelveBit(MAXIMUM_FORCE_RUBBER_IN_KILOGRAM, (int) RAW_VALUE_IS_KILOGRAM));
                return MAXIMUM_FORCE_RUBBER_IN_KILOGRAM;
            }

            // Any other case ends here, so 3 kg sends and returns 5. A NaN request fails both
            // comparisons above and also returns 5.
            SendUsbMessageMaxCalibrationValue(Converter.KiloGramToTwelveBit(MINIMUM_FORCE_IN_KILOGRAM, (int) RAW_VALUE_IS_KILOGRAM));
            return MINIMUM_FORCE_IN_KILOGRAM;
        }
    }
}
