/*
 * Pedal device that keeps its active profile and raw ADC maximum, and sends its top deadzone and a
 * settings request over USB.
 */
namespace LibEvremex
{
  public class PedalBase : SimBase
  {
    protected dynamic _cmdDeadzoneMax;

    public PedalBase(PedalProfileBase activeProfile) : base(activeProfile)
    {
      this.ActiveProfile = activeProfile;
    }

    public PedalProfileBase ActiveProfile { get; set; }

    public int MaximumRawAdc { get; set; }

    public void SendUsbMessageDeadzoneTop(int percentageValue)
    {
      // The percentage is converted to 12 bits and sent as 4095 minus that, so the device gets the
      // distance from the top; _cmdDeadzoneMax must hold an int-convertible value or the cast
      // fails at run time.
      _usbDeviceController.SendCommand((int)_cmdDeadzoneMax, (int)(4095 - Framework.Converter.PercentageToTwelveBit(percentageValue)));
    }

    public override void SendUsbMessageRequestSettings()
    {
      base.SendUsbMessageRequestSettings();
      // After the base requests are queued, the device is also asked to report its top deadzone.
      _usbDeviceController.SendCommand((int)_cmdRequestData, (int)_cmdDeadzoneMax);
    }
  }
}
