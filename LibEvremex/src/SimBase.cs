/*
 * Drives a USB-attached device by sending command codes with integer payloads through one shared
 * controller. Subclasses supply the controller and the command codes in the protected fields,
 * since the constructor sets only the active profile. Profile values pass through
 * Converter.PercentageToTwelveBit before sending. Loading from EEPROM sends the load command,
 * waits, then requests each setting back. Saving writes every profile value and then the save
 * command.
 */
namespace LibEvremex
{
    using System.Threading;
    using LibEvremex.Framework;

    public abstract class SimBase
    {
        protected const int READ_DELAY_IN_MS = 0;

        // Minimum write/read delay when saving to EEPROM
        protected const int SET_AND_READ_DELAY_FOR_EEPROM = 50;

        /// <summary>
        /// Every send method goes through this controller, so a subclass must assign it before any
        /// call; nothing here sets it.
        /// </summary>
        protected UsbDeviceControllerBase _usbDeviceController;
        /// <summary>
        /// Each command field is dynamic and is cast to int at every use, so a stored value with no
        /// int conversion fails only at runtime, on the first send that uses it.
        /// </summary>
        protected dynamic _cmdDeadzoneMin;

        /// <summary>
        /// These six codes are used both to write a profile point and as the payload of a read-back
        /// request, so each must be distinct for replies to be told apart.
        /// </summary>
        protected dynamic _cmdProfileZero;
        protected dynamic _cmdProfileTwenty;
        protected dynamic _cmdProfileFourty;
        protected dynamic _cmdProfileSixty;
        protected dynamic _cmdProfileEighty;
        protected dynamic _cmdProfileHundred;

        protected dynamic _cmdSave;
        protected dynamic _cmdLoad;

        protected dynamic _cmdRequestData;
        protected dynamic _cmdAxis;

        protected dynamic _cmdDeadZoneMinOffset;

        protected dynamic _cmdCalibrationMaximum;
        protected dynamic _cmdCalibrationMinimum;

        /// <summary>
        /// Backing fields behind the public properties below, left protected so subclasses can
        /// update readings directly.
        /// </summary>
        protected int _outputValue;
        protected int _rawAdcOutputValue;
        protected int _deadzoneOutputValue;

        public SimBase(ProfileBase activeProfile) => ActiveProfile = activeProfile;

        public ProfileBase ActiveProfile { get; set; }
        public string Name { get; protected set; }

        public int MinimumRawAdc { get; set; }

        public int OutputValue { get => _outputValue; set => _outputValue = value; }
        public int RawAdcOutputValue { get => _rawAdcOutputValue; set => _rawAdcOutputValue = value; }
        public int DeadzoneOutputValue { get => _deadzoneOutputValue; set => _deadzoneOutputValue = value; }

        /// <summary>
        /// The percentage is converted to a twelve-bit value before sending, unlike the offset and
        /// calibration senders below, which pass raw values.
        /// </summary>
        public void SendUsbMessageDeadzoneBottom(int percentageValue) => _usbDeviceController.SendCommand((int)_cmdDeadzoneMin, Converter.PercentageToTwelveBit(percentageValue));

        #region Send commands remote setup profiles

        public void SendUsbMessageOutputValueWhenInpuValueIsZeroProcent(int percentageValue) => _usbDeviceController.SendCommand((int)_cmdProfileZero, Converter.PercentageToTwelveBit(percentageValue));

        public void SendUsbMessageOutputValueWhenIputValueIsTwentyProcent(int percentageValue) => _usbDeviceController.SendCommand((int)_cmdProfileTwenty, Converter.PercentageToTwelveBit(percentageValue));

        public void SendUsbMessageOutputValueWhenIputValueIsFourtyProcent(int percentageValue) => _usbDeviceController.SendCommand((int)_cmdProfileFourty, Converter.PercentageToTwelveBit(percentageValue));

        public void SendUsbMessageOutputValueWhenIputValueIsSixtyProcent(int percentageValue) => _usbDeviceController.SendCommand((int)_cmdProfileSixty, Converter.PercentageToTwelveBit(percentageValue));

        public void SendUsbMessageOutputValueWhenIputValueIsEightyProcent(int percentageValue) => _usbDeviceController.SendCommand((int)_cmdProfileEighty, Converter.PercentageToTwelveBit(percentageValue));

        public void SendUsbMessageOutputValueWhenIputValueIsHundredProcent(int percentageValue) => _usbDeviceController.SendCommand((int)_cmdProfileHundred, Converter.PercentageToTwelveBit(percentageValue));

        #endregion

        #region Eeprom handling

        /// <summary>
        /// The payload is zero because the command code alone selects the action.
        /// </summary>
        public void SendUsbMessageSaveSettingsToEeprom() => _usbDeviceController.SendCommand((int)_cmdSave, 0x000);

