/*
 * Drives a three-pedal USB HID device (throttle, brake and clutch) on top of UsbLegacyDeviceBase.
 * Outgoing settings go through the Pedal and Brake objects or through direct SendCommand calls,
 * and incoming reports come back through the two overridden handlers. ProcessPositionData decodes
 * live axis readings into each pedal, while ProcessSingleCommand decodes one command/value reply
 * into firmware info, pedal calibration or the active profile held by the SimProfileController.
 * The profile GUID travels as eight two-byte messages: SendCommandSetProfileId writes them and
 * SetActiveProfileGuidId reassembles them in the same byte order. An explicit IDeviceUnderTest
 * implementation exposes the same pedals and raw commands to a test harness.
 */
using System;
using LibEvremex.Enum;
using LibEvremex.Framework;
using LibEvremex.Sim_Pedals_Ultimate.Enum;
using LibEvremex.Interface;
using LibEvremex.Model;
using USBInterface;

namespace LibEvremex.Sim_Pedals_Ultimate
{
    public class SimPedalsUltimateController : UsbLegacyDeviceBase, IDeviceUnderTest
    {
        /// <summary>
        /// Handed to the base constructor together with DEVICE_NAME; nothing else in this class
        /// reads it.
        /// </summary>
        private const int SUPPORTED_FIRMWARE_API_NUMBER = 1;
        public static string DEVICE_NAME = "Ultimate+";

        //---------------------------------------------------
        #region Private fields

        private SimProfileController _simProfileController;

        /// <summary>
        /// Last decoded 16-bit readings from the position report. Each one is overwritten on every
        /// report and immediately copied into the matching pedal, so these fields only mirror pedal
        /// state.
        /// </summary>
        private int _throttleAdcValue = 0;   // received from hardware
        private int _brakeAdcValue = 0;
        private int _clutchAdcValue = 0;
        /// <summary>
        /// Deadzone-processed and raw readings for each pedal, decoded from bytes 7 to 18 of the
        /// same position report as the outputs.
        /// </summary>
        private int _throttleDeadzoneValue = 0;   // received from hardware
        private int _throttleRawValue = 0;
        private int _brakeDeadzoneValue = 0;
        private int _brakeRawValue = 0;
        private int _clutchDeadzoneValue = 0;
        private int _clutchRawValue = 0;


        /// <summary>
        /// Created once in the constructor and never replaced. Each is bound to the sub-profile of
        /// whichever profile was active at construction time.
        /// </summary>
        public Pedal Clutch { get; }
        public Brake Brake { get; }
        public Pedal Throttle { get; }

        /// <summary>
        /// Starts false and is changed only by CalibrationModeOn and CalibrationModeOff, and only
        /// after the status change succeeds. The test-interface SendCommandCalibrate does not touch
        /// it.
        /// </summary>
        public ObservableValue<bool> IsCalibrating { get; } = new ObservableValue<bool>(false);

        /// <summary>
        /// Rebuilt on every read, so it reflects the ProductNumber and ProductType most recently
        /// stored by ProcessSingleCommand.
        /// </summary>
        public override DeviceSpec DeviceSpec => DeviceSpec.EvremexLegacy(DeviceName, (int)EProductId.UltimatePlus, ProductNumber, ProductType);



        #endregion

        // Constructor
        //---------------------------------------------------
        public SimPedalsUltimateController(SimProfileController simProfileController)
            : this(simProfileController, 0x30B7, (int)EProductId.UltimatePlus)
        {
        }

