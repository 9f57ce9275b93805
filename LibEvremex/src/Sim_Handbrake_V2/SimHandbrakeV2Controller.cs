/*
 * Drives a USB HID handbrake through one Brake object. The Brake is bound to the active profile's
 * handbrake settings and to the command ids it sends and answers to. Position reports are decoded
 * into the Brake's live output values, and single-command replies are decoded into firmware,
 * product and profile fields. The profile Guid travels as eight 16-bit words on HID_CMD_ID_0 to
 * HID_CMD_ID_7 and is rebuilt two bytes at a time as replies arrive. The explicit IDeviceUnderTest
 * members forward brake operations to Brake and return null or do nothing for throttle and clutch.
 */
using System;
using USBInterface;
using LibEvremex.Enum;
using LibEvremex.Framework;
using LibEvremex.Model;
using LibEvremex.Sim_Handbrake_V2.Enum;
using static LibEvremex.Sim_Handbrake_V2.Enum.ESimHandbrakeV2Command;
using System.Linq;
using LibEvremex.Interface;

namespace LibEvremex.Sim_Handbrake_V2
{
    public class SimHandbrakeV2Controller : UsbLegacyDeviceBase, IDeviceUnderTest
    {
        #region Members

        /// <summary>
        /// Device name handed to the base constructor; DeviceSpec reads it back through DeviceName.
        /// </summary>
        public static string DEVICE_NAME = "Handbrake";

        private const int
            SUPORTED_FIRMWARE_API_NUMBER = 1;

        #endregion Members

        #region Constructor
        /// <summary>
        /// The profile controller's ActiveProfile is dereferenced here, so it must already hold a
        /// SimHandbrakeV2 profile when the controller is built. The numeric base arguments are
        /// passed through as written.
        /// </summary>
        public SimHandbrakeV2Controller(SimProfileController simProfileController) : base
            (
                DEVICE_NAME,
                SUPORTED_FIRMWARE_API_NUMBER,
                16,
                0,
                1,
                2,
                3,
                4
            )
        {
            _simProfileController = simProfileController;
            // The product id set here is the same value passed to DeviceSpec.EvremexLegacy below.
            UsbVendorId = 12471;
            UsbProductId = 4098;

            // Brake holds a reference to the active profile's HandbrakeProfile object at
            // construction time, along with the command id it uses for each setting, save, load,
            // calibration and data request.
            this.Brake = new(
                "Handbrake",
                this,
                _simProfileController.ActiveProfile.SimHandbrakeV2.HandbrakeProfile,
                HID_CMD_HANDBRAKE_DEADZONE_MAX,
                HID_CMD_HANDBRAKE_DEADZONE_MIN,
                HID_CMD_HANDBRAKE_PROFILE_0,
                HID_CMD_HANDBRAKE_PROFILE_20,
                HID_CMD_HANDBRAKE_PROFILE_40,
                HID_CMD_HANDBRAKE_PROFILE_60,
                HID_CMD_HANDBRAKE_PROFILE_80,
                HID_CMD_HANDBRAKE_PROFILE_100,
                HID_CMD_HANDBRAKE_SAVE,
                HID_CMD_HANDBRAKE_CALIB_MAX,
                HID_CMD_HANDBRAKE_CALIB_MIN,
                HID_CMD_HANDBRAKE_AXIS,
                HID_CMD_HANDBRAKE_DEADZONE_MIN_OFFSET,
                HID_CMD_HANDBRAKE_LOAD,
                HID_CMD_REQUEST_DATA
            );

            // Handlers are attached once per instance to the base class's connection and status
            // events.
            IsUsbDeviceConnectedHasChanged.Subscribe((b) => HandleIsUsbDeviceConnectedHasChanged(b));
            DeviceStatusChanged.Subscribe((_) => HandleDeviceStatusChanged());
        }

        #endregion Constructor

        #region Various

        /// <summary>
        /// Only CalibrationModeOn and CalibrationModeOff update this flag. The IDeviceUnderTest
        /// calibrate command sends the same enable command without touching it.
        /// </summary>
        public ObservableValue<bool> IsCalibrating { get; } = new(false);

