/*
 * Talks to a three-pedal USB HID controller made of a throttle, a brake and a clutch. It exchanges
 * command reports with the device and keeps the pedal objects and the active sim profile in step
 * with what the device reports. Position reports are decoded into each pedal's output, dead-zone
 * and raw values. Single-command replies update firmware and product numbers, the pieces of the
 * active profile's GUID, and each pedal's calibration and curve settings. Outgoing methods mostly
 * send the profile GUID as eight 16-bit commands first, then hand each pedal its sub-profile, and
 * finish with a device-wide save when the settings must persist.
 */
using LibEvremex.Enum;
using LibEvremex.Framework;
using LibEvremex.Interface;
using LibEvremex.Sim_Pedals_Racecenter.Enum;
using System;
using USBInterface;

namespace LibEvremex.Sim_Pedals_Racecenter
{
    /// <summary>
    /// Supplies the base class with this device's command codes and implements the test interface
    /// by forwarding each test call to a pedal or sending a raw command.
    /// </summary>
    public class SimPedalsRacecenterController : UsbLegacyDeviceBase, IDeviceUnderTest
    {
        /// <summary>
        /// Compared with FirmwareVersionMajorNumber in ValidateFirmwareVersion through the base
        /// field _supportedFirmwareApiNumber, so a device whose major number differs is rejected
        /// before the minor and revision numbers are considered.
        /// </summary>
        private const int SUPPORTED_FIRMWARE_API_NUMBER = 1;
        private SimProfileController _simProfileController;
        /// <summary>
        /// These nine fields hold the most recent 16-bit values decoded from a position report;
        /// ProcessPositionData is the only code that writes them, and it copies each one straight
        /// into the matching pedal property.
        /// </summary>
        private int _throttleAdcValue;
        private int _brakeAdcValue;
        private int _clutchAdcValue;
        private int _throttleDeadzoneValue;
        private int _throttleRawValue;
        private int _brakeDeadzoneValue;
        private int _brakeRawValue;
        private int _clutchDeadzoneValue;
        private int _clutchRawValue;
        /// <summary>
        /// Payload for commands that carry no argument, such as the device-wide save and the
        /// bootloader start.
        /// </summary>
        private const UInt16 NO_DATA = 0;
        /// <summary>
        /// Compared against the twelve-digit number built in ValidateFirmwareVersion, where major,
        /// minor and revision are each padded to four digits; this value is the number 0001 0003
        /// 0000 read as one integer.
        /// </summary>
        private const int MINIMAL_SUPPORTED_FIRMWARE_VERSION = 100030000;

        public static string DEVICE_NAME = "RaceCenter";

        public Pedal Clutch { get;  }
        public Brake Brake { get;  }
        public Pedal Throttle { get;  }

