/*
 * Connects a three-pedal USB device (throttle, brake, clutch) to the app's profile model by
 * decoding incoming HID reports and sending numbered commands back. The constructor builds one
 * Pedal or Brake per axis, each bound to its part of the active profile and its own command set.
 * Streamed position reports go to ProcessPositionData, which pushes live axis values onto the
 * pedals. Single-command replies go to ProcessSingleCommand, which writes firmware, hardware,
 * calibration and curve values into the active profile and rebuilds its GUID two bytes at a time.
 * Outgoing methods send the profile GUID first and the pedals' settings after it; saves end with
 * one device-wide save command.
 */
using System;

using USBInterface;

using LibEvremex.Enum;
using LibEvremex.Framework;
using LibEvremex.Interface;
using LibEvremex.Model;
using LibEvremex.Sim_Pedals_Racecenter.Enum;

namespace LibEvremex.Sim_Pedals_Racecenter
{
    /// <summary>
    /// Class to interface with a Evremex Sim Pedals Racecenter.
    /// </summary>
    public class SimPedalsRacecenterController : UsbLegacyDeviceBase, IDeviceUnderTest, IFirmwareRebootable, IEvremexDevice
    {
        /// <summary>
        /// Firmware API number handed to the base constructor; ValidateFirmwareVersion requires the
        /// reported major version to equal it through _supportedFirmwareApiNumber.
        /// </summary>
        private const int SUPPORTED_FIRMWARE_API_NUMBER = 1;

        /// <summary>
        /// Source of both ActiveProfile, which incoming replies write into, and LoadedProfile,
        /// which SetLoadedProfile and SaveLoadedProfileToEeprom send to the device.
        /// </summary>
        private SimProfileController _simProfileController;

        /// <summary>
        /// These nine fields are only scratch space for ProcessPositionData, which overwrites each
        /// one on every report before copying it onto a pedal.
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
        /// *************************************
        /// Constants.
        /// *************************************
        /// </summary>


        /// <summary>
        /// DATA PACKET.
        /// </summary>
        private const ushort NO_DATA = 0;

        /// <summary>
        /// Compared with the number ValidateFirmwareVersion builds by joining major, minor and
        /// revision as four digits each, so this value stands for version 1.3.0.
        /// </summary>
        private const int MINIMAL_SUPPORTED_FIRMWARE_VERSION = 100030000;

        /// <summary>
        /// Public static device name passed to the base constructor and used through DeviceName in
        /// DeviceSpec.
        /// </summary>
        public static string DEVICE_NAME = "RaceCenter";


        /// <summary>
        /// *************************************
        /// Public properties.
        /// *************************************
        /// </summary>


        /// <summary>
        /// Sim Pedals Racecenter. Clutch pedal.
        /// </summary>
        public Pedal Clutch { get; }


        /// <summary>
        /// Sim Pedals Racecenter. Brake pedal.
        /// </summary>
        public Brake Brake { get; }


        /// <summary>
        /// Sim Pedals Racecenter. Throttle pedal.
        /// </summary>
        public Pedal Throttle { get; }


        /// <summary>
        // Calibration mode, for sending Commands.
        /// </summary>
        public ObservableValue<bool> IsCalibrating { get; } = new ObservableValue<bool>(false);


