/*
 * Adds device identity and a status state machine on top of the USB link. Firmware version parts,
 * product number and product type sit in fields whose setters raise a change event only on a real
 * change; changes to firmware parts also rebuild FirmwareVersion. Connection changes become
 * Detected or Disconnected through SetDeviceStatus, whose transition table decides which status
 * changes are accepted. HandleDeviceStatusChanged then either starts initialization, which queues
 * requests for the firmware and hardware values, or requests settings. Derived classes supply
 * profile handling, settings requests and the handler for incoming reports.
 */
using System;
using LibEvremex.Enum;
using LibEvremex.Framework;
using LibEvremex.Interface;
using LibEvremex.Model;
using USBInterface;
using Version = LibEvremex.Model.Version;

namespace LibEvremex
{
  public abstract class UsbDeviceInformationBase : UsbDeviceControllerBase, IDeviceInformation, IProfileDevice, IEvremexDevice
  {
    /// <summary>
    /// This value marks a firmware version part the device has not reported yet.
    /// </summary>
    protected const int UNKNOWN_NUMBER = -1;
    /// <summary>
    /// This is never assigned, so it stays null and marks an unreported product number or product
    /// type.
    /// </summary>
    protected readonly int? UNKNOWN_TYPE;
    private ESimDeviceStatus _deviceStatus;
    protected int _firmwareVersionMajorNumber;
    protected int _firmwareVersionMinorNumber;
    protected int _firmwareVersionRevisionNumber;
    protected int? _productNumber;
    protected int? _productType;
    protected int _supportedFirmwareApiNumber;
    protected int _usbCommandIdProductNumber;
    protected int _usbCommandIdProductType;
    protected int _usbCommandIdRequestData;
    protected int _usbCommandIdVersionMajorNumber;
    protected int _usbCommandIdVersionMinor;
    protected int _usbCommandIdVersionRevision;

    protected UsbDeviceInformationBase(string deviceName, int supportedFirmwareApiNumber, int usbCommandIdRequestData, int usbCommandIdVersionMajorNumber, int usbCommandIdVersionMinor, int usbCommandIdVersionRevision, int usbCommandIdProductNumber, int usbCommandIdProductType)
      : base(deviceName)
    {
      DeviceName = deviceName;
      _supportedFirmwareApiNumber = supportedFirmwareApiNumber;
      // Each of these item IDs is sent as the value of the request-data command, asking the device
      // to report that item.
      _usbCommandIdRequestData = usbCommandIdRequestData;
      _usbCommandIdVersionMajorNumber = usbCommandIdVersionMajorNumber;
      _usbCommandIdVersionMinor = usbCommandIdVersionMinor;
      _usbCommandIdVersionRevision = usbCommandIdVersionRevision;
      _usbCommandIdProductNumber = usbCommandIdProductNumber;
      _usbCommandIdProductType = usbCommandIdProductType;

      FirmwareVersionMajorNumberChanged = new EventWrapper<int>();
      FirmwareVersionMinorNumberChanged = new EventWrapper<int>();
      FirmwareVersionRevisionNumberChanged = new EventWrapper<int>();
      ProductNumberChanged = new EventWrapper<int?>();
      ProductTypeChanged = new EventWrapper<int?>();
      DeviceStatusChanged = new EventWrapper<ESimDeviceStatus>();
      FirmwareVersion = new ObservableValue<Version>();
      Bootloader = new Bootloader();
    }

    public abstract DeviceSpec DeviceSpec { get; }
    public abstract object GetMyProfile(SimProfile simProfile);
    public abstract Guid GetMyProfileId(SimProfile simProfile);
    public abstract void UpdateMyProfile(SimProfile simProfileTarget, SimProfile simProfileSource);
    public abstract void ResetToDefaultSettings();
    public abstract void SaveProfileToEeprom(SimProfile simProfile);
    protected abstract void RequestSettings();

    public string DeviceName { get; }
    public int UsbVendorId { get; protected set; }
    public int UsbProductId { get; protected set; }

    public int FirmwareVersionMajorNumber
    {
      get => _firmwareVersionMajorNumber;
      protected set
      {
        // A repeated report of the same value raises nothing.
        if (_firmwareVersionMajorNumber == value)
        {
          return;
        }

        _firmwareVersionMajorNumber = value;
        FirmwareVersionMajorNumberChanged.Raise(FirmwareVersionMajorNumber);
        // Each changed part rebuilds the version, so parts arriving one by one give up to three
        // updates, with -1 in parts not yet received: 1.-1.-1, then 1.2.-1, then 1.2.3.
        UpdateFirmwareVersion();
      }
    }