        /// <summary>
        /// The six command codes passed to the base are the request-data command and the commands
        /// for the three version parts, the product number and the product type.
        /// </summary>
        public SimPedalsRacecenterController(SimProfileController simProfileController, int usbVendorId, int usbProductId)
            : base(DEVICE_NAME, SUPPORTED_FIRMWARE_API_NUMBER, (int)ESimPedalsRacecenterCommand.HID_CMD_REQUEST_DATA
                  , (int)ESimPedalsRacecenterCommand.HID_CMD_VERSION_MAJOR, (int)ESimPedalsRacecenterCommand.HID_CMD_VERSION_MINOR
                  , (int)ESimPedalsRacecenterCommand.HID_CMD_VERSION_REV, (int)ESimPedalsRacecenterCommand.HID_CMD_PRODUCT_NUMBER
                  , (int)ESimPedalsRacecenterCommand.HID_CMD_PRODUCT_TYPE)
        {
            _simProfileController = simProfileController;
            UsbVendorId = usbVendorId;
            UsbProductId = usbProductId;

            // Each pedal is bound to its slice of the active profile and to its own set of command
            // codes; the brake also gets the rubber maximum force command. ActiveProfile and its
            // SimPedalsRacecenter must already be set, because the constructor dereferences them
            // here.
            Clutch = new Pedal("Clutch", this, _simProfileController.ActiveProfile.SimPedalsRacecenter.ClutchProfile
                , ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_DEADZONE_MAX, ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_DEADZONE_MIN
                , ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_PROFILE_0, ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_PROFILE_20, ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_PROFILE_40
                , ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_PROFILE_60, ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_PROFILE_80, ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_PROFILE_100
                , ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_SAVE, ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_CALIB_MAX, ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_CALIB_MIN
                , ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_AXIS, ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_DEADZONE_MIN_OFFSET, ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_LOAD
                , ESimPedalsRacecenterCommand.HID_CMD_REQUEST_DATA);

            Brake = new Brake("Brake", this, _simProfileController.ActiveProfile.SimPedalsRacecenter.BrakeProfile
                , ESimPedalsRacecenterCommand.HID_CMD_BRAKE_DEADZONE_MAX, ESimPedalsRacecenterCommand.HID_CMD_BRAKE_DEADZONE_MIN
                , ESimPedalsRacecenterCommand.HID_CMD_BRAKE_PROFILE_0, ESimPedalsRacecenterCommand.HID_CMD_BRAKE_PROFILE_20
                , ESimPedalsRacecenterCommand.HID_CMD_BRAKE_PROFILE_40, ESimPedalsRacecenterCommand.HID_CMD_BRAKE_PROFILE_60
                , ESimPedalsRacecenterCommand.HID_CMD_BRAKE_PROFILE_80, ESimPedalsRacecenterCommand.HID_CMD_BRAKE_PROFILE_100
                , ESimPedalsRacecenterCommand.HID_CMD_BRAKE_SAVE, ESimPedalsRacecenterCommand.HID_CMD_BRAKE_CALIB_MAX, ESimPedalsRacecenterCommand.HID_CMD_BRAKE_CALIB_MIN
                , ESimPedalsRacecenterCommand.HID_CMD_BRAKE_AXIS, ESimPedalsRacecenterCommand.HID_CMD_BRAKE_DEADZONE_MIN_OFFSET, ESimPedalsRacecenterCommand.HID_CMD_BRAKE_LOAD
                , ESimPedalsRacecenterCommand.HID_CMD_BRAKE_RUBBER_MAX_FORCE, ESimPedalsRacecenterCommand.HID_CMD_REQUEST_DATA);

            Throttle = new Pedal("Throttle", this, _simProfileController.ActiveProfile.SimPedalsRacecenter.ThrottleProfile
                , ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_DEADZONE_MAX, ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_DEADZONE_MIN
                , ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_PROFILE_0, ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_PROFILE_20
                , ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_PROFILE_40, ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_PROFILE_60
                , ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_PROFILE_80, ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_PROFILE_100
                , ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_SAVE, ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_CALIB_MAX, ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_CALIB_MIN
                , ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_AXIS, ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_DEADZONE_MIN_OFFSET, ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_LOAD
                , ESimPedalsRacecenterCommand.HID_CMD_REQUEST_DATA);

            // These event wrappers are created before the subscriptions below; DeviceStatusChanged
            // in particular must exist before Subscribe is called on it.
            FirmwareVersionMajorNumberChanged = new EventWrapper<int>();
            FirmwareVersionMinorNumberChanged = new EventWrapper<int>();
            FirmwareVersionRevisionNumberChanged = new EventWrapper<int>();
            ProductNumberChanged = new EventWrapper<int?>();
            ProductTypeChanged = new EventWrapper<int?>();

            DeviceStatusChanged = new EventWrapper<ESimDeviceStatus>();

            // Routes changes of the USB connection state and of the device status to the class's
            // handlers, so the controller reacts to both without outside wiring.
            IsUsbDeviceConnectedHasChanged.Subscribe(b => HandleIsUsbDeviceConnectedHasChanged(b));
            DeviceStatusChanged.Subscribe(_ => HandleDeviceStatusChanged());
        }