        /// <summary>
        /// *************************************
        /// Public methods.
        /// *************************************
        /// </summary>


        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="simProfileController"></param>
        public SimPedalsRacecenterController(SimProfileController simProfileController) : base (DEVICE_NAME, SUPPORTED_FIRMWARE_API_NUMBER, 16, 0, 1, 2, 3, 4)
        {
            _simProfileController = simProfileController;

            // Each shift sets a different bit, so the OR equals the sum of the powers of two; the
            // product ID works out to 4096 + 4 = 4100, the same number DeviceSpec passes as its
            // second argument.
            UsbVendorId = 1 << 13 | 1 << 12 | 1 << 7 | 1 << 5 | 1 << 4 | 1 << 2 | 1 << 1 | 1 << 0;
            UsbProductId = 1 << 12 | 1 << 2;

            // Each pedal gets its own section of the active profile and its command codes in a
            // fixed order, so that order must match the Pedal constructor's parameter list;
            // HID_CMD_REQUEST_DATA comes last for all three.
            Clutch = new Pedal("Clutch", this,
                               _simProfileController.ActiveProfile.SimPedalsRacecenter.ClutchProfile,
                                ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_DEADZONE_MAX,
                                ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_DEADZONE_MIN,
                                ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_PROFILE_0,
                                ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_PROFILE_20,
                                ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_PROFILE_40,
                                ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_PROFILE_60,
                                ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_PROFILE_80,
                                ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_PROFILE_100,
                                ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_SAVE,
                                ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_CALIB_MAX,
                                ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_CALIB_MIN,
                                ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_AXIS,
                                ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_DEADZONE_MIN_OFFSET,
                                ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_LOAD,
                                ESimPedalsRacecenterCommand.HID_CMD_REQUEST_DATA);

            // Brake takes one more command than the other pedals, HID_CMD_BRAKE_RUBBER_MAX_FORCE,
            // placed just before HID_CMD_REQUEST_DATA.
            Brake = new Brake("Brake", this,
                              _simProfileController.ActiveProfile.SimPedalsRacecenter.BrakeProfile,
                               ESimPedalsRacecenterCommand.HID_CMD_BRAKE_DEADZONE_MAX,
                               ESimPedalsRacecenterCommand.HID_CMD_BRAKE_DEADZONE_MIN,
                               ESimPedalsRacecenterCommand.HID_CMD_BRAKE_PROFILE_0,
                               ESimPedalsRacecenterCommand.HID_CMD_BRAKE_PROFILE_20,
                               ESimPedalsRacecenterCommand.HID_CMD_BRAKE_PROFILE_40,
                               ESimPedalsRacecenterCommand.HID_CMD_BRAKE_PROFILE_60,
                               ESimPedalsRacecenterCommand.HID_CMD_BRAKE_PROFILE_80,
                               ESimPedalsRacecenterCommand.HID_CMD_BRAKE_PROFILE_100,
                               ESimPedalsRacecenterCommand.HID_CMD_BRAKE_SAVE,
                               ESimPedalsRacecenterCommand.HID_CMD_BRAKE_CALIB_MAX,
                               ESimPedalsRacecenterCommand.HID_CMD_BRAKE_CALIB_MIN,
                               ESimPedalsRacecenterCommand.HID_CMD_BRAKE_AXIS,
                               ESimPedalsRacecenterCommand.HID_CMD_BRAKE_DEADZONE_MIN_OFFSET,
                               ESimPedalsRacecenterCommand.HID_CMD_BRAKE_LOAD,
                               ESimPedalsRacecenterCommand.HID_CMD_BRAKE_RUBBER_MAX_FORCE,
                               ESimPedalsRacecenterCommand.HID_CMD_REQUEST_DATA);

            Throttle = new Pedal("Throttle", this,
                                 _simProfileController.ActiveProfile.SimPedalsRacecenter.ThrottleProfile,
                                 ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_DEADZONE_MAX,
                                 ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_DEADZONE_MIN,
                                 ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_PROFILE_0,
                                 ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_PROFILE_20,
                                 ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_PROFILE_40,
                                 ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_PROFILE_60,
                                 ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_PROFILE_80,
                                 ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_PROFILE_100,
                                 ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_SAVE,
                                 ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_CALIB_MAX,
                                 ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_CALIB_MIN,
                                 ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_AXIS,
                                 ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_DEADZONE_MIN_OFFSET,
                                 ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_LOAD,
                                 ESimPedalsRacecenterCommand.HID_CMD_REQUEST_DATA);

            // These wrappers are created before the subscriptions at the end of the constructor,
            // because subscribing to DeviceStatusChanged needs the object to exist already.
            FirmwareVersionMajorNumberChanged = new EventWrapper<int>();
            FirmwareVersionMinorNumberChanged = new EventWrapper<int>();
            FirmwareVersionRevisionNumberChanged = new EventWrapper<int>();

            ProductNumberChanged = new EventWrapper<int?>();
            ProductTypeChanged = new EventWrapper<int?>();

            DeviceStatusChanged = new EventWrapper<ESimDeviceStatus>();

            // Handlers are attached last, once every pedal and wrapper exists, so a connection or
            // status event raised later finds the whole controller built.
            IsUsbDeviceConnectedHasChanged.Subscribe(b => HandleIsUsbDeviceConnectedHasChanged(b));
            DeviceStatusChanged.Subscribe(_ => HandleDeviceStatusChanged());
        }


        /// <summary>
        /// *************************************
        /// Private methods.
        /// *************************************
        /// </summary>


