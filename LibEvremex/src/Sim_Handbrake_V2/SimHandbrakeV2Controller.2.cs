/*
 * Drives a USB handbrake through a legacy single-command protocol. It holds one Brake for the
 * handbrake settings and a SimProfileController whose active and loaded profiles supply and
 * receive those settings. ProcessPositionData takes the live ADC readings from incoming reports,
 * and ProcessSingleCommand decodes one reply at a time into Brake.ActiveProfile, the firmware
 * fields or the active profile id. Outgoing traffic goes through SendCommand: a request pairs
 * CMD_REQUEST with a command index, while a set sends the command with a 16-bit value. The profile
 * Guid travels as eight 16-bit words in ToByteArray order, and saving sends the id, then the brake
 * profile, then CMD_SAVE. The IDeviceUnderTest members expose only the brake; throttle and clutch
 * members return null or do nothing.
 */
using System;
using USBInterface;
using XModemProtocol;
using LibEvremex;
using LibEvremex.Interface;
using LibEvremex.Enum;
using LibEvremex.Sim_Handbrake_V2.Enum;
using Log = NLog.Logger;
using LibEvremex.Framework;

namespace LibEvremex.Sim_Handbrake_V2
{
    public class SimHandbrakeV2Controller: UsbLegacyDeviceBase, IDeviceUnderTest
    {

        /// <summary>
        /// Passed to the base constructor together with the device name and the request and version
        /// command indices below.
        /// </summary>
        private const int SUPORTED_FIRMWARE_API_NUMBER = 1;
        public static string DEVICE_NAME = "Handbrake";

        /// <summary>
        /// Command indices of the device protocol. CMD_PROFILE_ID_0 is the first of eight
        /// consecutive id words, 5 to 12, which puts CMD_SAVE at 13 directly after them.
        /// </summary>
        private const int CMD_VERSION_MAJOR = 0;
        private const int CMD_VERSION_MINOR = 1;
        private const int CMD_VERSION_REVISION = 2;
        private const int CMD_PRODUCT_NUMBER = 3;
        private const int CMD_PRODUCT_TYPE = 4;
        private const int CMD_PROFILE_ID_0 = 5;
        private const int CMD_SAVE = 13;
        private const int CMD_REQUEST = 16;
        private const int CMD_CALIBRATION_MODE = 17;
        private const int CMD_CALIBRATE_ADC = 18;


        SimProfileController _simProfileController;
        public Brake Brake { get; }
        /// <summary>
        /// Last combined output value taken from a position report.
        /// </summary>
        int _handBrakeAdcValue;

        public SimHandbrakeV2Controller(SimProfileController simProfileController, int usbVendorId, int usbProductId)
            : base(DEVICE_NAME, SUPORTED_FIRMWARE_API_NUMBER, 
                  CMD_REQUEST,
                  CMD_VERSION_MAJOR,
                  CMD_VERSION_MINOR,
                  CMD_VERSION_REVISION,
                  CMD_PRODUCT_NUMBER,
                  CMD_PRODUCT_TYPE)
        {

            _simProfileController = simProfileController;
            UsbVendorId = usbVendorId;
            UsbProductId = usbProductId;

            // Brake receives the HandbrakeProfile of the profile that is active when the
            // controller is built. It also receives the command id it uses for each setting,
            // request, save and load.
            Brake = new Brake("Handbrake", this, 
                _simProfileController.ActiveProfile.SimHandbrakeV2.HandbrakeProfile,
                ESimHandbrakeV2Command.HID_CMD_HANDBRAKE_DEADZONE_MAX,
                ESimHandbrakeV2Command.HID_CMD_HANDBRAKE_DEADZONE_MIN,
                ESimHandbrakeV2Command.HID_CMD_HANDBRAKE_PROFILE_0,
                ESimHandbrakeV2Command.HID_CMD_HANDBRAKE_PROFILE_20,
                ESimHandbrakeV2Command.HID_CMD_HANDBRAKE_PROFILE_40,
                ESimHandbrakeV2Command.HID_CMD_HANDBRAKE_PROFILE_60,
                ESimHandbrakeV2Command.HID_CMD_HANDBRAKE_PROFILE_80,
                ESimHandbrakeV2Command.HID_CMD_HANDBRAKE_PROFILE_100,
                ESimHandbrakeV2Command.HID_CMD_HANDBRAKE_SAVE,
                ESimHandbrakeV2Command.HID_CMD_HANDBRAKE_CALIB_MAX,
                ESimHandbrakeV2Command.HID_CMD_HANDBRAKE_CALIB_MIN,
                ESimHandbrakeV2Command.HID_CMD_HANDBRAKE_AXIS,
                ESimHandbrakeV2Command.HID_CMD_HANDBRAKE_DEADZONE_MIN_OFFSET,
                ESimHandbrakeV2Command.HID_CMD_HANDBRAKE_LOAD,
                ESimHandbrakeV2Command.HID_CMD_REQUEST_DATA);


            // Connection changes pass the new flag to their handler, while status changes ignore
            // the event value.
            IsUsbDeviceConnectedHasChanged.Subscribe(b => HandleIsUsbDeviceConnectedHasChanged(b));
            DeviceStatusChanged.Subscribe(_ => HandleDeviceStatusChanged());

        }