        /// <summary>
        /// Main constructor; the other overload delegates here with default ids. Order matters: the
        /// pedals read _simProfileController.ActiveProfile, so the field must be set first, and the
        /// event wrappers must exist before the subscriptions at the end.
        /// </summary>
        public SimPedalsUltimateController(SimProfileController simProfileController, int usbVendorId, int usbProductId) : base(DEVICE_NAME, SUPPORTED_FIRMWARE_API_NUMBER, 16, 0, 1, 2, 3, 4)
        {
            // Set input variables
            _simProfileController = simProfileController;

            // Stored on the base-class properties, replacing whatever defaults the caller passed
            // through the other constructor.
            this.UsbVendorId = usbVendorId;
            this.UsbProductId = usbProductId;

            // Each Pedal receives its name, this controller, its profile section and every command
            // code it uses. HID_CMD_REQUEST_DATA is shared by all three pedals.
            this.Clutch = new Pedal(
                "Clutch",
                this,
                _simProfileController.ActiveProfile.SimPedalsUltimate.ClutchProfile,
                ESimPedalsUltimateCommand.HID_CMD_CLUTCH_DEADZONE_MAX,
                ESimPedalsUltimateCommand.HID_CMD_CLUTCH_DEADZONE_MIN,
                ESimPedalsUltimateCommand.HID_CMD_CLUTCH_PROFILE_0,
                ESimPedalsUltimateCommand.HID_CMD_CLUTCH_PROFILE_20,
                ESimPedalsUltimateCommand.HID_CMD_CLUTCH_PROFILE_40,
                ESimPedalsUltimateCommand.HID_CMD_CLUTCH_PROFILE_60,
                ESimPedalsUltimateCommand.HID_CMD_CLUTCH_PROFILE_80,
                ESimPedalsUltimateCommand.HID_CMD_CLUTCH_PROFILE_100,
                ESimPedalsUltimateCommand.HID_CMD_CLUTCH_SAVE,
                ESimPedalsUltimateCommand.HID_CMD_CLUTCH_CALIB_MAX,
                ESimPedalsUltimateCommand.HID_CMD_CLUTCH_CALIB_MIN,
                ESimPedalsUltimateCommand.HID_CMD_CLUTCH_AXIS,
                ESimPedalsUltimateCommand.HID_CMD_CLUTCH_DEADZONE_MIN_OFFSET,
                ESimPedalsUltimateCommand.HID_CMD_CLUTCH_LOAD,
                ESimPedalsUltimateCommand.HID_CMD_REQUEST_DATA);

            // Brake takes one extra command, RUBBER_MAX_FORCE; ProcessSingleCommand stores its
            // reply in Brake.RubberMaximumForce.
            this.Brake = new Brake(
                "Brake",
                this,
                _simProfileController.ActiveProfile.SimPedalsUltimate.BrakeProfile,
                ESimPedalsUltimateCommand.HID_CMD_BRAKE_DEADZONE_MAX,
                ESimPedalsUltimateCommand.HID_CMD_BRAKE_DEADZONE_MIN,
                ESimPedalsUltimateCommand.HID_CMD_BRAKE_PROFILE_0,
                ESimPedalsUltimateCommand.HID_CMD_BRAKE_PROFILE_20,
                ESimPedalsUltimateCommand.HID_CMD_BRAKE_PROFILE_40,
                ESimPedalsUltimateCommand.HID_CMD_BRAKE_PROFILE_60,
                ESimPedalsUltimateCommand.HID_CMD_BRAKE_PROFILE_80,
                ESimPedalsUltimateCommand.HID_CMD_BRAKE_PROFILE_100,
                ESimPedalsUltimateCommand.HID_CMD_BRAKE_SAVE,
                ESimPedalsUltimateCommand.HID_CMD_BRAKE_CALIB_MAX,
                ESimPedalsUltimateCommand.HID_CMD_BRAKE_CALIB_MIN,
                ESimPedalsUltimateCommand.HID_CMD_BRAKE_AXIS,
                ESimPedalsUltimateCommand.HID_CMD_BRAKE_DEADZONE_MIN_OFFSET,
                ESimPedalsUltimateCommand.HID_CMD_BRAKE_LOAD,
                ESimPedalsUltimateCommand.HID_CMD_BRAKE_RUBBER_MAX_FORCE,
                ESimPedalsUltimateCommand.HID_CMD_REQUEST_DATA);

            this.Throttle = new Pedal(
                "Throttle",
                this,
                _simProfileController.ActiveProfile.SimPedalsUltimate.ThrottleProfile,
                ESimPedalsUltimateCommand.HID_CMD_THROTTLE_DEADZONE_MAX,
                ESimPedalsUltimateCommand.HID_CMD_THROTTLE_DEADZONE_MIN,
                ESimPedalsUltimateCommand.HID_CMD_THROTTLE_PROFILE_0,
                ESimPedalsUltimateCommand.HID_CMD_THROTTLE_PROFILE_20,
                ESimPedalsUltimateCommand.HID_CMD_THROTTLE_PROFILE_40,
                ESimPedalsUltimateCommand.HID_CMD_THROTTLE_PROFILE_60,
                ESimPedalsUltimateCommand.HID_CMD_THROTTLE_PROFILE_80,
                ESimPedalsUltimateCommand.HID_CMD_THROTTLE_PROFILE_100,
                ESimPedalsUltimateCommand.HID_CMD_THROTTLE_SAVE,
                ESimPedalsUltimateCommand.HID_CMD_THROTTLE_CALIB_MAX,
                ESimPedalsUltimateCommand.HID_CMD_THROTTLE_CALIB_MIN,
                ESimPedalsUltimateCommand.HID_CMD_THROTTLE_AXIS,
                ESimPedalsUltimateCommand.HID_CMD_THROTTLE_DEADZONE_MIN_OFFSET,
                ESimPedalsUltimateCommand.HID_CMD_THROTTLE_LOAD,
                ESimPedalsUltimateCommand.HID_CMD_REQUEST_DATA);

            // The event wrappers are assigned here, and DeviceStatusChanged must exist before it
            // is subscribed below.
            this.FirmwareVersionMajorNumberChanged = new EventWrapper<int>();
            this.FirmwareVersionMinorNumberChanged = new EventWrapper<int>();
            this.FirmwareVersionRevisionNumberChanged = new EventWrapper<int>();
            this.ProductNumberChanged = new EventWrapper<int?>();
            this.ProductTypeChanged = new EventWrapper<int?>();
            this.DeviceStatusChanged = new EventWrapper<ESimDeviceStatus>();

            // subscribe interal events
            this.IsUsbDeviceConnectedHasChanged.Subscribe(b => HandleIsUsbDeviceConnectedHasChanged(b));
            // Every status change runs HandleDeviceStatusChanged, whatever the new value is.
            this.DeviceStatusChanged.Subscribe(_ => HandleDeviceStatusChanged());
        }