        #endregion Various

        #region Handbrake specific classes

        public Brake Brake { get; }

        #endregion Classes

        #region Members

        /// <summary>
        /// Assigned once in the constructor and read by the profile and Guid methods below without
        /// a null check.
        /// </summary>
        private SimProfileController? _simProfileController;
        /// <summary>
        /// Last 16-bit handbrake value taken from a position report.
        /// </summary>
        private int _handBrakeAdcValue;

        #endregion Members

        #region UsbDeviceBase / SCSP callbacks

        /// <summary>
        /// Each value in a position report is two bytes, low byte first: bytes 1-2 carry the output
        /// value, 3-4 the deadzone output and 5-6 the raw ADC value. For example, Data[1]=0x34 and
        /// Data[2]=0x12 give 0x1234 = 4660.
        /// </summary>
        protected override void ProcessPositionData(ReportEventArgs report)
        {
            _handBrakeAdcValue = report.Data[1];
            _handBrakeAdcValue |= report.Data[2] << 8;

            Brake.OutputValue = _handBrakeAdcValue;

            int deadzoneOutputValue = report.Data[3];
            deadzoneOutputValue |= report.Data[4] << 8;
            Brake.DeadzoneOutputValue = deadzoneOutputValue;

            int rawAdcOutputValue = report.Data[5];
            rawAdcOutputValue |= report.Data[6] << 8;
            Brake.RawAdcOutputValue = rawAdcOutputValue;
        }