        /// <summary>
        /// Process receiving position data
        /// </summary>
        /// <param name="report">data of hid device</param>
        protected override void ProcessPositionData(ReportEventArgs report)
        {
            // Each field is two bytes, low byte first. For example, Data[1]=0x34 and Data[2]=0x12
            // give 0x1234 = 4660. This method does not read index 0.
            _throttleAdcValue = report.Data[1];
            _throttleAdcValue |= report.Data[2] << 8;
            Throttle.OutputValue = _throttleAdcValue;

            _brakeAdcValue = report.Data[3];
            _brakeAdcValue |= report.Data[4] << 8;
            Brake.OutputValue = _brakeAdcValue;

            _clutchAdcValue = report.Data[5];
            _clutchAdcValue |= report.Data[6] << 8;
            Clutch.OutputValue = _clutchAdcValue;

            // After the three outputs, the report carries dead-zone and raw values pedal by pedal:
            // throttle at 7 to 10, brake at 11 to 14, clutch at 15 to 18. A report shorter than 19
            // bytes throws when the array is indexed.
            _throttleDeadzoneValue = report.Data[7];
            _throttleDeadzoneValue |= report.Data[8] << 8;
            Throttle.DeadzoneOutputValue = _throttleDeadzoneValue;

            _throttleRawValue = report.Data[9];
            _throttleRawValue |= report.Data[10] << 8;
            Throttle.RawAdcOutputValue = _throttleRawValue;

            _brakeDeadzoneValue = report.Data[11];
            _brakeDeadzoneValue |= report.Data[12] << 8;
            Brake.DeadzoneOutputValue = _brakeDeadzoneValue;

            _brakeRawValue = report.Data[13];
            _brakeRawValue |= report.Data[14] << 8;
            Brake.RawAdcOutputValue = _brakeRawValue;

            _clutchDeadzoneValue = report.Data[15];
            _clutchDeadzoneValue |= report.Data[16] << 8;
            Clutch.DeadzoneOutputValue = _clutchDeadzoneValue;

            _clutchRawValue = report.Data[17];
            _clutchRawValue |= report.Data[18] << 8;
            Clutch.RawAdcOutputValue = _clutchRawValue;
        }