        public void SendUsbMessageLoadSettingsFromEeprom()
        {
            _usbDeviceController.SendCommand((int)_cmdLoad, 0x000);
            // Blocks the calling thread so the read requests do not follow the load command at
            // once.
            Thread.Sleep(SET_AND_READ_DELAY_FOR_EEPROM);
            SendUsbMessageRequestSettings();
        }


        /// <summary>
        /// Each request sends the request-data code with the code of the setting to read as its
        /// payload. The order is calibration maximum, calibration minimum, deadzone, then the six
        /// profile points. The offset and axis codes are not requested. Replies are not handled in
        /// this method.
        /// </summary>
        public virtual void SendUsbMessageRequestSettings()
        {
            _usbDeviceController.SendCommand((int)_cmdRequestData, (int)_cmdCalibrationMaximum);
            _usbDeviceController.SendCommand((int)_cmdRequestData, (int)_cmdCalibrationMinimum);
            _usbDeviceController.SendCommand((int)_cmdRequestData, (int)_cmdDeadzoneMin);

            _usbDeviceController.SendCommand((int)_cmdRequestData, (int)_cmdProfileZero);
            _usbDeviceController.SendCommand((int)_cmdRequestData, (int)_cmdProfileTwenty);
            _usbDeviceController.SendCommand((int)_cmdRequestData, (int)_cmdProfileFourty);
            _usbDeviceController.SendCommand((int)_cmdRequestData, (int)_cmdProfileSixty);
            _usbDeviceController.SendCommand((int)_cmdRequestData, (int)_cmdProfileEighty);
            _usbDeviceController.SendCommand((int)_cmdRequestData, (int)_cmdProfileHundred);
        }

        /// <summary>
        /// Sends the same seven values as SaveProfileToEeprom but without the save command at the
        /// end.
        /// </summary>
        public virtual void SetLoadedProfile(ProfileBase profileBase)
        {
            SendUsbMessageDeadzoneBottom(profileBase.DeadzoneBottomPercentage);
            SendUsbMessageOutputValueWhenInpuValueIsZeroProcent(profileBase.ZeroPercentage);
            SendUsbMessageOutputValueWhenIputValueIsTwentyProcent(profileBase.TwentyPercentage);
            SendUsbMessageOutputValueWhenIputValueIsFourtyProcent(profileBase.FourtyPercentage);
            SendUsbMessageOutputValueWhenIputValueIsSixtyProcent(profileBase.SixtyPercentage);
            SendUsbMessageOutputValueWhenIputValueIsEightyProcent(profileBase.EightyPercentage);
            SendUsbMessageOutputValueWhenIputValueIsHundredProcent(profileBase.HundredPercentage);
        }

        /// <summary>
        /// The save command goes last so that it follows the seven values written just before it.
        /// For example, a profile with ZeroPercentage 0 and HundredPercentage 100 sends both
        /// converted values, then the save.
        /// </summary>
        public virtual void SaveProfileToEeprom(ProfileBase profileBase)
        {
            SendUsbMessageDeadzoneBottom(profileBase.DeadzoneBottomPercentage);
            SendUsbMessageOutputValueWhenInpuValueIsZeroProcent(profileBase.ZeroPercentage);
            SendUsbMessageOutputValueWhenIputValueIsTwentyProcent(profileBase.TwentyPercentage);
            SendUsbMessageOutputValueWhenIputValueIsFourtyProcent(profileBase.FourtyPercentage);
            SendUsbMessageOutputValueWhenIputValueIsSixtyProcent(profileBase.SixtyPercentage);
            SendUsbMessageOutputValueWhenIputValueIsEightyProcent(profileBase.EightyPercentage);
            SendUsbMessageOutputValueWhenIputValueIsHundredProcent(profileBase.HundredPercentage);
            SendUsbMessageSaveSettingsToEeprom();
        }

        /// <summary>
        /// The value is sent as given, without percentage conversion.
        /// </summary>
        public void SendUsbMessageDeadzoneMinOffset(int value) => _usbDeviceController.SendCommand((int)_cmdDeadZoneMinOffset, value);

        public void SendUsbMessageMaxCalibrationValue(int value) => _usbDeviceController.SendCommand((int)_cmdCalibrationMaximum, value);

        public void SendUsbMessageMinCalibrationValue(int value) => _usbDeviceController.SendCommand((int)_cmdCalibrationMinimum, value);

        /// <summary>
        /// Uses the axis command code, with the port number as its payload.
        /// </summary>
        public void SendUsbMessageSetControllerPort(int value) => _usbDeviceController.SendCommand((int)_cmdAxis, value);

        #endregion
    }
}