        //---------------------------------------------------
        #region Private methods

        protected override void ProcessPositionData(ReportEventArgs report)
        {
            // Convert index (0,1) to Value
            _throttleAdcValue = report.Data[1];
            // Position values are little-endian, with the low byte first. Example: Data[1]=0x34
            // and Data[2]=0x12 give 0x34 | 0x1200 = 0x1234 = 4660. Data[0] is not read here.
            _throttleAdcValue |= (report.Data[2] << 8);
            this.Throttle.OutputValue = _throttleAdcValue;

            _brakeAdcValue = report.Data[3];
            _brakeAdcValue |= (report.Data[4] << 8);
            this.Brake.OutputValue = _brakeAdcValue;

            _clutchAdcValue = report.Data[5];
            _clutchAdcValue |= (report.Data[6] << 8);
            this.Clutch.OutputValue = _clutchAdcValue;

            // Layout after the three outputs (bytes 1 to 6) is a deadzone pair and then a raw pair
            // for throttle, brake and clutch in turn, ending at byte 18. A shorter report fails on
            // indexing.
            _throttleDeadzoneValue = report.Data[7];
            _throttleDeadzoneValue |= (report.Data[8] << 8);
            this.Throttle.DeadzoneOutputValue = _throttleDeadzoneValue;

            _throttleRawValue = report.Data[9];
            _throttleRawValue |= (report.Data[10] << 8);
            this.Throttle.RawAdcOutputValue = _throttleRawValue;

            _brakeDeadzoneValue = report.Data[11];
            _brakeDeadzoneValue |= (report.Data[12] << 8);
            this.Brake.DeadzoneOutputValue = _brakeDeadzoneValue;

            _brakeRawValue = report.Data[13];
            _brakeRawValue |= (report.Data[14] << 8);
            this.Brake.RawAdcOutputValue = _brakeRawValue;

            _clutchDeadzoneValue = report.Data[15];
            _clutchDeadzoneValue |= (report.Data[16] << 8);
            this.Clutch.DeadzoneOutputValue = _clutchDeadzoneValue;

            _clutchRawValue = report.Data[17];
            _clutchRawValue |= (report.Data[18] << 8);
            this.Clutch.RawAdcOutputValue = _clutchRawValue;
        }