        /// <summary>
        /// Process positon data.
        /// </summary>
        /// <param name="report"></param>
        protected override void ProcessPositionData(ReportEventArgs report)
        {
            // Each value is a 16-bit little-endian pair: low byte first, high byte shifted up by
            // 8. For example Data[1] = 0x34 and Data[2] = 0x12 give 0x1234 = 4660. Data[0] is not
            // read, and a report shorter than 19 bytes throws when Data[18] is read.
            _throttleAdcValue = report.Data[1];
            _throttleAdcValue |= report.Data[2] << 8;
            Throttle.OutputValue = _throttleAdcValue;

            _brakeAdcValue = report.Data[3];
            _brakeAdcValue |= report.Data[4] << 8;
            Brake.OutputValue = _brakeAdcValue;

            _clutchAdcValue = report.Data[5];
            _clutchAdcValue |= report.Data[6] << 8;
            Clutch.OutputValue = _clutchAdcValue;

            // After the three output values, bytes 7 to 18 carry a deadzone value and then a raw
            // ADC value for throttle, brake and clutch in turn. This is a different order from the
            // first block, so change both sides together.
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
        /// Process a single command.
        /// </summary>
        /// <param name="report"></param>
        protected override void ProcessSingleCommand(ReportEventArgs report)
        {
            // Byte 1 selects the command; any byte value not named in the switch falls through
            // without effect, since there is no default case.
            var command = (ESimPedalsRacecenterCommand)report.Data[1];
            // Unlike position reports, command values are big-endian: Data[2] is the high byte and
            // Data[3] the low byte. For example 0x0F, 0xFF gives 4095.
            int value = report.Data[3];
            value |= report.Data[2] << 8;

            switch (command)
            {
                // Each of the eight ID replies carries two bytes of the profile GUID. The raw
                // bytes are passed on unchanged, not the combined value, so SetActiveProfileGuidId
                // can put them at their exact array positions.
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

                /********************
                 * FIRMWARE (Version line 0)
                 ********************/

                case ESimPedalsRacecenterCommand.HID_CMD_VERSION_MAJOR:

                    // These three numbers feed ValidateFirmwareVersion, which only gives a useful
                    // answer after all three replies have arrived.
                    FirmwareVersionMajorNumber = value;
                    break;

                case ESimPedalsRacecenterCommand.HID_CMD_VERSION_MINOR:

                    FirmwareVersionMinorNumber = value;
                    break;

                case ESimPedalsRacecenterCommand.HID_CMD_VERSION_REV:

                    FirmwareVersionRevisionNumber = value;
                    break;

                /********************
                 * HARDWARE
                 ********************/

                case ESimPedalsRacecenterCommand.HID_CMD_PRODUCT_NUMBER:

                    // Product number and type are also used by the DeviceSpec getter.
                    ProductNumber = value;
                    break;

                case ESimPedalsRacecenterCommand.HID_CMD_PRODUCT_TYPE:

                    ProductType = value;
                    break;

                /********************
                 * Configuration
                 ********************/

                case ESimPedalsRacecenterCommand.HID_CMD_CALIB_ENABLE:
                    // Only bit 0 is checked, so any odd value means calibrating and any even
                    // value, including 0, means not calibrating.
                    IsCalibrating.Update((value & 1) == 1);
                    break;

                case ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_CALIB_MAX:

                    // Throttle and clutch calibration limits are stored as raw ADC counts on the
                    // pedal itself, not in the profile, so they are not saved or loaded with
                    // profiles through this class.
                    Throttle.MaximumRawAdc = value;
                    break;

                case ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_CALIB_MIN:

                    Throttle.MinimumRawAdc = value;
                    break;

                case ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_DEADZONE_MIN:

                    // Profile fields hold percentages, while the device sends values that go
                    // through Converter.TwelveBitToPercentage first.
                    Throttle.ActiveProfile.DeadzoneBottomPercentage = Converter.TwelveBitToPercentage(value);
                    break;

                case ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_DEADZONE_MAX:

                    // The device reports the top deadzone as a position, and the profile stores
                    // the distance left to 100: if the converter gives 90, DeadzoneTopPercentage
                    // becomes 10.
                    Throttle.ActiveProfile.DeadzoneTopPercentage = 100 - Converter.TwelveBitToPercentage(value);
                    break;

                case ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_PROFILE_0:

                    // The six curve points (0, 20, 40, 60, 80 and 100 percent) are converted the
                    // same way as the deadzone bottom and stored one field per command.
                    Throttle.ActiveProfile.ZeroPercentage = Converter.TwelveBitToPercentage(value);
                    break;

                case ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_PROFILE_20:

                    Throttle.ActiveProfile.TwentyPercentage = Converter.TwelveBitToPercentage(value);
                    break;

                case ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_PROFILE_40:

                    Throttle.ActiveProfile.FourtyPercentage = Converter.TwelveBitToPercentage(value);
                    break;

                case ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_PROFILE_60:

                    Throttle.ActiveProfile.SixtyPercentage = Converter.TwelveBitToPercentage(value);
                    break;

                case ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_PROFILE_80:

                    Throttle.ActiveProfile.EightyPercentage = Converter.TwelveBitToPercentage(value);
                    break;

                case ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_PROFILE_100:

                    Throttle.ActiveProfile.HundredPercentage = Converter.TwelveBitToPercentage(value);
                    break;

                case ESimPedalsRacecenterCommand.HID_CMD_BRAKE_CALIB_MIN:

                    // The brake keeps only its raw ADC minimum here; its maximum is handled as a
                    // force in kilograms in the next case.
                    Brake.MinimumRawAdc = value;
                    break;

                case ESimPedalsRacecenterCommand.HID_CMD_BRAKE_CALIB_MAX:

                    // The brake maximum becomes a force in the profile, converted with the same 25
                    // factor that SendCommandBrakeDeadzoneMax uses in the other direction, so both
                    // directions must change together.
                    Brake.ActiveProfile.MaximumCalibratedForceInKilogram = Converter.TwelveBitToKiloGram((int)value, 25d);
                    break;

                case ESimPedalsRacecenterCommand.HID_CMD_BRAKE_DEADZONE_MIN:

                    Brake.ActiveProfile.DeadzoneBottomPercentage = Converter.TwelveBitToPercentage(value);
                    break;

                case ESimPedalsRacecenterCommand.HID_CMD_BRAKE_PROFILE_0:

                    Brake.ActiveProfile.ZeroPercentage = Converter.TwelveBitToPercentage(value);
                    break;

                case ESimPedalsRacecenterCommand.HID_CMD_BRAKE_PROFILE_20:

                    Brake.ActiveProfile.TwentyPercentage = Converter.TwelveBitToPercentage(value);
                    break;

                case ESimPedalsRacecenterCommand.HID_CMD_BRAKE_PROFILE_40:

                    Brake.ActiveProfile.FourtyPercentage = Converter.TwelveBitToPercentage(value);
                    break;

                case ESimPedalsRacecenterCommand.HID_CMD_BRAKE_PROFILE_60:

                    Brake.ActiveProfile.SixtyPercentage = Converter.TwelveBitToPercentage(value);
                    break;

                case ESimPedalsRacecenterCommand.HID_CMD_BRAKE_PROFILE_80:

                    Brake.ActiveProfile.EightyPercentage = Converter.TwelveBitToPercentage(value);
                    break;

                case ESimPedalsRacecenterCommand.HID_CMD_BRAKE_PROFILE_100:

                    Brake.ActiveProfile.HundredPercentage = Converter.TwelveBitToPercentage(value);
                    break;

                case ESimPedalsRacecenterCommand.HID_CMD_BRAKE_RUBBER_MAX_FORCE:

                    // A zero reply is never stored; RubberMaximumForce keeps its previous value
                    // and a value of 70 is sent to the device instead.
                    if (value == 0)
                    {
                        /// To ensure frontend reloads rubber max force value.
                        Brake.SendUsbMessageRubberMaxForce(70);
                        break;
                    }

                    // Any non-zero value, for example 55, is stored as it is with no conversion,
                    // unlike the twelve-bit fields above.
                    Brake.RubberMaximumForce = value;
                    break;

                case ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_CALIB_MAX:

                    Clutch.MaximumRawAdc = value;
                    break;

                case ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_CALIB_MIN:

                    Clutch.MinimumRawAdc = value;
                    break;

                case ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_DEADZONE_MIN:

                    Clutch.ActiveProfile.DeadzoneBottomPercentage = Converter.TwelveBitToPercentage(value);
                    break;

                case ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_DEADZONE_MAX:

                    // Same inversion as the throttle: a converted value of 85 stores a top
                    // deadzone of 15.
                    Clutch.ActiveProfile.DeadzoneTopPercentage = 100 - Converter.TwelveBitToPercentage(value);
                    break;

                case ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_PROFILE_0:

                    Clutch.ActiveProfile.ZeroPercentage = Converter.TwelveBitToPercentage(value);
                    break;

                case ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_PROFILE_20:

                    Clutch.ActiveProfile.TwentyPercentage = Converter.TwelveBitToPercentage(value);
                    break;

                case ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_PROFILE_40:

                    Clutch.ActiveProfile.FourtyPercentage = Converter.TwelveBitToPercentage(value);
                    break;

                case ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_PROFILE_60:

                    Clutch.ActiveProfile.SixtyPercentage = Converter.TwelveBitToPercentage(value);
                    break;

                case ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_PROFILE_80:

                    Clutch.ActiveProfile.EightyPercentage = Converter.TwelveBitToPercentage(value);
                    break;

                case ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_PROFILE_100:

                    Clutch.ActiveProfile.HundredPercentage = Converter.TwelveBitToPercentage(value);
                    break;

                /********************
                 * Unused commands.
                 ********************/
                case ESimPedalsRacecenterCommand.HID_CMD_DEVICE_SETTINGS_SAVE:
                // Listing these commands with no action makes it explicit that they are received
                // and ignored on purpose, including the brake's top deadzone, whose upper limit
                // comes only through HID_CMD_BRAKE_CALIB_MAX.
                case ESimPedalsRacecenterCommand.HID_CMD_DEVICE_SETTINGS_LOAD:
                case ESimPedalsRacecenterCommand.HID_CMD_EMPTY:
                case ESimPedalsRacecenterCommand.HID_CMD_REQUEST_DATA:
                case ESimPedalsRacecenterCommand.HID_CMD_CALIB_ADC:
                case ESimPedalsRacecenterCommand.HID_CMD_START_BOOTLOADER:
                case ESimPedalsRacecenterCommand.HID_CMD_UNDEFINED_20:
                case ESimPedalsRacecenterCommand.HID_CMD_UNDEFINED_21:
                case ESimPedalsRacecenterCommand.HID_CMD_UNDEFINED_22:
                case ESimPedalsRacecenterCommand.HID_CMD_UNDEFINED_23:
                case ESimPedalsRacecenterCommand.HID_CMD_UNDEFINED_24:
                case ESimPedalsRacecenterCommand.HID_CMD_UNDEFINED_25:
                case ESimPedalsRacecenterCommand.HID_CMD_UNDEFINED_26:
                case ESimPedalsRacecenterCommand.HID_CMD_UNDEFINED_27:
                case ESimPedalsRacecenterCommand.HID_CMD_UNDEFINED_28:
                case ESimPedalsRacecenterCommand.HID_CMD_UNDEFINED_29:
                case ESimPedalsRacecenterCommand.HID_CMD_UNDEFINED_30:
                case ESimPedalsRacecenterCommand.HID_CMD_UNDEFINED_31:
                case ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_SAVE:
                case ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_AXIS:
                case ESimPedalsRacecenterCommand.HID_CMD_THROTTLE_DEADZONE_MIN_OFFSET:
                case ESimPedalsRacecenterCommand.HID_CMD_BRAKE_AXIS:
                case ESimPedalsRacecenterCommand.HID_CMD_BRAKE_DEADZONE_MIN_OFFSET:
                case ESimPedalsRacecenterCommand.HID_CMD_BRAKE_DEADZONE_MAX:
                case ESimPedalsRacecenterCommand.HID_CMD_BRAKE_LOAD:
                case ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_AXIS:
                case ESimPedalsRacecenterCommand.HID_CMD_CLUTCH_DEADZONE_MIN_OFFSET:

                    /// NOTE. These steps are for readability and documentation purposes.
                    break;
            }
        }


        /// <summary>
        /// Request device settings for my active profile.
        /// </summary>
        protected override void RequestSettings()
        {
            // The GUID request goes out before the pedal requests; every reply arrives later
            // through ProcessSingleCommand and updates the active profile, so nothing is filled in
            // when this method returns.
            SendCommandRequestProfileId();
            Clutch.SendUsbMessageRequestSettings();
            Brake.SendUsbMessageRequestSettings();
            Throttle.SendUsbMessageRequestSettings();
        }


        /// <summary>
        /// Set device settings with my loaded profile.
        /// </summary>
        public void SetLoadedProfile()
        {
            // Reads LoadedProfile, not ActiveProfile: the profile chosen in the app is pushed to
            // the device, and the active profile only changes once the device reports values back.
            SendCommandSetProfileId(_simProfileController.LoadedProfile.Id);

            Clutch.SetLoadedProfile(_simProfileController.LoadedProfile.SimPedalsRacecenter.ClutchProfile);
            Brake.SetLoadedProfile(_simProfileController.LoadedProfile.SimPedalsRacecenter.BrakeProfile);
            Throttle.SetLoadedProfile(_simProfileController.LoadedProfile.SimPedalsRacecenter.ThrottleProfile);
        }


        /// <summary>
        /// Save loaded profile to eeprom.
        /// </summary>
        public void SaveLoadedProfileToEeprom()
        {
            // Sends the GUID and each pedal's profile first, then one device-wide save as the last
            // step, so the save covers everything sent before it.
            SendCommandSetProfileId(_simProfileController.LoadedProfile.Id);

            Clutch.SaveProfileToEeprom(_simProfileController.LoadedProfile.SimPedalsRacecenter.ClutchProfile);
            Brake.SaveProfileToEeprom(_simProfileController.LoadedProfile.SimPedalsRacecenter.BrakeProfile);
            Throttle.SaveProfileToEeprom(_simProfileController.LoadedProfile.SimPedalsRacecenter.ThrottleProfile);

            // NO_DATA fills the value field for commands that need no payload.
            SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_DEVICE_SETTINGS_SAVE, NO_DATA);
        }


