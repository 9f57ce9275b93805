/*
 * Drives the brake pedal of a Sim Pedals Sprint device over USB. It clamps requested brake forces
 * and sends them as the deadzone-top setting, and it pushes default or loaded profile settings.
 * The constructor stores the USB controller and one command code per setting, and each Send method
 * later writes a value through the controller with one of those codes. SetBrakeForce,
 * SetLoadedProfile and SaveProfileToEeprom all issue their force through
 * SendUsbMessageDeadzoneTop, which sends a write and then a save.
 */
using LibEvremex.Framework;
using System;

namespace LibEvremex.Sim_Pedals_Sprint
{
    public class Brake : PedalBase
    {
        public BrakeProfileBase ActiveProfile { get; set; }

        public int MaximumRawAdc { get; set; }

        public int MinimumRawAdc { get; set; }

        /// <summary>
        /// Passed, cast to int, as the second argument of Converter.KiloGramToTwelveBit whenever a
        /// kilogram value is sent.
        /// </summary>
        public readonly double RAW_VALUE_IS_KILOGRAM = 48;
        public readonly double MAXIMUM_FORCE_IN_KILOGRAM = 85;
        /// <summary>
        /// Upper clamp for SetBrakeForce: any request above it is sent and returned as 65.
        /// </summary>
        public readonly double MAXIMUM_FORCE_RUBBER_IN_KILOGRAM = 65;

        public const int // value in Kilograms
            MINIMUM_FORCE_IN_KILOGRAM = 15;

        /// <summary>
        /// Factory values pushed by SendUsbMessageSetDefaultSettings. The six profile values make
        /// each curve point output the same percentage as its input.
        /// </summary>
        private const int
            DEFAULT_VALUE_DEADZONE_BOTTOM_PERCENTAGE = 5,
            DEFAULT_VALUE_DEADZONE_TOP_PERCENTAGE = 30,
            DEFAULT_VALUE_PROFILE_ZERO_PERCENTAGE = 0,
            DEFAULT_VALUE_PROFILE_TWENTY_PERCENTAGE = 20,
            DEFAULT_VALUE_PROFILE_FOURTY_PERCENTAGE = 40,
            DEFAULT_VALUE_PROFILE_SIXTY_PERCENTAGE = 60,
            DEFAULT_VALUE_PROFILE_EIGHTY_PERCENTAGE = 80,
            DEFAULT_VALUE_PROFILE_HUNDRED_PERCENTAGE = 100;

        /// <summary>
        /// The command codes are stored unchanged and select which device setting each Send method
        /// writes. activeProfile goes both to the base constructor and to ActiveProfile.
        /// </summary>
        public Brake(string pedalName,
                    UsbDeviceControllerBase usbDeviceController,
                    BrakeProfileBase activeProfile,
                    Enum.SimPedalsSprintCommand cmdDeadzoneMax,
                    Enum.SimPedalsSprintCommand cmdDeadzoneMin,
                    Enum.SimPedalsSprintCommand cmdProfileZero,
                    Enum.SimPedalsSprintCommand cmdProfileTwenty,
                    Enum.SimPedalsSprintCommand cmdProfileFourty,
                    Enum.SimPedalsSprintCommand cmdProfileSixty,
                    Enum.SimPedalsSprintCommand cmdProfileEighty,
                    Enum.SimPedalsSprintCommand cmdProfileHundred,
                    Enum.SimPedalsSprintCommand cmdSave,
                    Enum.SimPedalsSprintCommand cmdCalibrationMaximum,
                    Enum.SimPedalsSprintCommand cmdCalibrationMinumum,
                    Enum.SimPedalsSprintCommand cmdAxis,
                    Enum.SimPedalsSprintCommand cmdDeadZoneMinOffset,
                    Enum.SimPedalsSprintCommand cmdLoad) : base(activeProfile)
        {
            PedalName = pedalName;
            _usbController = usbDeviceController;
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
            _calibrationMaximum = cmdCalibrationMaximum;
            _calibrationMinimum = cmdCalibrationMinumum;
            _cmdAxis = cmdAxis;
            _cmdDeadZoneMinOffset = cmdDeadZoneMinOffset;
            _cmdLoad = cmdLoad;
        }

        /// <summary>
        /// Clamps the request to 15..65 kg, sends the clamped value and returns it, so callers
        /// learn the force actually applied. For example, 70 gives 65, 10 gives 15 and 40 passes
        /// through. NaN fails both comparisons and falls to the last branch, giving 15.
        /// </summary>
        public double SetBrakeForce(double requestedBrakeForceInKilogram)
        {
            if (requestedBrakeForceInKilogram >= MINIMUM_FORCE_IN_KILOGRAM &&
                requestedBrakeForceInKilogram <= MAXIMUM_FORCE_RUBBER_IN_KILOGRAM)
            {
                SendUsbMessageDeadzoneTop(requestedBrakeForceInKilogram);
                return requestedBrakeForceInKilogram;
            }
            else if (requestedBrakeForceInKilogram > MAXIMUM_FORCE_RUBBER_IN_KILOGRAM)
            {
                SendUsbMessageDeadzoneTop(MAXIMUM_FORCE_RUBBER_IN_KILOGRAM);
                return MAXIMUM_FORCE_RUBBER_IN_KILOGRAM;
            }
            else
            {
                SendUsbMessageDeadzoneTop(MINIMUM_FORCE_IN_KILOGRAM);
                return MINIMUM_FORCE_IN_KILOGRAM;
            }
        }

        public void SendUsbMessageDeadzoneTop(double kilogramValue)
        {
            _usbController.SendCommand((int)_cmdDeadzoneMax, Converter.KiloGramToTwelveBit(kilogramValue, (int)RAW_VALUE_IS_KILOGRAM));
            // Sleep(0) only gives up the rest of the current time slice between the value write
            // and the save command; it adds no fixed delay.
            System.Threading.Thread.Sleep(0);
            _usbController.SendCommand((int)_cmdSave, (int)_cmdDeadzoneMax); // deadzone_top
        }

        /// <summary>
        /// Sends deadzone top first, then deadzone bottom, then the six curve points from 0 to 100
        /// percent input, each as a separate USB command.
        /// </summary>
        public override void SendUsbMessageSetDefaultSettings()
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
        /// Declared with new, so it runs only through a Brake-typed reference; a call through
        /// PedalBase skips the force write. The maximum calibrated force is sent before the base
        /// applies the rest of the profile.
        /// </summary>
        public new void SetLoadedProfile(BrakeProfileBase brakeProfileBase)
        {
            SendUsbMessageDeadzoneTop(brakeProfileBase.MaximumCalibratedForceInKilogram);
            base.SetLoadedProfile(brakeProfileBase);
        }

        /// <summary>
        /// Same hiding rule as SetLoadedProfile: the maximum calibrated force is written first,
        /// then the base save runs.
        /// </summary>
        public new void SaveProfileToEeprom(BrakeProfileBase brakeProfileBase)
        {
            SendUsbMessageDeadzoneTop(brakeProfileBase.MaximumCalibratedForceInKilogram);
            base.SaveProfileToEeprom(brakeProfileBase);
        }
    }
}