    public int FirmwareVersionMinorNumber
    {
      get => _firmwareVersionMinorNumber;
      protected set
      {
        if (_firmwareVersionMinorNumber == value)
        {
          return;
        }

        _firmwareVersionMinorNumber = value;
        FirmwareVersionMinorNumberChanged.Raise(FirmwareVersionMinorNumber);
        UpdateFirmwareVersion();
      }
    }

    public int FirmwareVersionRevisionNumber
    {
      get => _firmwareVersionRevisionNumber;
      protected set
      {
        if (_firmwareVersionRevisionNumber == value)
        {
          return;
        }

        _firmwareVersionRevisionNumber = value;
        FirmwareVersionRevisionNumberChanged.Raise(FirmwareVersionRevisionNumber);
        UpdateFirmwareVersion();
      }
    }

    public int? ProductNumber
    {
      get => _productNumber;
      protected set
      {
        if (_productNumber == value)
        {
          return;
        }

        _productNumber = value;

        ProductNumberChanged.Raise(_productNumber);
      }
    }

    public int? ProductType
    {
      get => _productType;
      protected set
      {
        if (_productType == value)
        {
          return;
        }

        _productType = value;

        ProductTypeChanged.Raise(_productType);
      }
    }

    public ESimDeviceStatus DeviceStatus
    {
      get => _deviceStatus;
      protected set
      {
        if (_deviceStatus == value)
        {
          return;
        }

        _deviceStatus = value;

        DeviceStatusChanged.Raise(_deviceStatus);
      }
    }

    public EventWrapper<int> FirmwareVersionMajorNumberChanged { get; set; }
    public EventWrapper<int> FirmwareVersionMinorNumberChanged { get; set; }
    public EventWrapper<int> FirmwareVersionRevisionNumberChanged { get; set; }
    public EventWrapper<int?> ProductNumberChanged { get; set; }
    public EventWrapper<int?> ProductTypeChanged { get; set; }
    public EventWrapper<ESimDeviceStatus> DeviceStatusChanged { get; set; }
    public Bootloader Bootloader { get; }
    /// <summary>
    /// This reads the field, so it follows the last accepted status.
    /// </summary>
    public bool IsNormallyAvailable => _deviceStatus == ESimDeviceStatus.Normal;
    public ObservableValue<Version> FirmwareVersion { get; protected set; }

    /// <summary>
    /// The fourth version part is always 0.
    /// </summary>
    private void UpdateFirmwareVersion()
    {
      this.FirmwareVersion.Update(new
        Version(FirmwareVersionMajorNumber,
                FirmwareVersionMinorNumber,
                FirmwareVersionRevisionNumber,
                0));
    }

    protected virtual void SetDefaultSettings()
    {
      // The backing fields are written directly, so no change event fires and FirmwareVersion
      // keeps its last value.
      _firmwareVersionMajorNumber = UNKNOWN_NUMBER;
      _firmwareVersionMinorNumber = UNKNOWN_NUMBER;
      _firmwareVersionRevisionNumber = UNKNOWN_NUMBER;

      _productNumber = UNKNOWN_TYPE;
      _productType = UNKNOWN_TYPE;
    }

    protected void HandleDeviceStatusChanged()
    {
      // Only Detected and Normal start any work; every other status is ignored here.
      switch (DeviceStatus)
      {
        case ESimDeviceStatus.Detected:
          Initialization();
          break;

        case ESimDeviceStatus.Normal:
          RequestSettings();
          break;
      }
    }

    public bool SetDeviceAsBootedToBootloader()
    {
      return SetDeviceStatus(ESimDeviceStatus.BootedToBootloader);
    }