        /// <summary>
        /// Position values are little-endian 16-bit pairs: bytes 1–2 hold the output value, bytes
        /// 3–4 the value after the deadzone and bytes 5–6 the raw ADC reading. For example, 0x34
        /// followed by 0x12 gives 0x1234 = 4660.
        /// </summary>
        protected override void ProcessPositionData(ReportEventArgs report)
        {
            _handBrakeAdcValue = report.Data[1];
            _handBrakeAdcValue |= (report.Data[2] << 8);
            Brake.OutputValue = _handBrakeAdcValue;

            int DeadzoneOutputValue = report.Data[3];
            DeadzoneOutputValue |= (report.Data[4] << 8);
            Brake.DeadzoneOutputValue = DeadzoneOutputValue;

            int RawAdcOutputValue = report.Data[5];
            RawAdcOutputValue |= (report.Data[6] << 8);
            Brake.RawAdcOutputValue = RawAdcOutputValue;
        }


        protected override void ProcessSingleCommand(ReportEventArgs report)
        {
            ESimHandbrakeV2Command command = (ESimHandbrakeV2Command)report.Data[1];
            // Unlike position data, a command value is big-endian, with Data[2] as the high byte
            // and Data[3] as the low byte, so 0x01 followed by 0x2C gives 300.
            int rawData = report.Data[3];
            rawData |= (report.Data[2] << 8);


            switch (command)
            {
                // Each id reply carries two bytes of the Guid, and index N writes bytes 2N and
                // 2N+1. This is the same pairing that SendCommandSetProfileId uses when sending.
                case ESimHandbrakeV2Command.HID_CMD_ID_0:
                    SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Zero, report.Data[2], report.Data[3]);
                    break;
                case ESimHandbrakeV2Command.HID_CMD_ID_1:
                    SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.One, report.Data[2], report.Data[3]);
                    break;
                case ESimHandbrakeV2Command.HID_CMD_ID_2:
                    SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Two, report.Data[2], report.Data[3]);
                    break;
                case ESimHandbrakeV2Command.HID_CMD_ID_3:
                    SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Three, report.Data[2], report.Data[3]);
                    break;
                case ESimHandbrakeV2Command.HID_CMD_ID_4:
                    SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Four, report.Data[2], report.Data[3]);
                    break;
                case ESimHandbrakeV2Command.HID_CMD_ID_5:
                    SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Five, report.Data[2], report.Data[3]);
                    break;
                case ESimHandbrakeV2Command.HID_CMD_ID_6:
                    SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Six, report.Data[2], report.Data[3]);
                    break;
                case ESimHandbrakeV2Command.HID_CMD_ID_7:
                    SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Seven, report.Data[2], report.Data[3]);
                    break;
                // Each firmware version part is stored and raises its own change event; product
                // number and type are only stored.
                case ESimHandbrakeV2Command.HID_CMD_VERSION_MAJOR:
                    FirmwareVersionMajorNumber = rawData;
                    FirmwareVersionMajorNumberChanged.Raise(FirmwareVersionMajorNumber);
                    break;
                case ESimHandbrakeV2Command.HID_CMD_VERSION_MINOR:
                    FirmwareVersionMinorNumber = rawData;
                    FirmwareVersionMinorNumberChanged.Raise(FirmwareVersionMinorNumber); 
                    break;
                case ESimHandbrakeV2Command.HID_CMD_VERSION_REV:
                    FirmwareVersionRevisionNumber = rawData;
                    FirmwareVersionRevisionNumberChanged.Raise(FirmwareVersionRevisionNumber);
                    break;
                case ESimHandbrakeV2Command.HID_CMD_PRODUCT_NUMBER:
                    ProductNumber = rawData;
                    break;
                case ESimHandbrakeV2Command.HID_CMD_PRODUCT_TYPE:
                    ProductType = rawData;
                    break;
                // The calibrated maximum is converted to kilograms, the minimum stays a raw ADC
                // count, and the deadzone and curve points are converted to percentages.
                case ESimHandbrakeV2Command.HID_CMD_HANDBRAKE_CALIB_MAX:
                    Brake.ActiveProfile.MaximumCalibratedForceInKilogram = Converter.TwelveBitToKiloGram(rawData, Brake.RAW_VALUE_IS_KILOGRAM);
                    break;
                case ESimHandbrakeV2Command.HID_CMD_HANDBRAKE_CALIB_MIN:
                    Brake.MinimumRawAdc = rawData;
                    break;
                case ESimHandbrakeV2Command.HID_CMD_HANDBRAKE_DEADZONE_MIN:
                    Brake.ActiveProfile.DeadzoneBottomPercentage = Converter.TwelveBitToPercentage(rawData);
                    break;
                case ESimHandbrakeV2Command.HID_CMD_HANDBRAKE_PROFILE_0:
                    Brake.ActiveProfile.ZeroPercentage = Converter.TwelveBitToPercentage(rawData);
                    break;
                case ESimHandbrakeV2Command.HID_CMD_HANDBRAKE_PROFILE_20:
                    Brake.ActiveProfile.TwentyPercentage = Converter.TwelveBitToPercentage(rawData);
                    break;
                case ESimHandbrakeV2Command.HID_CMD_HANDBRAKE_PROFILE_40:
                    Brake.ActiveProfile.FourtyPercentage = Converter.TwelveBitToPercentage(rawData);
                    break;
                case ESimHandbrakeV2Command.HID_CMD_HANDBRAKE_PROFILE_60:
                    Brake.ActiveProfile.SixtyPercentage = Converter.TwelveBitToPercentage(rawData);
                    break;
                case ESimHandbrakeV2Command.HID_CMD_HANDBRAKE_PROFILE_80:
                    Brake.ActiveProfile.EightyPercentage = Converter.TwelveBitToPercentage(rawData);
                    break;
                case ESimHandbrakeV2Command.HID_CMD_HANDBRAKE_PROFILE_100:
                    Brake.ActiveProfile.HundredPercentage = Converter.TwelveBitToPercentage(rawData);
                    break;
                // These three replies are accepted but change nothing, and any command not listed
                // here is ignored as well.
                case ESimHandbrakeV2Command.HID_CMD_HANDBRAKE_AXIS:
                    break;
                case ESimHandbrakeV2Command.HID_CMD_HANDBRAKE_DEADZONE_MIN_OFFSET:
                    break;
                case ESimHandbrakeV2Command.HID_CMD_HANDBRAKE_DEADZONE_MAX:
                    break;

            }
        }

        /// <summary>
        /// Asks for the eight profile id words first and the brake settings second;
        /// ProcessSingleCommand handles the replies as they come back.
        /// </summary>
        protected override void RequestSettings()
        {
            SendCommandRequestProfileId();
            Brake.SendUsbMessageRequestSettings();
        }
        

        /// <summary>
        /// Pushes the loaded profile's id and handbrake settings to the device without issuing
        /// CMD_SAVE.
        /// </summary>
        public void SetLoadedProfile()
        {
            SendCommandSetProfileId(_simProfileController.LoadedProfile.Id);
            Brake.SetLoadedProfile(_simProfileController.LoadedProfile.SimHandbrakeV2.HandbrakeProfile);
        }

        /// <summary>
        /// The id and brake values go out first and CMD_SAVE with argument 0 goes last, so every
        /// value has been sent before the save command.
        /// </summary>
        public void SaveLoadedProfileToEeprom()
        {
            SendCommandSetProfileId(_simProfileController.LoadedProfile.Id);
            Brake.SaveProfileToEeprom(_simProfileController.LoadedProfile.SimHandbrakeV2.HandbrakeProfile);
            SendCommand(CMD_SAVE, 0);
        }

        /// <summary>
        /// Sends one request for each id word, CMD_PROFILE_ID_0 to CMD_PROFILE_ID_0 + 7, which is
        /// indices 5 to 12.
        /// </summary>
        public void SendCommandRequestProfileId()
        {
            SendCommand(CMD_REQUEST, CMD_PROFILE_ID_0);
            SendCommand(CMD_REQUEST, CMD_PROFILE_ID_0 + 1);
            SendCommand(CMD_REQUEST, CMD_PROFILE_ID_0 + 2);
            SendCommand(CMD_REQUEST, CMD_PROFILE_ID_0 + 3);
            SendCommand(CMD_REQUEST, CMD_PROFILE_ID_0 + 4);
            SendCommand(CMD_REQUEST, CMD_PROFILE_ID_0 + 5);
            SendCommand(CMD_REQUEST, CMD_PROFILE_ID_0 + 6);
            SendCommand(CMD_REQUEST, CMD_PROFILE_ID_0 + 7);
        }

        /// <summary>
        /// Splits the 16 Guid bytes, in ToByteArray order rather than the Guid's text order, into
        /// eight words with the first byte of each pair as the high byte. For example, bytes 0xAB
        /// and 0xCD at positions 2 and 3 make command 6 carry 0xABCD.
        /// </summary>
        public void SendCommandSetProfileId(Guid profileId)
        {
            byte[] currentByte = profileId.ToByteArray();
            int current;
            for (int i = 0; i <= 7; i++)
            {
                current = currentByte[i * 2] << 8;
                current |= currentByte[i * 2 + 1];
                SendCommand(CMD_PROFILE_ID_0 + i, current); // send command with parameter
            }
        }

        /// <summary>
        /// Rebuilds the active profile's Guid one word at a time: it starts from the current bytes,
        /// overwrites this index's pair and assigns a new Guid. Until all eight replies have
        /// arrived, the id mixes new and old bytes.
        /// </summary>
        private void SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex index, byte msb, byte lsb)
        {
            byte[] curentByte = _simProfileController.ActiveProfile.SimHandbrakeV2.ProfileId.ToByteArray();
            curentByte[(int)index * 2] = msb;
            curentByte[(int)index * 2 + 1] = lsb;
            _simProfileController.ActiveProfile.SimHandbrakeV2.ProfileId = new Guid(curentByte);
        }
        
        /// <summary>
        /// The calibration command is sent only when SetDeviceStatus accepts the new status, and
        /// the return value reports whether it did.
        /// </summary>
        public bool CalibrationModeOn()
        {
            if (SetDeviceStatus(ESimDeviceStatus.CalibrationInProgress))
            {
                SendCommand(CMD_CALIBRATION_MODE, 1);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Leaves calibration the same way, returning false without sending anything if the status
        /// change is refused.
        /// </summary>
        public bool CalibrationModeOff()
        {
            if (SetDeviceStatus(ESimDeviceStatus.Normal))
            {
                SendCommand(CMD_CALIBRATION_MODE, 0);
                return true;
            }

            return false;
        }
        /// <summary>
        /// These overrides select the handbrake part of a SimProfile; UpdateMyProfile assigns the
        /// source's part to the target.
        /// </summary>
        public override object GetMyProfile(SimProfile simProfile)
        {
            return simProfile.SimHandbrakeV2;
        }

        public override Guid GetMyProfileId(SimProfile simProfile)
        {
            return simProfile.SimHandbrakeV2.ProfileId;
        }

        public override void UpdateMyProfile(SimProfile simProfileTarget, SimProfile simProfileSource)
        {
            simProfileTarget.SimHandbrakeV2 = simProfileSource.SimHandbrakeV2;
        }

        /// <summary>
        /// Only the brake has settings to reset on this device.
        /// </summary>
        public override void ResetToDefaultSettings()
        {
            Brake.SendUsbMessageSetDefaultSettings();
        }

        /// <summary>
        /// Follows the same order as SaveLoadedProfileToEeprom but uses the profile passed in.
        /// </summary>
        public override void SaveProfileToEeprom(SimProfile simProfile)
        {
            SendCommandSetProfileId(simProfile.SimHandbrakeV2.ProfileId);
            Brake.SaveProfileToEeprom(simProfile.SimHandbrakeV2.HandbrakeProfile);
            SendCommand(CMD_SAVE, 0);
        }

        #region IDeviceUnderTest 

        /// <summary>
        /// Only the brake members return values, throttle and clutch members return null, and their
        /// commands below do nothing.
        /// </summary>
        int? IDeviceUnderTest.ThrottleAdcOutputValue => null;

        int IDeviceUnderTest.BrakeAdcOutputValue => Brake.RawAdcOutputValue;

        int? IDeviceUnderTest.ClutchAdcOutputValue => null;

        int? IDeviceUnderTest.ClutchDeadZoneTopPercentage => null;

        /// <summary>
        /// Reports the calibrated maximum of the active brake profile, not a live force reading.
        /// </summary>
        double IDeviceUnderTest.BrakeForceInKilogram => Brake.ActiveProfile.MaximumCalibratedForceInKilogram;

        int? IDeviceUnderTest.ThrottleDeadzoneTopPercentage => null;

        int? IDeviceUnderTest.ClutchDeadzoneBottomPercentage => null;

        int? IDeviceUnderTest.BrakeDeadzoneBottemPercentage => Brake.ActiveProfile.DeadzoneBottomPercentage;

        int? IDeviceUnderTest.ThrottleDeadzoneBottemPercentage => null;

        /// <summary>
        /// Turns calibration mode on directly, without the SetDeviceStatus check that
        /// CalibrationModeOn makes.
        /// </summary>
        void IDeviceUnderTest.SendCommandCalibrate()
        {
            SendCommand(CMD_CALIBRATION_MODE, 1);
        }

        void IDeviceUnderTest.SendCommandCalibrateAdc()
        {
            // Sends CMD_CALIBRATE_ADC with a fixed argument.
            this.SendCommand(CMD_CALIBRATE_ADC, (int)0xBEEF);
        }

        void IDeviceUnderTest.SendCommandClutchDeadzoneMax(int value)
        {

        }

        void IDeviceUnderTest.SendCommandBrakeDeadzoneMax(int value)
        {
            // Takes the value in kilograms and sends it as the brake's raw maximum calibration
            // value.
            Brake.SendUsbMessageMaxCalibrationValue(Converter.KiloGramToTwelveBit(value, (int)Brake.RAW_VALUE_IS_KILOGRAM));
        }

        void IDeviceUnderTest.SendCommandThrottleDeadzoneMax(int value)
        {
        }

        void IDeviceUnderTest.SendCommandClutchDeadzoneMin(int value)
        {
        }

        void IDeviceUnderTest.SendCommandBrakeDeadzoneMin(int value)
        {
            // Passes the value through unchanged in whatever unit SendUsbMessageDeadzoneBottom
            // expects.
            Brake.SendUsbMessageDeadzoneBottom(value);
        }

        void IDeviceUnderTest.SendCommandThrottleDeadzoneMin(int value)
        {
        }

        void IDeviceUnderTest.SendCommandThrottleSave()
        {
        }

        void IDeviceUnderTest.SendCommandBrakeSave()
        {
            Brake.SendUsbMessageSaveSettingsToEeprom();
        }

        void IDeviceUnderTest.SendCommandClutchSave()
        {
        }

        void IDeviceUnderTest.SendCommandThrottleLoad()
        {
        }

        void IDeviceUnderTest.SendCommandBrakeLoad()
        {
            Brake.SendUsbMessageLoadSettingsFromEeprom();
        }

        void IDeviceUnderTest.SendCommandClutchLoad()
        {
        }

        void IDeviceUnderTest.SendCommandRequestFirmwareVersion()
        {
            // The replies land in ProcessSingleCommand, which stores each version part and raises
            // its change event.
            SendCommand(CMD_REQUEST, CMD_VERSION_MAJOR);
            SendCommand(CMD_REQUEST, CMD_VERSION_MINOR);
            SendCommand(CMD_REQUEST, CMD_VERSION_REVISION);
        }

        void IDeviceUnderTest.SendCommandThrottleRequestSettings()
        {
        }

        void IDeviceUnderTest.SendCommandBrakeRequestSettings()
        {
            Brake.SendUsbMessageRequestSettings();
        }

        void IDeviceUnderTest.SendCommandClutchRequestSettings()
        {
        }

        void IDeviceUnderTest.SendCommandClutchSetDefaultSettings()
        {
        }

        void IDeviceUnderTest.SendCommandBrakeSetDefaultSettings()
        {
            Brake.SendUsbMessageSetDefaultSettings();
        }

        void IDeviceUnderTest.SendCommandThrottleSetDefaultSettings()
        {
        }

        #endregion IDeviceUnderTest
    }
}