        /// <summary>
        /// Reads the command id from byte 1 and a 16-bit value from bytes 2 and 3. Commands with no
        /// case in the switch are dropped silently.
        /// </summary>
        protected override void ProcessSingleCommand(ReportEventArgs report)
        {
            ESimPedalsUltimateCommand command = (ESimPedalsUltimateCommand)report.Data[1];

            // Unlike position data, single-command values are big-endian, with byte 2 as the high
            // byte. Example: Data[2]=0x0F and Data[3]=0xFF give 0x0F00 | 0xFF = 4095.
            int value = report.Data[3];
            value |= report.Data[2] << 8;

            switch (command)
            {
                // Active profile
                case ESimPedalsUltimateCommand.HID_CMD_ID_0:
                    // Profile-id replies pass the two raw bytes instead of value. Each of the
                    // eight messages fills one two-byte slot of the active profile GUID, so the id
                    // is only fully updated after all eight have arrived.
                    SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Zero, report.Data[2], report.Data[3]);
                    break;
                case ESimPedalsUltimateCommand.HID_CMD_ID_1:
                    SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.One, report.Data[2], report.Data[3]);
                    break;
                case ESimPedalsUltimateCommand.HID_CMD_ID_2:
                    SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Two, report.Data[2], report.Data[3]);
                    break;
                case ESimPedalsUltimateCommand.HID_CMD_ID_3:
                    SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Three, report.Data[2], report.Data[3]);
                    break;
                case ESimPedalsUltimateCommand.HID_CMD_ID_4:
                    SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Four, report.Data[2], report.Data[3]);
                    break;
                case ESimPedalsUltimateCommand.HID_CMD_ID_5:
                    SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Five, report.Data[2], report.Data[3]);
                    break;
                case ESimPedalsUltimateCommand.HID_CMD_ID_6:
                    SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Six, report.Data[2], report.Data[3]);
                    break;
                case ESimPedalsUltimateCommand.HID_CMD_ID_7:
                    SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Seven, report.Data[2], report.Data[3]);
                    break;


                // Version
                case ESimPedalsUltimateCommand.HID_CMD_VERSION_MAJOR:
                    // Version parts arrive as separate messages, in whatever order the device
                    // answers the three requests.
                    this.FirmwareVersionMajorNumber = value;
                    break;
                case ESimPedalsUltimateCommand.HID_CMD_VERSION_MINOR:
                    this.FirmwareVersionMinorNumber = value;
                    break;
                case ESimPedalsUltimateCommand.HID_CMD_VERSION_REV:
                    this.FirmwareVersionRevisionNumber = value;
                    break;

                case ESimPedalsUltimateCommand.HID_CMD_PRODUCT_NUMBER:
                    this.ProductNumber = value;
                    break;
                case ESimPedalsUltimateCommand.HID_CMD_PRODUCT_TYPE:
                    this.ProductType = value;
                    break;


                case ESimPedalsUltimateCommand.HID_CMD_THROTTLE_CALIB_MAX:
                    // Calibration limits are kept as raw ADC counts on the pedal object, not in
                    // the profile.
                    this.Throttle.MaximumRawAdc = value;
                    break;
                case ESimPedalsUltimateCommand.HID_CMD_THROTTLE_CALIB_MIN:
                    this.Throttle.MinimumRawAdc = value;
                    break;
                case ESimPedalsUltimateCommand.HID_CMD_THROTTLE_DEADZONE_MIN:
                    // Profile values arrive as 12-bit numbers and are stored as percentages
                    // through Converter.
                    this.Throttle.ActiveProfile.DeadzoneBottomPercentage = Converter.TwelveBitToPercentage(value);
                    break;
                case ESimPedalsUltimateCommand.HID_CMD_THROTTLE_DEADZONE_MAX:
                    // The top deadzone is reported as a position, so it is flipped to a distance
                    // from the top. For example, a converted 95 is stored as 5.
                    this.Throttle.ActiveProfile.DeadzoneTopPercentage = 100 - Converter.TwelveBitToPercentage(value);
                    break;
                case ESimPedalsUltimateCommand.HID_CMD_THROTTLE_PROFILE_0:
                    this.Throttle.ActiveProfile.ZeroPercentage = Converter.TwelveBitToPercentage(value);
                    break;
                case ESimPedalsUltimateCommand.HID_CMD_THROTTLE_PROFILE_20:
                    this.Throttle.ActiveProfile.TwentyPercentage = Converter.TwelveBitToPercentage(value);
                    break;
                case ESimPedalsUltimateCommand.HID_CMD_THROTTLE_PROFILE_40:
                    this.Throttle.ActiveProfile.FourtyPercentage = Converter.TwelveBitToPercentage(value);
                    break;
                case ESimPedalsUltimateCommand.HID_CMD_THROTTLE_PROFILE_60:
                    this.Throttle.ActiveProfile.SixtyPercentage = Converter.TwelveBitToPercentage(value);
                    break;
                case ESimPedalsUltimateCommand.HID_CMD_THROTTLE_PROFILE_80:
                    this.Throttle.ActiveProfile.EightyPercentage = Converter.TwelveBitToPercentage(value);
                    break;
                case ESimPedalsUltimateCommand.HID_CMD_THROTTLE_PROFILE_100:
                    this.Throttle.ActiveProfile.HundredPercentage = Converter.TwelveBitToPercentage(value);
                    break;


                // Brake calibration differs from the other pedals: the minimum stays a raw count,
                // while the maximum is converted to kilograms with a factor of 25 and stored in
                // the profile. The switch has no BRAKE_DEADZONE_MAX case, so that reply is
                // dropped.
                case ESimPedalsUltimateCommand.HID_CMD_BRAKE_CALIB_MIN:
                    this.Brake.MinimumRawAdc = value;
                    break;
                case ESimPedalsUltimateCommand.HID_CMD_BRAKE_CALIB_MAX:
                    // The same factor of 25 appears in KiloGramToTwelveBit for the outgoing brake
                    // maximum in the test interface, so both directions use one scale.
                    this.Brake.ActiveProfile.MaximumCalibratedForceInKilogram = Converter.TwelveBitToKiloGram(value, 25);
                    break;
                case ESimPedalsUltimateCommand.HID_CMD_BRAKE_DEADZONE_MIN:
                    this.Brake.ActiveProfile.DeadzoneBottomPercentage = Converter.TwelveBitToPercentage(value);
                    break;
                case ESimPedalsUltimateCommand.HID_CMD_BRAKE_PROFILE_0:
                    this.Brake.ActiveProfile.ZeroPercentage = Converter.TwelveBitToPercentage(value);
                    break;
                case ESimPedalsUltimateCommand.HID_CMD_BRAKE_PROFILE_20:
                    this.Brake.ActiveProfile.TwentyPercentage = Converter.TwelveBitToPercentage(value);
                    break;
                case ESimPedalsUltimateCommand.HID_CMD_BRAKE_PROFILE_40:
                    this.Brake.ActiveProfile.FourtyPercentage = Converter.TwelveBitToPercentage(value);
                    break;
                case ESimPedalsUltimateCommand.HID_CMD_BRAKE_PROFILE_60:
                    this.Brake.ActiveProfile.SixtyPercentage = Converter.TwelveBitToPercentage(value);
                    break;
                case ESimPedalsUltimateCommand.HID_CMD_BRAKE_PROFILE_80:
                    this.Brake.ActiveProfile.EightyPercentage = Converter.TwelveBitToPercentage(value);
                    break;
                case ESimPedalsUltimateCommand.HID_CMD_BRAKE_PROFILE_100:
                    this.Brake.ActiveProfile.HundredPercentage = Converter.TwelveBitToPercentage(value);
                    break;
                case ESimPedalsUltimateCommand.HID_CMD_BRAKE_RUBBER_MAX_FORCE:
                    // Stored as the plain 16-bit value, with no conversion.
                    this.Brake.RubberMaximumForce = value;
                    break;


                case ESimPedalsUltimateCommand.HID_CMD_CLUTCH_CALIB_MAX:
                    this.Clutch.MaximumRawAdc = value;
                    break;
                case ESimPedalsUltimateCommand.HID_CMD_CLUTCH_CALIB_MIN:
                    this.Clutch.MinimumRawAdc = value;
                    break;
                case ESimPedalsUltimateCommand.HID_CMD_CLUTCH_DEADZONE_MIN:
                    this.Clutch.ActiveProfile.DeadzoneBottomPercentage = Converter.TwelveBitToPercentage(value);
                    break;
                case ESimPedalsUltimateCommand.HID_CMD_CLUTCH_DEADZONE_MAX:
                    this.Clutch.ActiveProfile.DeadzoneTopPercentage = 100 - Converter.TwelveBitToPercentage(value);
                    break;
                case ESimPedalsUltimateCommand.HID_CMD_CLUTCH_PROFILE_0:
                    this.Clutch.ActiveProfile.ZeroPercentage = Converter.TwelveBitToPercentage(value);
                    break;
                case ESimPedalsUltimateCommand.HID_CMD_CLUTCH_PROFILE_20:
                    this.Clutch.ActiveProfile.TwentyPercentage = Converter.TwelveBitToPercentage(value);
                    break;
                case ESimPedalsUltimateCommand.HID_CMD_CLUTCH_PROFILE_40:
                    this.Clutch.ActiveProfile.FourtyPercentage = Converter.TwelveBitToPercentage(value);
                    break;
                case ESimPedalsUltimateCommand.HID_CMD_CLUTCH_PROFILE_60:
                    this.Clutch.ActiveProfile.SixtyPercentage = Converter.TwelveBitToPercentage(value);
                    break;
                case ESimPedalsUltimateCommand.HID_CMD_CLUTCH_PROFILE_80:
                    this.Clutch.ActiveProfile.EightyPercentage = Converter.TwelveBitToPercentage(value);
                    break;
                case ESimPedalsUltimateCommand.HID_CMD_CLUTCH_PROFILE_100:
                    this.Clutch.ActiveProfile.HundredPercentage = Converter.TwelveBitToPercentage(value);
                    break;
            }
        }


        /// <summary>
        /// Requests the profile id first and then each pedal's settings. The answers come back
        /// separately through ProcessSingleCommand.
        /// </summary>
        protected override void RequestSettings()
        {
            this.SendCommandRequestProfileId();
            this.Clutch.SendUsbMessageRequestSettings();
            this.Brake.SendUsbMessageRequestSettings();
            this.Throttle.SendUsbMessageRequestSettings();
        }


        /// <summary>
        /// Pushes the loaded profile to the device without an EEPROM save. The id sent is
        /// LoadedProfile.Id, whereas SaveProfileToEeprom sends the section's own
        /// SimPedalsUltimate.ProfileId.
        /// </summary>
        public void SetLoadedProfile()
        {
            this.SendCommandSetProfileId(_simProfileController.LoadedProfile.Id);
            this.Clutch.SetLoadedProfile(_simProfileController.LoadedProfile.SimPedalsUltimate.ClutchProfile);
            this.Brake.SetLoadedProfile(_simProfileController.LoadedProfile.SimPedalsUltimate.BrakeProfile);
            this.Throttle.SetLoadedProfile(_simProfileController.LoadedProfile.SimPedalsUltimate.ThrottleProfile);
        }


        /// <summary>
        /// Same sequence as SetLoadedProfile, except each pedal saves to EEPROM and a device-wide
        /// DEVICE_SETTINGS_SAVE with value 0 is sent last, after all pedal saves.
        /// </summary>
        public void SaveLoadedProfileToEeprom()
        {
            this.SendCommandSetProfileId(_simProfileController.LoadedProfile.Id);
            this.Clutch.SaveProfileToEeprom(_simProfileController.LoadedProfile.SimPedalsUltimate.ClutchProfile);
            this.Brake.SaveProfileToEeprom(_simProfileController.LoadedProfile.SimPedalsUltimate.BrakeProfile);
            this.Throttle.SaveProfileToEeprom(_simProfileController.LoadedProfile.SimPedalsUltimate.ThrottleProfile);
            this.SendCommand((int)ESimPedalsUltimateCommand.HID_CMD_DEVICE_SETTINGS_SAVE, 0);
        }
        
        public void SendCommandRequestProfileId()
        {
            // Asks the device for each of the eight id slots. Each answer arrives as HID_CMD_ID_n
            // and is merged by SetActiveProfileGuidId.
            this.SendCommand((int)ESimPedalsUltimateCommand.HID_CMD_REQUEST_DATA, (int)ESimPedalsUltimateCommand.HID_CMD_ID_0);
            this.SendCommand((int)ESimPedalsUltimateCommand.HID_CMD_REQUEST_DATA, (int)ESimPedalsUltimateCommand.HID_CMD_ID_1);
            this.SendCommand((int)ESimPedalsUltimateCommand.HID_CMD_REQUEST_DATA, (int)ESimPedalsUltimateCommand.HID_CMD_ID_2);
            this.SendCommand((int)ESimPedalsUltimateCommand.HID_CMD_REQUEST_DATA, (int)ESimPedalsUltimateCommand.HID_CMD_ID_3);
            this.SendCommand((int)ESimPedalsUltimateCommand.HID_CMD_REQUEST_DATA, (int)ESimPedalsUltimateCommand.HID_CMD_ID_4);
            this.SendCommand((int)ESimPedalsUltimateCommand.HID_CMD_REQUEST_DATA, (int)ESimPedalsUltimateCommand.HID_CMD_ID_5);
            this.SendCommand((int)ESimPedalsUltimateCommand.HID_CMD_REQUEST_DATA, (int)ESimPedalsUltimateCommand.HID_CMD_ID_6);
            this.SendCommand((int)ESimPedalsUltimateCommand.HID_CMD_REQUEST_DATA, (int)ESimPedalsUltimateCommand.HID_CMD_ID_7);
        }
        
        public void SendCommandSetProfileId(Guid profileId)
        {
            // Guid.ToByteArray yields 16 bytes. The receiving side uses the same array form when
            // rebuilding the Guid, so the byte order round-trips.
            byte[] profileIdByteArray = profileId.ToByteArray();

            for (int i = 0; i < 8; i++)
            {
                // Slot i carries bytes 2i (high) and 2i+1 (low), matching how
                // SetActiveProfileGuidId writes msb and lsb. Example: bytes 0xAB and 0xCD at i=3
                // are sent as 0xABCD with command HID_CMD_ID_0 + 3.
                int value = profileIdByteArray[i * 2] << 8;
                value |= profileIdByteArray[i * 2 + 1];
                // The addition only reaches the right codes if HID_CMD_ID_0 through HID_CMD_ID_7
                // are consecutive enum values, since ProcessSingleCommand matches each one by
                // name.
                this.SendCommand((int)ESimPedalsUltimateCommand.HID_CMD_ID_0 + i, value);
            }
        }

        public bool CalibrationModeOn()
        {
            // The command is sent and IsCalibrating raised only if SetDeviceStatus accepts the new
            // status. Otherwise nothing goes to the device and false is returned.
            if (this.SetDeviceStatus(ESimDeviceStatus.CalibrationInProgress))
            {
                this.SendCommand((int)ESimPedalsUltimateCommand.HID_CMD_CALIB_ENABLE, (int)ESimPedalsUltimateCalibration.HID_CMD_CALIB_ENABLE);
                this.IsCalibrating.Update(true);
                return true;
            }
            return false;
        }

        public bool CalibrationModeOff()
        {
            // Mirrors CalibrationModeOn: a rejected switch back to Normal sends nothing and leaves
            // IsCalibrating true.
            if (this.SetDeviceStatus(ESimDeviceStatus.Normal))
            {
                this.SendCommand((int)ESimPedalsUltimateCommand.HID_CMD_CALIB_ENABLE, (int)ESimPedalsUltimateCalibration.HID_CMD_CALIB_DISABLE);
                this.IsCalibrating.Update(false);
                return true;
            }
            return false;
        }


        private void SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex index, byte msb, byte lsb)
        {
            // Starts from the current id so the other seven slots keep their bytes. A partial
            // sequence therefore leaves a GUID that mixes old and new bytes.
            byte[] profileIdByteArray = _simProfileController.ActiveProfile.SimPedalsUltimate.ProfileId.ToByteArray();
            profileIdByteArray[(int)index * 2 + 0] = msb;
            profileIdByteArray[(int)index * 2 + 1] = lsb;
            // A new Guid is built and assigned because a Guid value cannot be changed in place.
            _simProfileController.ActiveProfile.SimPedalsUltimate.ProfileId = new Guid(profileIdByteArray);
        }

        #endregion

        //---------------------------------------------------
        #region Methods defined in base class

        public override object GetMyProfile(SimProfile simProfile)
        {
            // These overrides pick this device's section out of a SimProfile for the base class.
            return simProfile.SimPedalsUltimate;
        }


        public override Guid GetMyProfileId(SimProfile simProfile)
        {
            return simProfile.SimPedalsUltimate.ProfileId;
        }


        public override void UpdateMyProfile(SimProfile simProfileTarget, SimProfile simProfileSource)
        {
            // Replaces only the SimPedalsUltimate section; the target's other device sections are
            // left as they were.
            simProfileTarget.SimPedalsUltimate = simProfileSource.SimPedalsUltimate;
        }


        public override void ResetToDefaultSettings()
        {
            // Sends each pedal's default-settings message in the order throttle, brake, clutch. No
            // device-wide save command follows, unlike the EEPROM save methods.
            this.Throttle.SendUsbMessageSetDefaultSettings();
            this.Brake.SendUsbMessageSetDefaultSettings();
            this.Clutch.SendUsbMessageSetDefaultSettings();
        }


        public override void SaveProfileToEeprom(SimProfile simProfile)
        {
            // Unlike SaveLoadedProfileToEeprom, the id sent here comes from the section's own
            // ProfileId rather than the top-level profile Id.
            this.SendCommandSetProfileId(simProfile.SimPedalsUltimate.ProfileId);
            this.Clutch.SaveProfileToEeprom(simProfile.SimPedalsUltimate.ClutchProfile);
            this.Brake.SaveProfileToEeprom(simProfile.SimPedalsUltimate.BrakeProfile);
            this.Throttle.SaveProfileToEeprom(simProfile.SimPedalsUltimate.ThrottleProfile);
            this.SendCommand((int)ESimPedalsUltimateCommand.HID_CMD_DEVICE_SETTINGS_SAVE, 0);
        }

        #endregion

        //---------------------------------------------------
        // Inteface IDeviceUnderTest
        int? IDeviceUnderTest.ThrottleAdcOutputValue => this.Throttle.OutputValue;
        /// <summary>
        /// These explicit interface members are reachable only through an IDeviceUnderTest
        /// reference. They read directly from the pedals and their active profiles.
        /// </summary>
        int IDeviceUnderTest.BrakeAdcOutputValue => this.Brake.OutputValue;
        int? IDeviceUnderTest.ClutchAdcOutputValue => this.Clutch.OutputValue;
        int? IDeviceUnderTest.ClutchDeadZoneTopPercentage => this.Clutch.ActiveProfile.DeadzoneTopPercentage;
        double IDeviceUnderTest.BrakeForceInKilogram => this.Brake.ActiveProfile.MaximumCalibratedForceInKilogram;
        int? IDeviceUnderTest.ThrottleDeadzoneTopPercentage => this.Throttle.ActiveProfile.DeadzoneTopPercentage;
        int? IDeviceUnderTest.ClutchDeadzoneBottomPercentage => this.Clutch.ActiveProfile.DeadzoneBottomPercentage;
        int? IDeviceUnderTest.BrakeDeadzoneBottemPercentage => this.Brake.ActiveProfile.DeadzoneBottomPercentage;
        int? IDeviceUnderTest.ThrottleDeadzoneBottemPercentage => this.Throttle.ActiveProfile.DeadzoneBottomPercentage;
        /// <summary>
        /// Sends calibration-enable directly, bypassing SetDeviceStatus and leaving IsCalibrating
        /// unchanged, unlike CalibrationModeOn.
        /// </summary>
        void IDeviceUnderTest.SendCommandCalibrate() => this.SendCommand((int)ESimPedalsUltimateCommand.HID_CMD_CALIB_ENABLE, (int)ESimPedalsUltimateCalibration.HID_CMD_CALIB_ENABLE);
        void IDeviceUnderTest.SendCommandCalibrateAdc() => this.SendCommand((int)ESimPedalsUltimateCommand.HID_CMD_CALIB_ADC, 48879);
        void IDeviceUnderTest.SendCommandClutchDeadzoneMax(int value) => this.Clutch.SendUsbMessageDeadzoneTop(value);
        /// <summary>
        /// For the brake, the deadzone-maximum entry sends the maximum calibration value instead,
        /// converting kilograms to 12 bits with the factor of 25 used when decoding
        /// BRAKE_CALIB_MAX.
        /// </summary>
        void IDeviceUnderTest.SendCommandBrakeDeadzoneMax(int value) => this.Brake.SendUsbMessageMaxCalibrationValue(Converter.KiloGramToTwelveBit(value, 25));
        void IDeviceUnderTest.SendCommandThrottleDeadzoneMax(int value) => this.Throttle.SendUsbMessageDeadzoneTop(value);
        void IDeviceUnderTest.SendCommandClutchDeadzoneMin(int value) => this.Clutch.SendUsbMessageDeadzoneBottom(value);
        void IDeviceUnderTest.SendCommandBrakeDeadzoneMin(int value) => this.Brake.SendUsbMessageDeadzoneBottom(value);
        void IDeviceUnderTest.SendCommandThrottleDeadzoneMin(int value) => this.Throttle.SendUsbMessageDeadzoneBottom(value);
        /// <summary>
        /// Per-pedal save and load go straight through the pedal objects, without sending the
        /// profile id or DEVICE_SETTINGS_SAVE.
        /// </summary>
        void IDeviceUnderTest.SendCommandThrottleSave() => this.Throttle.SendUsbMessageSaveSettingsToEeprom();
        void IDeviceUnderTest.SendCommandBrakeSave() => this.Brake.SendUsbMessageSaveSettingsToEeprom();
        void IDeviceUnderTest.SendCommandClutchSave() => this.Clutch.SendUsbMessageSaveSettingsToEeprom();
        void IDeviceUnderTest.SendCommandThrottleLoad() => this.Throttle.SendUsbMessageLoadSettingsFromEeprom();
        void IDeviceUnderTest.SendCommandBrakeLoad() => this.Brake.SendUsbMessageLoadSettingsFromEeprom();
        void IDeviceUnderTest.SendCommandClutchLoad() => this.Clutch.SendUsbMessageLoadSettingsFromEeprom();
        void IDeviceUnderTest.SendCommandRequestFirmwareVersion()
        {
            // Three separate requests; each answer updates one version field in
            // ProcessSingleCommand.
            this.SendCommand((int)ESimPedalsUltimateCommand.HID_CMD_REQUEST_DATA, (int)ESimPedalsUltimateCommand.HID_CMD_VERSION_MAJOR);
            this.SendCommand((int)ESimPedalsUltimateCommand.HID_CMD_REQUEST_DATA, (int)ESimPedalsUltimateCommand.HID_CMD_VERSION_MINOR);
            this.SendCommand((int)ESimPedalsUltimateCommand.HID_CMD_REQUEST_DATA, (int)ESimPedalsUltimateCommand.HID_CMD_VERSION_REV);
        }
        void IDeviceUnderTest.SendCommandThrottleRequestSettings() => this.Throttle.SendUsbMessageRequestSettings();
        void IDeviceUnderTest.SendCommandBrakeRequestSettings() => this.Brake.SendUsbMessageRequestSettings();
        void IDeviceUnderTest.SendCommandClutchRequestSettings() => this.Clutch.SendUsbMessageRequestSettings();
        /// <summary>
        /// Here the caller chooses the order of per-pedal defaults, whereas ResetToDefaultSettings
        /// always sends throttle, brake, clutch.
        /// </summary>
        void IDeviceUnderTest.SendCommandClutchSetDefaultSettings() => this.Clutch.SendUsbMessageSetDefaultSettings();
        void IDeviceUnderTest.SendCommandBrakeSetDefaultSettings() => this.Brake.SendUsbMessageSetDefaultSettings();
        void IDeviceUnderTest.SendCommandThrottleSetDefaultSettings() => this.Throttle.SendUsbMessageSetDefaultSettings();
    }
}
