/*
 * Holds the shared USB messaging for a pedal: each Send method maps one setting to its command id
 * and a value and passes both to the USB controller, converting percentages to the 12-bit range
 * where the setting is a percentage. The command ids live in protected fields that a derived class
 * fills in, so the messages need a subclass to have set them. SetLoadedProfile and
 * SaveProfileToEeprom push a whole profile setting by setting, the latter ending with the save
 * command. Loading from EEPROM sends the load command, waits, then asks the device for its current
 * values.
 */
using LibEvremex.Sim_Pedals_Sprint.Enum;
using System;


namespace LibEvremex.Sim_Pedals_Sprint
{
  public abstract class PedalBase
  {
    protected  const int READ_DELAY = 0;

    protected UsbDeviceControllerBase _usbController;

    /// <summary>
    /// Typed dynamic, so each (int) cast is resolved at runtime; a field that is unset or cannot
    /// convert to int fails only when its message is sent.
    /// </summary>
    protected dynamic _cmdDeadzoneMax,
                      _cmdDeadZoneMinOffset,
                      _cmdDeadzoneMin,
                      _cmdProfileZero,
                      _cmdProfileTwenty,
                      _cmdProfileFourty,
                      _cmdProfileSixty,
                      _cmdProfileEighty,
                      _cmdProfileHundred,
                      _cmdSave,
                      _calibrationMaximum,
                      _calibrationMinimum,
                      _cmdAxis,
                      _cmdLoad;
    

    /// <summary>
    /// After any set the two fields hold the same value, because the setter writes both together.
    /// </summary>
    protected int _adcOutputValue,
                  _oldAdcOutputValue;


    /// <summary>
    /// Stored as a double, so callers cast it to int (4095) before integer arithmetic.
    /// </summary>
    public readonly double TWELVE_BIT_ADC_MAXIMUM_VALUE = 4095; //Hex value FFF


    public PedalBase(ProfileBase activeProfile)
    {
      ActiveProfile = activeProfile;
    }


    public ProfileBase ActiveProfile { get; set; }


    public string PedalName { get; protected set; }


    /// <summary>
    /// Assigning the value already held leaves the fields untouched. Because the two fields stay
    /// equal, the check has the same effect as comparing against the current value.
    /// </summary>
    public int AdcOutputValue
    {
      get
      {
        return _adcOutputValue;
      }
      set
      {
        if(value != _oldAdcOutputValue)
        {
          _oldAdcOutputValue = value;
          _adcOutputValue = value;
        }
      }
    }


    public void SendUsbMessageDeadzoneBottom(int percentageValue)
    {
      // Unlike the top deadzone in Pedal, the bottom deadzone is sent as the plain converted
      // percentage, measured up from zero.
      _usbController.SendCommand((int)_cmdDeadzoneMin, Framework.Converter.PercentageToTwelveBit(percentageValue));
    }


    /// <summary>
    /// Sent as given, with no percentage conversion, as are the calibration and controller port
    /// values further down.
    /// </summary>
    public void SendUsbMessageDeadzoneMinOffset(int value)
    {
      _usbController.SendCommand((int)_cmdDeadZoneMinOffset, value);
    }


    /// <summary>
    /// Each of the six curve points sends the output percentage, converted to 12 bits, for the
    /// input level named by the method.
    /// </summary>
    public void SendUsbMessageOutputValueWhenInpuValueIsZeroProcent(int percentageValue)
    {
      _usbController.SendCommand((int)_cmdProfileZero, Framework.Converter.PercentageToTwelveBit(percentageValue));
    }


    public void SendUsbMessageOutputValueWhenIputValueIsTwentyProcent(int percentageValue)
    {
      _usbController.SendCommand((int)_cmdProfileTwenty, Framework.Converter.PercentageToTwelveBit(percentageValue));
    }


    public void SendUsbMessageOutputValueWhenIputValueIsFourtyProcent(int percentageValue)
    {
      _usbController.SendCommand((int)_cmdProfileFourty, Framework.Converter.PercentageToTwelveBit(percentageValue));
    }


    public void SendUsbMessageOutputValueWhenIputValueIsSixtyProcent(int percentageValue)
    {
      _usbController.SendCommand((int)_cmdProfileSixty, Framework.Converter.PercentageToTwelveBit(percentageValue));
    }


    public void SendUsbMessageOutputValueWhenIputValueIsEightyProcent(int percentageValue)
    {
      _usbController.SendCommand((int)_cmdProfileEighty, Framework.Converter.PercentageToTwelveBit(percentageValue));
    }


    public void SendUsbMessageOutputValueWhenIputValueIsHundredProcent(int percentageValue)
    {
      _usbController.SendCommand((int)_cmdProfileHundred, Framework.Converter.PercentageToTwelveBit(percentageValue));
    }


    public void SendUsbMessageSaveSettingsToEeprom()
    {
      // The save and load commands carry no data, so the value is 0.
      _usbController.SendCommand((int)_cmdSave, messageValue: 0);
    }


    // Send message to load settings from EEPROM
    public void SendUsbMessageLoadSettingsFromEeprom()
    {
      _usbController.SendCommand((int)_cmdLoad, messageValue: 0);
      // Blocks the calling thread for 50 ms between the load command and the request for values.
      System.Threading.Thread.Sleep(50);
      SendUsbMessageRequestSettings();
    }


    public void SendUsbMessageMaxCalibrationValue(int value)
    {
      _usbController.SendCommand((int)_calibrationMaximum, value);
    }


    public void SendUsbMessageMinCalibrationValue(int value)
    {
      _usbController.SendCommand((int)_calibrationMinimum, value);
    }


    public void SendUsbMessageSetControllerPort(int value)
    {
      _usbController.SendCommand((int)_cmdAxis, value);
    }


    /// <summary>
    /// Each request uses command code 16 with the setting's own command id as the value, in the
    /// fixed order top deadzone, bottom deadzone, then the six curve points. The offset,
    /// calibration and port settings are not requested.
    /// </summary>
    public void SendUsbMessageRequestSettings()
    {      
      _usbController.SendCommand(16, (int)_cmdDeadzoneMax);
      _usbController.SendCommand(16, (int)_cmdDeadzoneMin);
      _usbController.SendCommand(16, (int)_cmdProfileZero);
      _usbController.SendCommand(16, (int)_cmdProfileTwenty);
      _usbController.SendCommand(16, (int)_cmdProfileFourty);
      _usbController.SendCommand(16, (int)_cmdProfileSixty);
      _usbController.SendCommand(16, (int)_cmdProfileEighty);
      _usbController.SendCommand(16, (int)_cmdProfileHundred);
    }


    /// <summary>
    /// Sends the bottom deadzone and the six curve points, changing the device's current values
    /// without saving them; ActiveProfile is not changed.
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
    /// Same sequence as SetLoadedProfile, then the save command last, so the EEPROM receives the
    /// values just sent.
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
    /// Each concrete pedal decides which values count as defaults and which messages send them.
    /// </summary>
    public abstract void SendUsbMessageSetDefaultSettings();
  }
}
