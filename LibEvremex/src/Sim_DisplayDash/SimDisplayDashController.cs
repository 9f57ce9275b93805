/*
 * Drives one DisplayDash USB device. It tracks connection status through a small state machine,
 * decodes incoming HID reports, and exposes the protocol groups that build outgoing ones. A USB
 * connect sets status to Detected, whose handler advances it to Normal. The Normal handler asks
 * DeviceInfoGroup for device information, and the DeviceRx reply is routed back to that group. The
 * observed DeviceInfo then updates FirmwareVersion. Joystick reports update ActiveLayer and are
 * raised to subscribers on the thread pool.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading.Tasks;
using LibEvremex.Common.USB;
using LibEvremex.Enum;
using LibEvremex.Framework;
using LibEvremex.Interface;
using LibEvremex.Model;
using LibEvremex.Sim_DisplayDash.Protocol;
using LibEvremex.Sim_DisplayDash.Protocol.Groups;
using LibEvremex.Sim_DisplayDash.Protocol.Models;
using USBInterface;
using Version = LibEvremex.Model.Version;

namespace LibEvremex.Sim_DisplayDash
{
 public class SimDisplayDashController : UsbDeviceController, IFirmwareRebootable , IEvremexDevice , IProfileDevice
 {
  private ESimDeviceStatus _deviceStatus;

  public string DeviceName => DeviceSpec.Name;

  public Bootloader Bootloader { get; } = new Bootloader();

  public ObservableValue<Version> FirmwareVersion { get; } = new ObservableValue<Version>();
        
  public ObservableValue<int> ActiveLayer { get; } = new ObservableValue<int>(0);

  public DeviceConfigurationGroup DeviceConfigurationGroup { get; }
  
  public DeviceInfoGroup DeviceInfoGroup { get;  }
        
  public InputConfigurationGroup InputConfigurationGroup { get; }

  public EventWrapper<JoystickInputReport> JoystickInputReportReceived { get; } =
   new EventWrapper<JoystickInputReport>();

  public bool IsNormallyAvailable => _deviceStatus == ESimDeviceStatus.Normal;
  public DeviceSpec DeviceSpec { get; }  = DeviceSpec.EvremexMcuBoot("DisplayDash", 4108, 4107);

  public EventWrapper<ESimDeviceStatus> DeviceStatusChanged { get; } = new EventWrapper<ESimDeviceStatus>();

  public ESimDeviceStatus DeviceStatus
  {
   get => _deviceStatus;
   // Allowed transitions are NotConnected or Disconnected to Detected; Detected to Normal,
   // Disconnected or UnsupportedFirmwareDetected; and Normal or UnsupportedFirmwareDetected to
   // Disconnected. Any other request is dropped without raising DeviceStatusChanged.
   private set
   {
    if (_deviceStatus == value)
     return;

    var validTransition = false;

    switch (_deviceStatus)
    {
     case ESimDeviceStatus.NotConnected:
     case ESimDeviceStatus.Disconnected:
      validTransition = value == ESimDeviceStatus.Detected;
      break;
     case ESimDeviceStatus.Detected:
      validTransition = value is ESimDeviceStatus.Normal or ESimDeviceStatus.Disconnected or ESimDeviceStatus.UnsupportedFirmwareDetected;
      break;
     case ESimDeviceStatus.Normal:
     case ESimDeviceStatus.UnsupportedFirmwareDetected:
      validTransition = value == ESimDeviceStatus.Disconnected;
      break;
    }

    if (!validTransition)
     return;

    _deviceStatus = value;

    // Raised after the field is stored, so a handler that sets DeviceStatus again, as
    // HandleDeviceStatusChanged does, starts from the new state.
    DeviceStatusChanged.Raise(value);
   }
  }
  
  private readonly SimDisplayDashControllerInstrumentation
   _instrumentation = new SimDisplayDashControllerInstrumentation();

  private readonly JoystickInputReport _joystickInputReport = new JoystickInputReport();
  
  public SimDisplayDashController() {
   DeviceConfigurationGroup = new DeviceConfigurationGroup(this);
   DeviceInfoGroup = new DeviceInfoGroup(this);
   InputConfigurationGroup = new InputConfigurationGroup(this);

   MessageRejected.Subscribe(HandleUsbMessageRejected);
   DeviceStatusChanged.Subscribe(HandleDeviceStatusChanged);
   IsUsbDeviceConnectedHasChanged.Subscribe(OnUsbDeviceConnectivityChanged);
   DeviceInfoGroup.DeviceInfo.Observe(HandleDeviceInfoReceived);
  }
  
  public void RebootIntoBootloader()
  {
   DeviceInfoGroup.RebootIntoBootloader();
  }

  protected override void HandleUsbDeviceInputReport(object? sender, ReportEventArgs e) {
   var message = e.Data;
   var comment = "Incoming:";
   
   Helpers.DumpRawReport(comment, message);

   // Any exception from decoding is logged and swallowed, including an unknown DeviceRx group or a
   // report too short to read. Report ids other than JoystickInput and DeviceRx are ignored.
   try
   {
    switch ((EReportId)message[0])
    {
     case EReportId.JoystickInput:
      HandleRawJoystickInputReport(message);
      break;
      
     case EReportId.DeviceRx: 
      HandleRawDeviceRxReport(message);
      break;
    }
   }
   catch (Exception exception)
   {
    _instrumentation.ExceptionOccuredWhileHandlingIncomingMessage(exception);
   }
  }

  private void HandleRawJoystickInputReport(byte[] report)
  {
   using (var memoryStream = new MemoryStream(report))
   {
    using (var binaryReader = new BinaryReader(memoryStream))
    {
     // Skips the report id. Next come 16 bytes holding 128 button bits and two bytes holding four
     // 4-bit hat values, then a byte whose low two bits give the layer (0 to 3).
     binaryReader.ReadByte();

     _joystickInputReport.Buttons = new BitArray(binaryReader.ReadBytes(16));
       
     var hatswitchValue = binaryReader.ReadByte();
        
     // The high nibble is switch 2 and the low nibble is switch 3; for example, byte 0x5A gives 5
     // and 10.
     _joystickInputReport.HatSwitch2 = (JoystickInputReport.EHatswitchDirection)(byte)(hatswitchValue >> 4);
     _joystickInputReport.HatSwitch3 = (JoystickInputReport.EHatswitchDirection) (byte) (hatswitchValue & 0xF);
     
     hatswitchValue = binaryReader.ReadByte();
     
     _joystickInputReport.HatSwitch0 = (JoystickInputReport.EHatswitchDirection) (byte) (hatswitchValue >> 4);
     _joystickInputReport.HatSwitch1 = (JoystickInputReport.EHatswitchDirection) (byte) (hatswitchValue & 0xF);
     
     // Only the low two bits count; for example, byte 0x06 gives layer 2.
     _joystickInputReport.Layer = (byte)(binaryReader.ReadByte() & 3);
    }
   }

   int layer = _joystickInputReport.Layer;
   ActiveLayer.Update(in layer);
   
   // Handlers run on the thread pool, off the USB receive path. They get a copy of the report
   // taken here, so the next incoming report does not change it.
   var reportSnapshot = new JoystickInputReport
   {
    Buttons = new BitArray(_joystickInputReport.Buttons),
    HatSwitch0 = _joystickInputReport.HatSwitch0,
    HatSwitch1 = _joystickInputReport.HatSwitch1,
    HatSwitch2 = _joystickInputReport.HatSwitch2,
    HatSwitch3 = _joystickInputReport.HatSwitch3,
    Layer = _joystickInputReport.Layer
   };
   Task.Run(() => {
    try
    {
     JoystickInputReportReceived?.Raise(reportSnapshot);
    }
    catch (Exception e)
    {
     _instrumentation.ExceptionOccuredWhileExecutingJoystickInputReportEventHandler(e);
    }
   });
  }

  private void HandleRawDeviceRxReport(byte[] report)
  {
   using (var memoryStream = new MemoryStream(report))
   {
    using (var binaryReader = new BinaryReader(memoryStream))
    {
     // Byte 1 holds the parameter group. DeviceInfo reports are handed over whole, so
     // DeviceInfoGroup gets the full report from offset 0.
     binaryReader.BaseStream.Position = Helpers.StreamPosition.ParameterGroup;
     
     switch ((EGroupId) binaryReader.ReadByte())
     {
      case EGroupId.DeviceInfo:
       DeviceInfoGroup.ReadReport(report);
       break;
      
      // Recognised but not decoded. Unknown groups throw, and the caller logs the exception.
      case EGroupId.DeviceConfiguration:
      case EGroupId.InputConfiguration:
       break;

      default:
       throw new ArgumentOutOfRangeException();
     }
    }
   }
  }

  public object GetMyProfile(SimProfile simProfile)
  {
   return simProfile.SimDisplayDash;
  }

  public Guid GetMyProfileId(SimProfile simProfile)
  {
   return simProfile.SimDisplayDash.ProfileId;
  }

  public void UpdateMyProfile(SimProfile simProfileTarget, SimProfile simProfileSource)
  {
   simProfileTarget.SimDisplayDash = simProfileSource.SimDisplayDash;
  }

  public void ResetToDefaultSettings()
  {
  }

  public void SaveProfileToEeprom(SimProfile simProfile)
  {
   InputConfigurationGroup.Apply();
  }

  private void HandleUsbMessageRejected(byte[] report)
  {
  }

  private void OnUsbDeviceConnectivityChanged(bool deviceIsConnected)
  {
   // Requests Detected on connect and Disconnected on disconnect; the DeviceStatus setter drops
   // either if the current state does not allow it.
   DeviceStatus = deviceIsConnected ? ESimDeviceStatus.Detected : ESimDeviceStatus.Disconnected;
  }

  private void HandleDeviceInfoReceived(in DeviceInformationMessage informationMessage)
  {
   // A null message leaves FirmwareVersion unchanged.
   if (informationMessage == null)
    return;
   
   var version = informationMessage.DeviceVersion.GetVersion();
   FirmwareVersion.Update(in version);
  }
  
  private void HandleDeviceStatusChanged(ESimDeviceStatus status)
  {
   switch (status)
   {
    case ESimDeviceStatus.Detected:
     DeviceStatus = ESimDeviceStatus.Normal;
     break;
    case ESimDeviceStatus.Normal:
     // The reply arrives as a DeviceRx report and reaches HandleDeviceInfoReceived through
     // DeviceInfoGroup.DeviceInfo.
     DeviceInfoGroup.RequestDeviceInformation();
     break;
   }
  }
 }
}
