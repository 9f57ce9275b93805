/*
 * Drives one pedal of the device over USB: each setting becomes a command id plus a value, which
 * is handed to the USB controller, with the command ids supplied by whoever builds the pedal.
 * Pedal adds the top deadzone and the default settings to the shared sending logic in PedalBase.
 * Its profile methods send the top deadzone first and then let the base send the rest, so when
 * saving, the save command still comes last.
 */
using LibEvremex.Sim_Pedals_Sprint.Enum;
using System;


namespace LibEvremex.Sim_Pedals_Sprint
{
  public class Pedal : PedalBase
  {
    /// <summary>
    /// Defaults sent by SendUsbMessageSetDefaultSettings: a 5% deadzone at each end and a curve
    /// whose output equals its input at every point (0 to 0, 20 to 20, and so on up to 100 to 100).
    /// </summary>
    private const int DEFAULT_VALUE_DEADZONE_BOTTOM_PERCENTAGE = 5,
                      DEFAULT_VALUE_DEADZONE_TOP_PERCENTAGE = 5,
                      DEFAULT_VALUE_PROFILE_ZERO_PERCENTAGE = 0,
                      DEFAULT_VALUE_PROFILE_TWENTY_PERCENTAGE = 20,
                      DEFAULT_VALUE_PROFILE_FOURTY_PERCENTAGE = 40,
                      DEFAULT_VALUE_PROFILE_SIXTY_PERCENTAGE = 60,
                      DEFAULT_VALUE_PROFILE_EIGHTY_PERCENTAGE = 80,
                      DEFAULT_VALUE_PROFILE_HUNDRED_PERCENTAGE = 100;



    /// <summary>
    /// The profile is handed to the base and also stored here, so both ActiveProfile properties
    /// start with the same object. The commands are kept in the base's dynamic fields and cast to
    /// int only when a message is sent.
    /// </summary>
    public Pedal(string pedalName, 
                 UsbDeviceControllerBase usbDeviceController, 
                 PedalProfileBase activeProfile, 
                 SimPedalsSprintCommand cmdDeadzoneMax,
                 SimPedalsSprintCommand cmdDeadzoneMin, 
                 SimPedalsSprintCommand cmdProfileZero,
                 SimPedalsSprintCommand cmdProfileTwenty,
                 SimPedalsSprintCommand cmdProfileFourty,
                 SimPedalsSprintCommand cmdProfileSixty,
                 SimPedalsSprintCommand cmdProfileEighty,
                 SimPedalsSprintCommand cmdProfileHundred,
                 SimPedalsSprintCommand cmdSave,
                 SimPedalsSprintCommand cmdCalibrationMaximum,
                 SimPedalsSprintCommand cmdCalibrationMinumum,
                 SimPedalsSprintCommand cmdAxis,
                 SimPedalsSprintCommand cmdDeadZoneMinOffset,
                 SimPedalsSprintCommand cmdLoad)
                 : base(activeProfile)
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
    /// Hides the base property with a narrower type. Code holding a PedalBase reference reads and
    /// writes the base property, so setting one of them does not change the other.
    /// </summary>
    public new PedalProfileBase ActiveProfile { get; set; }


    /// <summary>
    /// The top deadzone is measured down from the 12-bit maximum: the converted percentage is
    /// subtracted from 4095, so a converted value of 0 sends 4095 and larger percentages send
    /// smaller numbers.
    /// </summary>
    public void SendUsbMessageDeadzoneTop(int percentageValue)
    {
      _usbController.SendCommand((int)_cmdDeadzoneMax, (int)TWELVE_BIT_ADC_MAXIMUM_VALUE - Framework.Converter.PercentageToTwelveBit(percentageValue));
    }


    /// <summary>
    /// Only sends the values to the device; nothing here saves them to EEPROM or updates
    /// ActiveProfile.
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
    /// Takes PedalProfileBase, so it overloads rather than overrides the base method. A call whose
    /// argument is typed as ProfileBase goes straight to the base and does not send the top
    /// deadzone.
    /// </summary>
    public void SetLoadedProfile(PedalProfileBase pedalProfileBase)
    {
      SendUsbMessageDeadzoneTop(pedalProfileBase.DeadzoneTopPercentage);
      base.SetLoadedProfile(pedalProfileBase);
    }


    /// <summary>
    /// The top deadzone is sent before the base sends the remaining values and the save command, so
    /// it is included in what is written to EEPROM.
    /// </summary>
    public void SaveProfileToEeprom(PedalProfileBase pedalProfileBase)
    {
      SendUsbMessageDeadzoneTop(pedalProfileBase.DeadzoneTopPercentage);
      base.SaveProfileToEeprom(pedalProfileBase);
    }
  }
}