        /// <summary>
        /// A command reply carries the command id in byte 1 and a 16-bit value in bytes 2-3, high
        /// byte first. For example, Data[2]=0x0F and Data[3]=0xFF give 4095. Ids not listed in the
        /// switch are ignored.
        /// </summary>
        protected override void ProcessSingleCommand(ReportEventArgs report)
        {
            var commandId = (ESimHandbrakeV2Command)report.Data[1];
            int data = report.Data[3];
            data |= report.Data[2] << 8;

            switch (commandId)
            {
                // Profile-id replies pass the two raw bytes through unchanged so they land at the
                // same positions SendCommandSetProfileId read them from.
                case HID_CMD_ID_0:
                    SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Zero, report.Data[2],
                        report.Data[3]);
                    break;
                case HID_CMD_ID_1:
                    SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.One, report.Data[2],
                        report.Data[3]);
                    break;
                case HID_CMD_ID_2:
                    SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Two, report.Data[2],
                        report.Data[3]);
                    break;
                case HID_CMD_ID_3:
                    SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Three, report.Data[2],
                        report.Data[3]);
                    break;
                case HID_CMD_ID_4:
                    SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Four, report.Data[2],
                        report.Data[3]);
                    break;
                case HID_CMD_ID_5:
                    SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Five, report.Data[2],
                        report.Data[3]);
                    break;
                case HID_CMD_ID_6:
                    SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Six, report.Data[2],
                        report.Data[3]);
                    break;
                case HID_CMD_ID_7:
                    SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Seven, report.Data[2],
                        report.Data[3]);
                    break;
                // Only the three version parts raise change events; product number and type are
                // stored silently.
                case HID_CMD_VERSION_MAJOR:
                    FirmwareVersionMajorNumber = data;
                    FirmwareVersionMajorNumberChanged.Raise(FirmwareVersionMajorNumber);
                    break;
                case HID_CMD_VERSION_MINOR:
                    FirmwareVersionMinorNumber = data;
                    FirmwareVersionMinorNumberChanged.Raise(FirmwareVersionMinorNumber);
                    break;
                case HID_CMD_VERSION_REV:
                    FirmwareVersionRevisionNumber = data;
                    FirmwareVersionRevisionNumberChanged.Raise(FirmwareVersionRevisionNumber);
                    break;
                case HID_CMD_PRODUCT_NUMBER:
                    ProductNumber = data;
                    break;
                case HID_CMD_PRODUCT_TYPE:
                    ProductType = data;
                    break;
                case HID_CMD_HANDBRAKE_CALIB_MAX:
                    // The calibrated maximum is converted to kilograms, while the calibrated
                    // minimum below is kept as a raw ADC value on Brake rather than in the
                    // profile.
                    Brake.ActiveProfile.MaximumCalibratedForceInKilogram = Converter.TwelveBitToKiloGram(data, Brake.RAW_VALUE_IS_KILOGRAM);
                    break;
                case HID_CMD_HANDBRAKE_CALIB_MIN:
                    Brake.MinimumRawAdc = data;
                    break;
                case HID_CMD_HANDBRAKE_DEADZONE_MIN:
                    // The deadzone and all six curve points arrive as twelve-bit values and are
                    // stored in the active profile as percentages.
                    Brake.ActiveProfile.DeadzoneBottomPercentage = Converter.TwelveBitToPercentage(data);
                    break;
                case HID_CMD_HANDBRAKE_PROFILE_0:
                    Brake.ActiveProfile.ZeroPercentage = Converter.TwelveBitToPercentage(data);
                    break;
                case HID_CMD_HANDBRAKE_PROFILE_20:
                    Brake.ActiveProfile.TwentyPercentage = Converter.TwelveBitToPercentage(data);
                    break;
                case HID_CMD_HANDBRAKE_PROFILE_40:
                    Brake.ActiveProfile.FourtyPercentage = Converter.TwelveBitToPercentage(data);
                    break;
                case HID_CMD_HANDBRAKE_PROFILE_60:
                    Brake.ActiveProfile.SixtyPercentage = Converter.TwelveBitToPercentage(data);
                    break;
                case HID_CMD_HANDBRAKE_PROFILE_80:
                    Brake.ActiveProfile.EightyPercentage = Converter.TwelveBitToPercentage(data);
                    break;
                case HID_CMD_HANDBRAKE_PROFILE_100:
                    Brake.ActiveProfile.HundredPercentage = Converter.TwelveBitToPercentage(data);
                    break;
            }
        }

        /// <summary>
        /// Requests the eight Guid words first, then the brake settings. All replies come back
        /// asynchronously through ProcessSingleCommand.
        /// </summary>
        protected override void RequestSettings()
        {
            SendCommandRequestProfileId();
            Brake.SendUsbMessageRequestSettings();
        }

        #endregion UsbDeviceBase / SCSP callbacks

        #region Public methods

        /// <summary>
        /// Sends the loaded profile's Guid and then its brake settings, without the final
        /// device-settings save command that the EEPROM methods add.
        /// </summary>
        public void SetLoadedProfile()
        {
            SendCommandSetProfileId(_simProfileController.LoadedProfile.Id);
            Brake.SetLoadedProfile(_simProfileController.LoadedProfile.SimHandbrakeV2.HandbrakeProfile);
        }

        /// <summary>
        /// Uses the same three-step sequence as SaveProfileToEeprom(SimProfile), but takes the
        /// profile from LoadedProfile.
        /// </summary>
        public void SaveLoadedProfileToEeprom()
        {
            SendCommandSetProfileId(_simProfileController.LoadedProfile.Id);
            Brake.SaveProfileToEeprom(_simProfileController.LoadedProfile.SimHandbrakeV2.HandbrakeProfile);
            SendCommand((int)HID_CMD_DEVICE_SETTINGS_SAVE, 0);
        }

        /// <summary>
        /// One data request per Guid word; each reply is handled by the matching HID_CMD_ID case.
        /// </summary>
        public void SendCommandRequestProfileId()
        {
            SendCommand((int)HID_CMD_REQUEST_DATA, (int)HID_CMD_ID_0);
            SendCommand((int)HID_CMD_REQUEST_DATA, (int)HID_CMD_ID_1);
            SendCommand((int)HID_CMD_REQUEST_DATA, (int)HID_CMD_ID_2);
            SendCommand((int)HID_CMD_REQUEST_DATA, (int)HID_CMD_ID_3);
            SendCommand((int)HID_CMD_REQUEST_DATA, (int)HID_CMD_ID_4);
            SendCommand((int)HID_CMD_REQUEST_DATA, (int)HID_CMD_ID_5);
            SendCommand((int)HID_CMD_REQUEST_DATA, (int)HID_CMD_ID_6);
            SendCommand((int)HID_CMD_REQUEST_DATA, (int)HID_CMD_ID_7);
        }

        public void SendCommandSetProfileId(Guid profileId)
        {
            var bytes = profileId.ToByteArray();
            // Slightly cumbersome, but this way we ensure Guid setting endianes on all platforms.
            for (int i = 0; i <= 7; i++)
            {
                // Word i packs bytes 2i and 2i+1 of ToByteArray, with the first byte as the high
                // byte. For example, i=3 packs bytes 6 and 7 and sends them on HID_CMD_ID_0+3, so
                // the eight id commands must be consecutive in the enum.
                int data = bytes[i * 2] << 8;
                data |= bytes[(i * 2) + 1];
                // The reply path stores the high byte at 2i and the low byte at 2i+1, so a Guid
                // written and read back gives the same byte array.
                SendCommand((int)HID_CMD_ID_0 + i, data);
            }
        }

        // A Guid is 16 bytes, this function sets the two bytes belonging to one of the sequential indexes
        // incoming from the USB data stream
        private void SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex index, byte msb, byte lsb)
        {
            // Reads the current Guid, patches two bytes and writes it back. Replies can arrive in
            // any order, and the Guid holds a mix of old and new bytes until all eight are in.
            // Each assignment goes through the ProfileId setter, which raises the profile-changed
            // event.
            var bytes = _simProfileController.ActiveProfile.SimHandbrakeV2.ProfileId.ToByteArray();
            // Bytes at index are the only bytes that will be updated.
            bytes[(int)index * 2] = msb;
            bytes[(int)index * 2 + 1] = lsb;
            _simProfileController.ActiveProfile.SimHandbrakeV2.ProfileId = new Guid(bytes);
        }

        /// <summary>
        /// Sends enable=1 before updating the flag, so observers see calibrating only after the
        /// command has been issued.
        /// </summary>
        public void CalibrationModeOn()
        {
            SendCommand((int)HID_CMD_CALIB_ENABLE, 1);
            IsCalibrating.Update(true);
        }

        public void CalibrationModeOff()
        {
            SendCommand((int)HID_CMD_CALIB_ENABLE, 0);
            IsCalibrating.Update(false);
        }

        /// <summary>
        /// Product number and type come from HID_CMD_PRODUCT_NUMBER and HID_CMD_PRODUCT_TYPE
        /// replies.
        /// </summary>
        public override DeviceSpec DeviceSpec => DeviceSpec.EvremexLegacy(DeviceName, 4098,
            ProductNumber, ProductType);
        #endregion Public methods

        #region Profile handling

        /// <summary>
        /// Selects this device's part of a full sim profile; the id below comes from the same part.
        /// </summary>
        public override object GetMyProfile(SimProfile simProfile) => simProfile.SimHandbrakeV2;

        public override Guid GetMyProfileId(SimProfile simProfile) => simProfile.SimHandbrakeV2.ProfileId;

        public override void UpdateMyProfile(SimProfile simProfileTarget, SimProfile simProfileSource)
        {
            // Assigns the reference, so afterwards target and source share one
            // SimHandbrakeV2Profile object.
            simProfileTarget.SimHandbrakeV2 = simProfileSource.SimHandbrakeV2;
        }

        public override void ResetToDefaultSettings()
        {
            // Only the brake receives a default-settings message; the profile Guid is left as it
            // is.
            Brake.SendUsbMessageSetDefaultSettings();
        }

        public override void SaveProfileToEeprom(SimProfile simProfile)
        {
            SendCommandSetProfileId(simProfile.SimHandbrakeV2.ProfileId);
            Brake.SaveProfileToEeprom(simProfile.SimHandbrakeV2.HandbrakeProfile);
            SendCommand((int)HID_CMD_DEVICE_SETTINGS_SAVE, 0);
        }

        #endregion Profile handling

        #region THWACC

        /// <summary>
        /// The test interface is answered only for the brake. Throttle and clutch values return
        /// null and their commands are empty.
        /// </summary>
        int? IDeviceUnderTest.ThrottleAdcOutputValue => null;
        int IDeviceUnderTest.BrakeAdcOutputValue => Brake.RawAdcOutputValue;
        int? IDeviceUnderTest.ClutchAdcOutputValue => null;

        int? IDeviceUnderTest.ClutchDeadZoneTopPercentage => null;

        /// <summary>
        /// Reports the calibrated maximum force, which is filled from HID_CMD_HANDBRAKE_CALIB_MAX
        /// replies.
        /// </summary>
        double IDeviceUnderTest.BrakeForceInKilogram => Brake.ActiveProfile.MaximumCalibratedForceInKilogram;

        int? IDeviceUnderTest.ThrottleDeadzoneTopPercentage => null;

        int? IDeviceUnderTest.ClutchDeadzoneBottomPercentage => null;

        int? IDeviceUnderTest.BrakeDeadzoneBottemPercentage => Brake.ActiveProfile.DeadzoneBottomPercentage;

        int? IDeviceUnderTest.ThrottleDeadzoneBottemPercentage => null;

        void IDeviceUnderTest.SendCommandCalibrate() => SendCommand((int)HID_CMD_CALIB_ENABLE, 1);

        void IDeviceUnderTest.SendCommandCalibrateAdc() => SendCommand((int)HID_CMD_CALIB_ADC, 0xBEEF);

        void IDeviceUnderTest.SendCommandClutchDeadzoneMax(int value) { }
        /// <summary>
        /// Converts kilograms back to twelve-bit, the reverse of the CALIB_MAX handling in
        /// ProcessSingleCommand.
        /// </summary>
        void IDeviceUnderTest.SendCommandBrakeDeadzoneMax(int value) => Brake.SendUsbMessageMaxCalibrationValue(Converter.KiloGramToTwelveBit(value, (int)Brake.RAW_VALUE_IS_KILOGRAM));
        void IDeviceUnderTest.SendCommandThrottleDeadzoneMax(int value) { }

        void IDeviceUnderTest.SendCommandClutchDeadzoneMin(int value) { }
        /// <summary>
        /// The value is passed on without conversion, unlike the maximum above.
        /// </summary>
        void IDeviceUnderTest.SendCommandBrakeDeadzoneMin(int value) => Brake.SendUsbMessageDeadzoneBottom(value);
        void IDeviceUnderTest.SendCommandThrottleDeadzoneMin(int value) { }

        void IDeviceUnderTest.SendCommandThrottleSave() { }
        void IDeviceUnderTest.SendCommandBrakeSave() => Brake.SendUsbMessageSaveSettingsToEeprom();
        void IDeviceUnderTest.SendCommandClutchSave() { }

        void IDeviceUnderTest.SendCommandThrottleLoad() { }
        void IDeviceUnderTest.SendCommandBrakeLoad() => Brake.SendUsbMessageLoadSettingsFromEeprom();
        void IDeviceUnderTest.SendCommandClutchLoad() { }

        /// <summary>
        /// The three replies are stored and raised by the version cases in ProcessSingleCommand.
        /// </summary>
        void IDeviceUnderTest.SendCommandRequestFirmwareVersion()
        {
            SendCommand((int)HID_CMD_REQUEST_DATA, (int)HID_CMD_VERSION_MAJOR);
            SendCommand((int)HID_CMD_REQUEST_DATA, (int)HID_CMD_VERSION_MINOR);
            SendCommand((int)HID_CMD_REQUEST_DATA, (int)HID_CMD_VERSION_REV);
        }

        void IDeviceUnderTest.SendCommandThrottleRequestSettings() { }
        void IDeviceUnderTest.SendCommandBrakeRequestSettings() => Brake.SendUsbMessageRequestSettings();
        void IDeviceUnderTest.SendCommandClutchRequestSettings() { }

        void IDeviceUnderTest.SendCommandClutchSetDefaultSettings() { }
        void IDeviceUnderTest.SendCommandBrakeSetDefaultSettings() => Brake.SendUsbMessageSetDefaultSettings();
        void IDeviceUnderTest.SendCommandThrottleSetDefaultSettings() { }

        #endregion THWACC
    }
}