    /// <summary>
    /// Only the transitions listed per current state are applied; any other request, including
    /// the current status, leaves the status unchanged and returns false. Disconnected only
    /// accepts Detected, so a device must be seen again before anything else.
    /// </summary>
    protected bool SetDeviceStatus(ESimDeviceStatus newStatus)
    {
      bool allowStatusUpdate = false;

      switch (DeviceStatus)
      {
        case ESimDeviceStatus.NotConnected:
          // From NotConnected the device may go to Detected, a firmware update or the bootloader,
          // but never straight to Normal.
          allowStatusUpdate = newStatus == ESimDeviceStatus.Detected || newStatus == ESimDeviceStatus.FirmwareUpdateInProgress || newStatus == ESimDeviceStatus.BootedToBootloader;
          break;

        case ESimDeviceStatus.Disconnected:
          allowStatusUpdate = newStatus == ESimDeviceStatus.Detected;
          break;

        case ESimDeviceStatus.Detected:
          // Normal can be reached only from Detected, CalibrationInProgress or BootedToBootloader.
          allowStatusUpdate = newStatus == ESimDeviceStatus.Normal || newStatus == ESimDeviceStatus.Disconnected || newStatus == ESimDeviceStatus.UnsupportedFirmwareDetected;
          break;

        case ESimDeviceStatus.Normal:
          allowStatusUpdate = newStatus == ESimDeviceStatus.Disconnected || newStatus == ESimDeviceStatus.CalibrationInProgress || newStatus == ESimDeviceStatus.FirmwareUpdateInProgress;
          break;

        case ESimDeviceStatus.CalibrationInProgress:
          allowStatusUpdate = newStatus == ESimDeviceStatus.Disconnected || newStatus == ESimDeviceStatus.Normal;
          break;

        case ESimDeviceStatus.FirmwareUpdateInProgress:
          // A firmware update ends only as FirmwareUpdateDone or BootedToBootloader; a
          // Disconnected request during the update is refused.
          allowStatusUpdate = newStatus == ESimDeviceStatus.FirmwareUpdateDone || newStatus == ESimDeviceStatus.BootedToBootloader;
          break;

        case ESimDeviceStatus.FirmwareUpdateDone:
          allowStatusUpdate = newStatus == ESimDeviceStatus.NotConnected || newStatus == ESimDeviceStatus.Disconnected || newStatus == ESimDeviceStatus.Detected || newStatus == ESimDeviceStatus.UnsupportedFirmwareDetected || newStatus == ESimDeviceStatus.BootedToBootloader;
          break;

        case ESimDeviceStatus.UnsupportedFirmwareDetected:
          allowStatusUpdate = newStatus == ESimDeviceStatus.Disconnected || newStatus == ESimDeviceStatus.FirmwareUpdateInProgress;
          break;

        case ESimDeviceStatus.BootedToBootloader:
          // From BootedToBootloader any state may follow.
          allowStatusUpdate = true;
          break;
      }

      if (!allowStatusUpdate)
      {
        return false;
      }

      // The setter raises DeviceStatusChanged. From BootedToBootloader, a request for the same
      // status returns true but raises no event.
      DeviceStatus = newStatus;
      return true;
    }

    protected virtual void Initialization()
    {
      SetDefaultSettings();
      // Five requests are queued here, the three firmware parts and then product number and type,
      // and the transmit thread may pack them all into one report.
      GetFirmwareVersion();

      GetHardwareVersion();
    }

    protected virtual void GetFirmwareVersion()
    {
      // Resetting the parts to -1 without events means the setters see a change when the answers
      // arrive, so listeners hear the version even if it matches the one known before.
      this._firmwareVersionMajorNumber = UNKNOWN_NUMBER;
      this._firmwareVersionMinorNumber = UNKNOWN_NUMBER;
      this._firmwareVersionRevisionNumber = UNKNOWN_NUMBER;

      SendCommand(_usbCommandIdRequestData, _usbCommandIdVersionMajorNumber);
      SendCommand(_usbCommandIdRequestData, _usbCommandIdVersionMinor);
      SendCommand(_usbCommandIdRequestData, _usbCommandIdVersionRevision);
    }

    public void GetHardwareVersion()
    {
      // These are reset to null without events, for the same reason as the firmware parts.
      this._productNumber = UNKNOWN_TYPE;
      this._productType = UNKNOWN_TYPE;

      SendCommand(_usbCommandIdRequestData, _usbCommandIdProductNumber);
      SendCommand(_usbCommandIdRequestData, _usbCommandIdProductType);
    }

    protected void HandleIsUsbDeviceConnectedHasChanged(bool isDeviceConnected)
    {
      // The transition table may refuse this; a disconnect while NotConnected, for example, is
      // ignored.
      SetDeviceStatus(isDeviceConnected
        ? ESimDeviceStatus.Detected
        : ESimDeviceStatus.Disconnected);
    }
  }

  /// <summary>
  /// A single queued command: a 1-byte command ID and a 2-byte value, which take 3 bytes in a
  /// report.
  /// </summary>
  public class HidMessage
  {
    public HidMessage()
    {
    }

    public HidMessage(byte commandId, ushort value)
    {
      CommandId = commandId;
      Value = value;
    }

    public byte CommandId { get; private set; }
    public ushort Value { get; private set; }
  }
}