        /// <summary>
        /// Process commands received by the device or pedals
        /// </summary>
        /// <param name="report"></param>
        protected override void ProcessSingleCommand(ReportEventArgs report)
        {
            // Byte 1 names the command. Unlike position data, the value is big-endian: Data[2] is
            // the high byte and Data[3] the low byte, so 0x0F and 0xFF give 4095.
            var command = (ESimPedalsRacecenterCommand)report.Data[1];
            int value = report.Data[3];
            value |= report.Data[2] << 8;

            switch (command)
            {
                // Each ID reply carries one two-byte piece of the active profile's GUID. The eight
                // replies together replace all sixteen bytes, and until they have all arrived the
                // stored GUID mixes old and new bytes.
                case ESimPedalsRacecenterCommand.HID_CMD_ID_0:
                    SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Zero, report.Data[2], report.Data[3]);
                    break;
                case ESimPedalsRacecenterCommand.HID_CMD_ID_1:
                    SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.One, report.Data[2], report.Data[3]);
                    break;
                case ESimPedalsRacecenterCommand.HID_CMD_ID_2:
                    SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Two, report.Data[2], report.Data[3]);
                    break;
                case ESimPedalsRacecenterCommand.HID_CMD_ID_3:
                    SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Three, report.Data[2], report.Data[3]);
                    break;
                case ESimPedalsRacecenterCommand.HID_CMD_ID_4:
                    SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Four, report.Data[2], report.Data[3]);
                    break;
                case ESimPedalsRacecenterCommand.HID_CMD_ID_5:
                    SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Five, report.Data[2], report.Data[3]);
                    break;
                case ESimPedalsRacecenterCommand.HID_CMD_ID_6:
                    SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Six, report.Data[2], report.Data[3]);
                    break;
                case ESimPedalsRacecenterCommand.HID_CMD_ID_7:
                    SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Seven, report.Data[2], report.Data[3]);
                    break;
                // Version and product replies are stored in base properties;
                // ValidateFirmwareVersion later combines the three version parts.
                case ESimPedalsRacecenterCommand.HID_CMD_VERSION_MAJOR:
                    FirmwareVersionMajorNumber = value;
                    break;
                case ESimPedalsRacecenterCommand.HID_CMD_VERSION_MINOR:
                    FirmwareVersionMinorNumber = value;
                    break;
                case ESimPedalsRacecenterCommand.HID_CMD_VERSION_REV:
                    FirmwareVersionRevisionNumber = value;
                    break;
                case ESimPedalsRacecenterCommand.HID_CMD_PRODUCT_NUMBER:
                    ProductNumber = value;
                    break;
                case ESimPedalsRacecenterCommand.HID_CMD_PRODUCT_TYPE:
                    ProductType = value;
                    break;
                case ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_CALIB_MAX:
                    Throttle.MaximumRawAdc = value;
                    break;
                case ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_CALIB_MIN:
                    Throttle.MinimumRawAdc = value;
                    break;
                case ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_DEADZONE_MIN:
                    Throttle.ActiveProfile.DeadzoneBottomPercentage = value.TwelveBitToPercentage();
                    break;
                // The device reports the top dead zone measured from the top end, so it is
                // flipped: if TwelveBitToPercentage yields 5, DeadzoneTopPercentage becomes 95.
                // The clutch case below does the same.
                case ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_DEADZONE_MAX:
                    Throttle.ActiveProfile.DeadzoneTopPercentage = 100 - value.TwelveBitToPercentage();
                    break;
                case ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_PROFILE_0:
                    Throttle.ActiveProfile.ZeroPercentage = value.TwelveBitToPercentage();
                    break;
                case ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_PROFILE_20:
                    Throttle.ActiveProfile.TwentyPercentage = value.TwelveBitToPercentage();
                    break;
                case ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_PROFILE_40:
                    Throttle.ActiveProfile.FourtyPercentage = value.TwelveBitToPercentage();
                    break;
                case ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_PROFILE_60:
                    Throttle.ActiveProfile.SixtyPercentage = value.TwelveBitToPercentage();
                    break;
                case ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_PROFILE_80:
                    Throttle.ActiveProfile.EightyPercentage = value.TwelveBitToPercentage();
                    break;
                case ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_PROFILE_100:
                    Throttle.ActiveProfile.HundredPercentage = value.TwelveBitToPercentage();
                    break;
                case ESimPedalsRacecenterCommand.HID_CMD_BRAKE_CALIB_MIN:
                    Brake.MinimumRawAdc = value;
                    break;
                // For the brake, the maximum calibration reply is not a raw ADC bound as it is for
                // throttle and clutch. It is converted with TwelveBitToKiloGram(25.0) into the
                // profile's maximum calibrated force; SendCommandBrakeDeadzoneMax converts the
                // other way with the same argument.
                case ESimPedalsRacecenterCommand.HID_CMD_BRAKE_CALIB_MAX:
                    Brake.ActiveProfile.MaximumCalibratedForceInKilogram = value.TwelveBitToKiloGram(25.0);
                    break;
                case ESimPedalsRacecenterCommand.HID_CMD_BRAKE_DEADZONE_MIN:
                    Brake.ActiveProfile.DeadzoneBottomPercentage = value.TwelveBitToPercentage();
                    break;
                case ESimPedalsRacecenterCommand.HID_CMD_BRAKE_PROFILE_0:
                    Brake.ActiveProfile.ZeroPercentage = value.TwelveBitToPercentage();
                    break;
                case ESimPedalsRacecenterCommand.HID_CMD_BRAKE_PROFILE_20:
                    Brake.ActiveProfile.TwentyPercentage = value.TwelveBitToPercentage();
                    break;
                case ESimPedalsRacecenterCommand.HID_CMD_BRAKE_PROFILE_40:
                    Brake.ActiveProfile.FourtyPercentage = value.TwelveBitToPercentage();
                    break;
                case ESimPedalsRacecenterCommand.HID_CMD_BRAKE_PROFILE_60:
                    Brake.ActiveProfile.SixtyPercentage = value.TwelveBitToPercentage();
                    break;
                case ESimPedalsRacecenterCommand.HID_CMD_BRAKE_PROFILE_80:
                    Brake.ActiveProfile.EightyPercentage = value.TwelveBitToPercentage();
                    break;
                case ESimPedalsRacecenterCommand.HID_CMD_BRAKE_PROFILE_100:
                    Brake.ActiveProfile.HundredPercentage = value.TwelveBitToPercentage();
                    break;
                case ESimPedalsRacecenterCommand.HID_CMD_BRAKE_RUBBER_MAX_FORCE:
                    // A zero reply is never stored. The controller instead sends 70 through
                    // SendUsbMessageRubberMaxForce, so RubberMaximumForce keeps its previous value
                    // until the device answers with a nonzero value.
                    if (value == 0)
                    {
                        Brake.SendUsbMessageRubberMaxForce(70);
                    }
                    else
                    {
                        Brake.RubberMaximumForce = value;
                    }
                    break;
                case ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_CALIB_MAX:
                    Clutch.MaximumRawAdc = value;
                    break;
                case ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_CALIB_MIN:
                    Clutch.MinimumRawAdc = value;
                    break;
                case ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_DEADZONE_MIN:
                    Clutch.ActiveProfile.DeadzoneBottomPercentage = value.TwelveBitToPercentage();
                    break;
                case ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_DEADZONE_MAX:
                    Clutch.ActiveProfile.DeadzoneTopPercentage = 100 - value.TwelveBitToPercentage();
                    break;
                case ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_PROFILE_0:
                    Clutch.ActiveProfile.ZeroPercentage = value.TwelveBitToPercentage();
                    break;
                case ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_PROFILE_20:
                    Clutch.ActiveProfile.TwentyPercentage = value.TwelveBitToPercentage();
                    break;
                case ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_PROFILE_40:
                    Clutch.ActiveProfile.FourtyPercentage = value.TwelveBitToPercentage();
                    break;
                case ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_PROFILE_60:
                    Clutch.ActiveProfile.SixtyPercentage = value.TwelveBitToPercentage();
                    break;
                case ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_PROFILE_80:
                    Clutch.ActiveProfile.EightyPercentage = value.TwelveBitToPercentage();
                    break;
                case ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_PROFILE_100:
                    Clutch.ActiveProfile.HundredPercentage = value.TwelveBitToPercentage();
                    break;
                // These commands, and any unknown code, are acknowledged or echoed values that
                // need no handling here, so the reply is dropped.
                case ESimPedalsRacecenterCommand.HID_CMD_DEVICE_SETTINGS_SAVE:
                case ESimPedalsRacecenterCommand.HID_CMD_DEVICE_SETTINGS_LOAD:
                case ESimPedalsRacecenterCommand.HID_CMD_REQUEST_DATA:
                case ESimPedalsRacecenterCommand.HID_CMD_CALIB_ENABLE:
                case ESimPedalsRacecenterCommand.HID_CMD_CALIB_ADC:
                case ESimPedalsRacecenterCommand.HID_CMD_START_BOOTLOADER:
                case ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_SAVE:
                case ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_AXIS:
                case ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_DEADZONE_MIN_OFFSET:
                case ESimPedalsRacecenterCommand.HID_CMD_BRAKE_AXIS:
                case ESimPedalsRacecenterCommand.HID_CMD_BRAKE_DEADZONE_MIN_OFFSET:
                case ESimPedalsRacecenterCommand.HID_CMD_BRAKE_DEADZONE_MAX:
                case ESimPedalsRacecenterCommand.HID_CMD_BRAKE_LOAD:
                case ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_AXIS:
                case ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_DEADZONE_MIN_OFFSET:
                default:
                    break;
            }
        }

        /// <summary>
        /// Sends commands to read active profile and all settings
        /// </summary>
        protected override void RequestSettings()
        {
            // The profile GUID request goes out before each pedal's settings request. Replies
            // arrive asynchronously through ProcessSingleCommand, so this method returns before
            // any data has been updated.
            SendCommandRequestProfileId();

            Clutch.SendUsbMessageRequestSettings();
            Brake.SendUsbMessageRequestSettings();
            Throttle.SendUsbMessageRequestSettings();
        }

        /// <summary>
        /// Write profile data from loaded profile to controller
        /// </summary>
        public void SetLoadedProfile()
        {
            // Pushes the loaded profile to the device in working memory only; unlike
            // SaveLoadedProfileToEeprom, it sends no device-wide save command. The GUID sent here
            // comes from LoadedProfile.Id.
            SendCommandSetProfileId(_simProfileController.LoadedProfile.Id);

            Clutch.SetLoadedProfile(_simProfileController.LoadedProfile.SimPedalsRacecenter.ClutchProfile);
            Brake.SetLoadedProfile(_simProfileController.LoadedProfile.SimPedalsRacecenter.BrakeProfile);
            Throttle.SetLoadedProfile(_simProfileController.LoadedProfile.SimPedalsRacecenter.ThrottleProfile);
        }

        /// <summary>
        /// Write loaded profile data to eeprom. Send save message to complete save process.
        /// </summary>
        public void SaveLoadedProfileToEeprom()
        {
            // The order matters: the profile GUID, then each pedal's save, then a single
            // device-wide save, which is what completes the persist on the device.
            SendCommandSetProfileId(_simProfileController.LoadedProfile.Id);

            Clutch.SaveProfileToEeprom(_simProfileController.LoadedProfile.SimPedalsRacecenter.ClutchProfile);
            Brake.SaveProfileToEeprom(_simProfileController.LoadedProfile.SimPedalsRacecenter.BrakeProfile);
            Throttle.SaveProfileToEeprom(_simProfileController.LoadedProfile.SimPedalsRacecenter.ThrottleProfile);

            SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_DEVICE_SETTINGS_SAVE, NO_DATA);
        }

        /// <summary>
        /// Request active profile id
        /// </summary>
        public void SendCommandRequestProfileId()
        {
            // Requests the eight GUID pieces; each reply comes back as the matching HID_CMD_ID_n
            // and is merged by SetActiveProfileGuidId.
            SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_REQUEST_DATA, (int)ESimPedalsRacecenterCommand.HID_CMD_ID_0);
            SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_REQUEST_DATA, (int)ESimPedalsRacecenterCommand.HID_CMD_ID_1);
            SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_REQUEST_DATA, (int)ESimPedalsRacecenterCommand.HID_CMD_ID_2);
            SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_REQUEST_DATA, (int)ESimPedalsRacecenterCommand.HID_CMD_ID_3);
            SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_REQUEST_DATA, (int)ESimPedalsRacecenterCommand.HID_CMD_ID_4);
            SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_REQUEST_DATA, (int)ESimPedalsRacecenterCommand.HID_CMD_ID_5);
            SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_REQUEST_DATA, (int)ESimPedalsRacecenterCommand.HID_CMD_ID_6);
            SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_REQUEST_DATA, (int)ESimPedalsRacecenterCommand.HID_CMD_ID_7);
        }

        /// <summary>
        /// Set active profile
        /// </summary>
        /// <param name="profileId">active profile id</param>
        public void SendCommandSetProfileId(Guid profileId)
        {
            // Guid.ToByteArray gives 16 bytes, and they are sent as eight 16-bit values, high byte
            // first. For i=2, bytes[4] becomes the high byte and bytes[5] the low byte of command
            // HID_CMD_ID_0 + 2. The HID_CMD_ID_0 + i arithmetic only reaches the HID_CMD_ID_i
            // codes if those enum values are consecutive.
            var bytes = profileId.ToByteArray();

            for (int i = 0; i <= 7; i++)
            {
                var value = bytes[i * 2] << 8;
                value |= bytes[i * 2 + 1];
                SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_ID_0 + i, value);
            }
        }

        /// <summary>
        /// enter calibration mode
        /// </summary>
        /// <returns></returns>
        public bool CalibrationModeOn()
        {
            // The calibration-enable command is sent only if the base accepts the status change,
            // and the return value reports whether it did. A refused transition sends nothing.
            if (SetDeviceStatus(ESimDeviceStatus.CalibrationInProgress))
            {
                SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_CALIB_ENABLE, 1);
                return true;
            }
            return false;
        }

        /// <summary>
        /// leave calibration mode
        /// </summary>
        /// <returns></returns>
        public bool CalibrationModeOff()
        {
            // Mirrors CalibrationModeOn: the device leaves calibration only after the status has
            // switched back to Normal.
            if (SetDeviceStatus(ESimDeviceStatus.Normal))
            {
                SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_CALIB_ENABLE, 0);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Start firmware bootloader
        /// </summary>
        public void SendCommandStartBootloader()
        {
            // Sends the bootloader command with an empty payload; nothing in this class waits for
            // a reply to it.
            SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_START_BOOTLOADER, NO_DATA);
        }

        /// <summary>
        /// Set active profile guid part
        /// </summary>
        /// <param name="index">part index</param>
        /// <param name="msb">msb</param>
        /// <param name="lsb">lsb</param>
        private void SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex index, byte msb, byte lsb)
        {
            // Reads the current GUID bytes, overwrites one pair, and rebuilds the GUID. An index
            // with int value 3 writes bytes 6 and 7, matching how SendCommandSetProfileId split
            // them, since msb is Data[2].
            var bytes = _simProfileController.ActiveProfile.SimPedalsRacecenter.ProfileId.ToByteArray();

            bytes[(int)index * 2] = msb;
            bytes[(int)index * 2 + 1] = lsb;

            _simProfileController.ActiveProfile.SimPedalsRacecenter.ProfileId = new Guid(bytes);
        }

        /// <summary>
        /// Validate Firmware version
        /// </summary>
        /// <returns></returns>
        protected override bool ValidateFirmwareVersion()
        {
            int minimumFirmwareVersion;

            // The major number must equal the supported API number. The three parts are then
            // concatenated as four-digit fields and compared as one integer: 1, 3, 0 gives
            // "000100030000", which parses to 100030000 and is accepted, while 1, 2, 9 gives
            // 100020009 and is rejected. A part above 9999 widens the string, and if it no longer
            // fits in an int, TryParse fails and the method returns false.
            if (FirmwareVersionMajorNumber == _supportedFirmwareApiNumber
                && int.TryParse($"{FirmwareVersionMajorNumber:D4}{FirmwareVersionMinorNumber:D4}{FirmwareVersionRevisionNumber:D4}", out minimumFirmwareVersion)
                && minimumFirmwareVersion >= MINIMAL_SUPPORTED_FIRMWARE_VERSION)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Get SimPedalsRacecenter Profile from Sim Profile
        /// </summary>
        /// <param name="simProfile"></param>
        /// <returns></returns>
        public override object GetMyProfile(SimProfile simProfile)
        {
            // Returns the pedal-specific part of a sim profile as an object, so the shared profile
            // code can handle it without knowing its type.
            return simProfile.SimPedalsRacecenter;
        }

        public override Guid GetMyProfileId(SimProfile simProfile)
        {
            // Reads the GUID stored inside the pedal sub-profile; this is the same value
            // SetActiveProfileGuidId rebuilds from device replies.
            return simProfile.SimPedalsRacecenter.ProfileId;
        }

        public override void UpdateMyProfile(SimProfile simProfileTarget, SimProfile simProfileSource)
        {
            // Replaces only the pedal sub-profile of the target with the source's; every other
            // part of the target profile is left as it was.
            simProfileTarget.SimPedalsRacecenter = simProfileSource.SimPedalsRacecenter;
        }

        public override void ResetToDefaultSettings()
        {
            // Asks each pedal to send its default-settings command, throttle first. Nothing is
            // saved to EEPROM here.
            Throttle.SendUsbMessageSetDefaultSettings();
            Brake.SendUsbMessageSetDefaultSettings();
            Clutch.SendUsbMessageSetDefaultSettings();
        }

        public override void SaveProfileToEeprom(SimProfile simProfile)
        {
            // Works like SaveLoadedProfileToEeprom but takes the profile as an argument and sends
            // its sub-profile's ProfileId instead of LoadedProfile.Id; it ends with the same
            // device-wide save command.
            SendCommandSetProfileId(simProfile.SimPedalsRacecenter.ProfileId);

            Clutch.SaveProfileToEeprom(simProfile.SimPedalsRacecenter.ClutchProfile);
            Brake.SaveProfileToEeprom(simProfile.SimPedalsRacecenter.BrakeProfile);
            Throttle.SaveProfileToEeprom(simProfile.SimPedalsRacecenter.ThrottleProfile);

            SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_DEVICE_SETTINGS_SAVE, NO_DATA);
        }

        #region Implementation of IDeviceUnderTest

        /// <summary>
        /// The test interface reads values that ProcessPositionData and ProcessSingleCommand have
        /// already stored; these members do not query the device. Only BrakeAdcOutputValue is
        /// declared as a non-nullable int.
        /// </summary>
        int? IDeviceUnderTest.ThrottleAdcOutputValue => Throttle.OutputValue;

        int IDeviceUnderTest.BrakeAdcOutputValue => Brake.OutputValue;

        int? IDeviceUnderTest.ClutchAdcOutputValue => Clutch.OutputValue;

        int? IDeviceUnderTest.ClutchDeadZoneTopPercentage => Clutch.ActiveProfile.DeadzoneTopPercentage;

        /// <summary>
        /// Returns the brake's maximum calibrated force, which is filled from the
        /// HID_CMD_BRAKE_CALIB_MAX reply.
        /// </summary>
        double IDeviceUnderTest.BrakeForceInKilogram => Brake.ActiveProfile.MaximumCalibratedForceInKilogram;

        int? IDeviceUnderTest.ThrottleDeadzoneTopPercentage => Throttle.ActiveProfile.DeadzoneTopPercentage;

        int? IDeviceUnderTest.ClutchDeadzoneBottomPercentage => Clutch.ActiveProfile.DeadzoneBottomPercentage;

        int? IDeviceUnderTest.BrakeDeadzoneBottemPercentage => Brake.ActiveProfile.DeadzoneBottomPercentage;

        int? IDeviceUnderTest.ThrottleDeadzoneBottemPercentage => Throttle.ActiveProfile.DeadzoneBottomPercentage;

        /// <summary>
        /// Unlike CalibrationModeOn, this sends the enable command directly without changing the
        /// device status.
        /// </summary>
        void IDeviceUnderTest.SendCommandCalibrate() => SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_CALIB_ENABLE, 1);

        /// <summary>
        /// Sends the ADC calibration command with the fixed payload 0xBEEF.
        /// </summary>
        void IDeviceUnderTest.SendCommandCalibrateAdc() => SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_CALIB_ADC, 0xBEEF);

        void IDeviceUnderTest.SendCommandClutchDeadzoneMax(int value) => Clutch.SendUsbMessageDeadzoneTop(value);

        /// <summary>
        /// The brake's top value is given in kilograms and converted with KiloGramToTwelveBit(25)
        /// before it is sent as the maximum calibration value. This is the reverse of the
        /// HID_CMD_BRAKE_CALIB_MAX handling in ProcessSingleCommand.
        /// </summary>
        void IDeviceUnderTest.SendCommandBrakeDeadzoneMax(int value) => Brake.SendUsbMessageMaxCalibrationValue(value.KiloGramToTwelveBit(25));

        void IDeviceUnderTest.SendCommandThrottleDeadzoneMax(int value) => Throttle.SendUsbMessageDeadzoneTop(value);

        void IDeviceUnderTest.SendCommandClutchDeadzoneMin(int value) => Clutch.SendUsbMessageDeadzoneBottom(value);

        void IDeviceUnderTest.SendCommandBrakeDeadzoneMin(int value) => Brake.SendUsbMessageDeadzoneBottom(value);

        void IDeviceUnderTest.SendCommandThrottleDeadzoneMin(int value) => Throttle.SendUsbMessageDeadzoneBottom(value);

        /// <summary>
        /// Per-pedal save and load calls forward to each pedal's own EEPROM commands; none of them
        /// sends the device-wide settings save.
        /// </summary>
        void IDeviceUnderTest.SendCommandThrottleSave() => Throttle.SendUsbMessageSaveSettingsToEeprom();

        void IDeviceUnderTest.SendCommandBrakeSave() => Brake.SendUsbMessageSaveSettingsToEeprom();

        void IDeviceUnderTest.SendCommandClutchSave() => Clutch.SendUsbMessageSaveSettingsToEeprom();

        void IDeviceUnderTest.SendCommandThrottleLoad() => Throttle.SendUsbMessageLoadSettingsFromEeprom();

        void IDeviceUnderTest.SendCommandBrakeLoad() => Brake.SendUsbMessageLoadSettingsFromEeprom();

        void IDeviceUnderTest.SendCommandClutchLoad() => Clutch.SendUsbMessageLoadSettingsFromEeprom();

        /// <summary>
        /// Each request carries a version command code as its payload, and the three replies update
        /// the version properties through ProcessSingleCommand.
        /// </summary>
        void IDeviceUnderTest.SendCommandRequestFirmwareVersion()
        {
            SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_REQUEST_DATA, (int)ESimPedalsRacecenterCommand.HID_CMD_VERSION_MAJOR);
            SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_REQUEST_DATA, (int)ESimPedalsRacecenterCommand.HID_CMD_VERSION_MINOR);
            SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_REQUEST_DATA, (int)ESimPedalsRacecenterCommand.HID_CMD_VERSION_REV);
        }

        /// <summary>
        /// Each request-settings call forwards to one pedal; the replies are applied asynchronously
        /// in ProcessSingleCommand.
        /// </summary>
        void IDeviceUnderTest.SendCommandThrottleRequestSettings() => Throttle.SendUsbMessageRequestSettings();

        void IDeviceUnderTest.SendCommandBrakeRequestSettings() => Brake.SendUsbMessageRequestSettings();

        void IDeviceUnderTest.SendCommandClutchRequestSettings() => Clutch.SendUsbMessageRequestSettings();

        /// <summary>
        /// These default-settings calls match ResetToDefaultSettings but act on one pedal at a
        /// time.
        /// </summary>
        void IDeviceUnderTest.SendCommandClutchSetDefaultSettings() => Clutch.SendUsbMessageSetDefaultSettings();

        void IDeviceUnderTest.SendCommandBrakeSetDefaultSettings() => Brake.SendUsbMessageSetDefaultSettings();

        void IDeviceUnderTest.SendCommandThrottleSetDefaultSettings() => Throttle.SendUsbMessageSetDefaultSettings();

        #endregion
    }
}