        /// <summary>
        /// Send the command to request the Profile Id (16 bytes) stored in eeprom.
        /// </summary>
        public void SendCommandRequestProfileId()
        {
            /// NOTE. We request the 16 bytes in eight messages (2 bytes per message) for simplicity.
            SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_REQUEST_DATA, (int)ESimPedalsRacecenterCommand.HID_CMD_ID_0);
            // Each request names the ID command it wants back. The replies come in as HID_CMD_ID_0
            // to HID_CMD_ID_7 and each fills in two bytes of the active profile's GUID.
            SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_REQUEST_DATA, (int)ESimPedalsRacecenterCommand.HID_CMD_ID_1);
            SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_REQUEST_DATA, (int)ESimPedalsRacecenterCommand.HID_CMD_ID_2);
            SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_REQUEST_DATA, (int)ESimPedalsRacecenterCommand.HID_CMD_ID_3);
            SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_REQUEST_DATA, (int)ESimPedalsRacecenterCommand.HID_CMD_ID_4);
            SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_REQUEST_DATA, (int)ESimPedalsRacecenterCommand.HID_CMD_ID_5);
            SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_REQUEST_DATA, (int)ESimPedalsRacecenterCommand.HID_CMD_ID_6);
            SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_REQUEST_DATA, (int)ESimPedalsRacecenterCommand.HID_CMD_ID_7);
        }


        /// <summary>
        /// Send command to set Profile Id in eeprom.
        /// </summary>
        /// <param name="profileId"></param>
        public void SendCommandSetProfileId(Guid profileId)
        {
            /// NOTE. We send the 16 bytes in eight messages (2 bytes per message) for simplicity.
            Byte[] profileIdAsByteArray = profileId.ToByteArray();

            // One pass per GUID message: pass i packs array bytes 2i (high) and 2i+1 (low) into
            // one value. For i = 3 that is bytes 6 and 7, sent with command HID_CMD_ID_0 + 3,
            // which depends on the eight ID commands having consecutive numbers.
            for (int i = 0; i <= (int)EActiveProfileGuidIdMessageIndex.Seven; i++)
            {
                // The high byte comes first here, matching SetActiveProfileGuidId, which writes
                // the reply's msb to index 2i. Both sides use Guid.ToByteArray and the Guid
                // byte-array constructor, so the GUID's internal byte order is the same in both
                // directions.
                var idMessage = profileIdAsByteArray[i * 2] << 8;
                idMessage |= profileIdAsByteArray[(i * 2) + 1];

                SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_ID_0 + i, idMessage);
            }
        }


        /// <summary>
        /// Send calibration mode on.
        /// To be used when frontend takes control to handle ADC directly to determine deadzone max values.
        /// </summary>
        public void CalibrationModeOn()
        {
            // IsCalibrating changes right away instead of waiting for the device, and a later
            // HID_CMD_CALIB_ENABLE reply can still overwrite it.
            SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_CALIB_ENABLE, 1);
            IsCalibrating.Update(true);
        }


        /// <summary>
        /// Send calibration mode off.
        /// To be used when frontend takes control to handle ADC directly to determine deadzone max values.
        /// </summary>
        public void CalibrationModeOff()
        {
            SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_CALIB_ENABLE, 0);
            IsCalibrating.Update(false);
        }


        /// <summary>
        /// Send command start bootloader: HID_CMD_START_BOOTLOADER 19.
        /// </summary>
        public void SendCommandStartBootloader()
        {
            // Called by RebootIntoBootloader; the zero is only a payload placeholder.
            SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_START_BOOTLOADER, 0);
        }


        /// <summary>
        /// Set active profile guid id.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="msb"></param>
        /// <param name="lsb"></param>
        private void SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex index, byte msb, byte lsb)
        {
            // Read-modify-write: the current GUID is turned into bytes, two are replaced and a new
            // Guid is stored. Until all eight replies have arrived, the profile ID is a mix of old
            // and new bytes.
            Byte[] profileIdAsByteArray = _simProfileController.ActiveProfile.SimPedalsRacecenter.ProfileId.ToByteArray();
            profileIdAsByteArray[((int)index * 2)] = msb;
            profileIdAsByteArray[((int)index * 2) + 1] = lsb;
            _simProfileController.ActiveProfile.SimPedalsRacecenter.ProfileId = new Guid(profileIdAsByteArray);
        }


        /// <summary>
        /// Valid only if the major number equals the supported API number and the joined number is
        /// at least the minimum. For example 1.3.0 formats as "000100030000", parses to 100030000,
        /// meets the minimum and returns true; 1.2.9 gives 100020009 and returns false.
        /// </summary>
        protected override bool ValidateFirmwareVersion()
        {
            // Any part with more than four digits makes the joined string longer. If it no longer
            // fits an int, or a negative part puts a minus sign in the middle, TryParse fails and
            // the method returns false.
            if (FirmwareVersionMajorNumber == _supportedFirmwareApiNumber &&
                Int32.TryParse(String.Format("{0:D4}{1:D4}{2:D4}" , FirmwareVersionMajorNumber, FirmwareVersionMinorNumber, FirmwareVersionRevisionNumber), out int firmwareVersion) &&
                firmwareVersion >= MINIMAL_SUPPORTED_FIRMWARE_VERSION)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// *************************************
        /// IEvremexDevice Interface
        /// *************************************
        /// </summary>

        /// <summary>
        /// Get device spec
        /// </summary>
        public override DeviceSpec DeviceSpec
        {
            get
            {
                // 4100 is the same value as UsbProductId set in the constructor.
                return DeviceSpec.EvremexLegacy(DeviceName, 4100, ProductNumber, ProductType);
            }
        }

        /// <summary>
        /// Get my profile.
        /// </summary>
        /// <param name="simProfile"></param>
        public override object GetMyProfile(SimProfile simProfile)
        {
            // These three overrides let generic profile code reach this device's section of a
            // SimProfile without knowing its type.
            return simProfile.SimPedalsRacecenter;
        }

        /// <summary>
        /// Get my profile id.
        /// </summary>
        /// <param name="simProfile"></param>
        public override Guid GetMyProfileId(SimProfile simProfile)
        {
            return simProfile.SimPedalsRacecenter.ProfileId;
        }

        /// <summary>
        /// Update my profile.
        /// </summary>
        /// <param name="simProfileTarget"></param>
        /// <param name="simProfileSource"></param>
        public override void UpdateMyProfile(SimProfile simProfileTarget, SimProfile simProfileSource)
        {
            // Only this device's section is replaced; other devices' sections in the target are
            // left as they are.
            simProfileTarget.SimPedalsRacecenter = simProfileSource.SimPedalsRacecenter;
        }

        /// <summary>
        /// Reset to default settings.
        /// </summary>
        public override void ResetToDefaultSettings()
        {
            // Only sends requests: the profile is updated once the device reports the new values
            // through ProcessSingleCommand.
            Throttle.SendUsbMessageSetDefaultSettings();
            Brake.SendUsbMessageSetDefaultSettings();
            Clutch.SendUsbMessageSetDefaultSettings();
        }

        /// <summary>
        /// Save profile to eeprom.
        /// </summary>
        /// <param name="simProfile"></param>
        public override void SaveProfileToEeprom(SimProfile simProfile)
        {
            // Same sequence as SaveLoadedProfileToEeprom, but it uses the ProfileId stored in the
            // given profile rather than a loaded profile's Id, and ends with the device-wide save.
            SendCommandSetProfileId(simProfile.SimPedalsRacecenter.ProfileId);
            Clutch.SaveProfileToEeprom(simProfile.SimPedalsRacecenter.ClutchProfile);
            Brake.SaveProfileToEeprom(simProfile.SimPedalsRacecenter.BrakeProfile);
            Throttle.SaveProfileToEeprom(simProfile.SimPedalsRacecenter.ThrottleProfile);

            SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_DEVICE_SETTINGS_SAVE, NO_DATA);
        }


        /// <summary>
        /// *************************************
        /// IDeviceUnderTest Interface
        /// *************************************
        /// </summary>
        int? IDeviceUnderTest.ThrottleAdcOutputValue
        {            
            // Implemented explicitly, so these members are only reachable through an
            // IDeviceUnderTest reference; each one reads the pedal or active profile value last
            // set by an incoming report.
            get { return Throttle.OutputValue; }
        }

        int IDeviceUnderTest.BrakeAdcOutputValue
        {
            // The brake value is a non-nullable int, while the throttle and clutch values are
            // nullable.
            get { return Brake.OutputValue; }
        }

        int? IDeviceUnderTest.ClutchAdcOutputValue
        {
            get { return Clutch.OutputValue; }
        }

        int? IDeviceUnderTest.ClutchDeadZoneTopPercentage
        {
            get { return Clutch.ActiveProfile.DeadzoneTopPercentage; }
        }

        double IDeviceUnderTest.BrakeForceInKilogram
        {
            // Returns the force in kilograms last decoded from HID_CMD_BRAKE_CALIB_MAX, not a live
            // reading.
            get { return Brake.ActiveProfile.MaximumCalibratedForceInKilogram; }
        }

        int? IDeviceUnderTest.ThrottleDeadzoneTopPercentage
        {
            get { return Throttle.ActiveProfile.DeadzoneTopPercentage; }
        }

        int? IDeviceUnderTest.ClutchDeadzoneBottomPercentage
        {
            get { return Clutch.ActiveProfile.DeadzoneBottomPercentage; }
        }

        int? IDeviceUnderTest.BrakeDeadzoneBottemPercentage
        {
            get { return Brake.ActiveProfile.DeadzoneBottomPercentage; }
        }

        int? IDeviceUnderTest.ThrottleDeadzoneBottemPercentage
        {
            get { return Throttle.ActiveProfile.DeadzoneBottomPercentage; }
        }

        void IDeviceUnderTest.SendCommandCalibrate()
        {
            // Unlike CalibrationModeOn, this does not update IsCalibrating locally; the flag
            // changes only if the device answers with HID_CMD_CALIB_ENABLE.
            SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_CALIB_ENABLE, 1);
        }

        void IDeviceUnderTest.SendCommandCalibrateAdc()
        {            
            // Sends a fixed data value with the ADC calibration command, which
            // ProcessSingleCommand ignores if the device echoes it.
            SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_CALIB_ADC, 0xBEEF);
        }

        void IDeviceUnderTest.SendCommandClutchDeadzoneMax(int value)
        {
            Clutch.SendUsbMessageDeadzoneTop(value);
        }

        void IDeviceUnderTest.SendCommandBrakeDeadzoneMax(int value)
        {
            // For the brake, a "deadzone max" is a force in kilograms converted to twelve bits
            // with the 25 factor and sent as the maximum calibration value, the reverse of the
            // HID_CMD_BRAKE_CALIB_MAX decoding.
            Brake.SendUsbMessageMaxCalibrationValue(Converter.KiloGramToTwelveBit(value, 25));
        }

        void IDeviceUnderTest.SendCommandThrottleDeadzoneMax(int value)
        {
            Throttle.SendUsbMessageDeadzoneTop(value);
        }

        void IDeviceUnderTest.SendCommandClutchDeadzoneMin(int value)
        {
            Clutch.SendUsbMessageDeadzoneBottom(value);
        }

        void IDeviceUnderTest.SendCommandBrakeDeadzoneMin(int value)
        {
            Brake.SendUsbMessageDeadzoneBottom(value);
        }

        void IDeviceUnderTest.SendCommandThrottleDeadzoneMin(int value)
        {
            Throttle.SendUsbMessageDeadzoneBottom(value);
        }

        void IDeviceUnderTest.SendCommandThrottleSave()
        {
            Throttle.SendUsbMessageSaveSettingsToEeprom();
        }

        void IDeviceUnderTest.SendCommandBrakeSave()
        {
            Brake.SendUsbMessageSaveSettingsToEeprom();
        }

        void IDeviceUnderTest.SendCommandClutchSave()
        {
            Clutch.SendUsbMessageSaveSettingsToEeprom();
        }

        void IDeviceUnderTest.SendCommandThrottleLoad()
        {
            Throttle.SendUsbMessageLoadSettingsFromEeprom();
        }

        void IDeviceUnderTest.SendCommandBrakeLoad()
        {
            Brake.SendUsbMessageLoadSettingsFromEeprom();
        }

        void IDeviceUnderTest.SendCommandClutchLoad()
        {
            Clutch.SendUsbMessageLoadSettingsFromEeprom();
        }

        void IDeviceUnderTest.SendCommandRequestFirmwareVersion()
        {
            // Three separate requests; FirmwareVersionMajorNumber, MinorNumber and RevisionNumber
            // are each set when their own reply arrives.
            SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_REQUEST_DATA, (int)ESimPedalsRacecenterCommand.HID_CMD_VERSION_MAJOR);
            SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_REQUEST_DATA, (int)ESimPedalsRacecenterCommand.HID_CMD_VERSION_MINOR);
            SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_REQUEST_DATA, (int)ESimPedalsRacecenterCommand.HID_CMD_VERSION_REV);
        }

        void IDeviceUnderTest.SendCommandThrottleRequestSettings()
        {
            Throttle.SendUsbMessageRequestSettings();
        }

        void IDeviceUnderTest.SendCommandBrakeRequestSettings()
        {
            Brake.SendUsbMessageRequestSettings();
        }

        void IDeviceUnderTest.SendCommandClutchRequestSettings()
        {
            Clutch.SendUsbMessageRequestSettings();
        }

        void IDeviceUnderTest.SendCommandClutchSetDefaultSettings()
        {
            Clutch.SendUsbMessageSetDefaultSettings();
        }

        void IDeviceUnderTest.SendCommandBrakeSetDefaultSettings()
        {
            Brake.SendUsbMessageSetDefaultSettings();
        }

        void IDeviceUnderTest.SendCommandThrottleSetDefaultSettings()
        {
            Throttle.SendUsbMessageSetDefaultSettings();
        }

        public void RebootIntoBootloader()
        {
            // Satisfies IFirmwareRebootable by sending the start-bootloader command.
            SendCommandStartBootloader();
        }
    }
}
