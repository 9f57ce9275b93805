/*
 * Tracks a USB device's connection lifecycle and identity. A status state machine decides which
 * transitions are accepted, and HandleDeviceStatusChanged maps Detected to version and product
 * queries and Normal to a settings request. Version and product fields start at sentinel values
 * and are filled through protected setters that raise their change events only on real changes;
 * the three version parts also rebuild the FirmwareVersion string. Subclasses supply the command
 * ids, the settings request and the per-device profile access.
 */
namespace LibEvremex
{
    using System;
    using Interface;
    using Framework;
    using Enum;

    public abstract class UsbDeviceInformationBase : UsbDeviceControllerBase, IDeviceInformation, IEvremexDevice
    {
        /// <summary>
        /// Sentinels: -1 marks a version part not yet reported, and null marks an unknown product
        /// number or type.
        /// </summary>
        protected const int UNKNOWN_NUMBER = -1;
        protected readonly int? UNKNOWN_TYPE = null;

        private readonly string _deviceName;

        protected int _supportedFirmwareApiNumber;
        protected int _firmwareVersionMajorNumber;
        protected int _firmwareVersionMinorNumber;
        protected int _firmwareVersionRevisionNumber;
        protected int? _productNumber;
        protected int? _productType;

        /// <summary>
        /// Command ids for the data-request command and its selectors. Subclasses set them; until
        /// then zero is sent.
        /// </summary>
        protected int _usbCommandIdRequestData;
        protected int _usbCommandIdVersionMajorNumber;
        protected int _usbCommandIdVersionMinor;
        protected int _usbCommandIdVersionRevision;
        protected int _usbCommandIdProductNumber;
        protected int _usbCommandIdProductType;

        private ESimDeviceStatus _deviceStatus;

        /// <summary>
        /// Device-specific settings query, run by the status handler on Normal.
        /// </summary>
        protected abstract void RequestSettings();

        public abstract Object GetMyProfile(SimProfile simProfile);

        public abstract Guid GetMyProfileId(SimProfile simProfile);

        public abstract void UpdateMyProfile(SimProfile simProfileTarget, SimProfile simProfileSource);

        public abstract void ResetToDefaultSettings();

        public abstract void SaveProfileToEeprom(SimProfile simProfile);

        private void UpdateFirmwareVersion()
        {
            // Formats the string as major.minor.revision, so until all parts arrive it carries
            // sentinels, for example 2.-1.-1.
            FirmwareVersion.Update(
                $"{FirmwareVersionMajorNumber}.{FirmwareVersionMinorNumber}.{FirmwareVersionRevisionNumber}");
        }

        public string DeviceName => _deviceName;

        public int UsbVendorId { get; protected set; }
        public int UsbProductId { get; protected set; }

        /// <summary>
        /// True only in Normal; calibration, firmware updates and the bootloader all count as
        /// unavailable.
        /// </summary>
        public bool IsNormallyAvailable => _deviceStatus == ESimDeviceStatus.Normal;

        public ObservableValue<string> FirmwareVersion { get; protected set; }

        public int FirmwareVersionMajorNumber
        {
            get => _firmwareVersionMajorNumber;
            protected set
            {
                // An equal value returns early, so no event fires and the string is not rebuilt;
                // otherwise the change event is raised before the string update.
                if (_firmwareVersionMajorNumber == value)
                    return;

                _firmwareVersionMajorNumber = value;
                FirmwareVersionMajorNumberChanged.Raise(FirmwareVersionMajorNumber);
                UpdateFirmwareVersion();
            }
        }

        public int FirmwareVersionMinorNumber
        {
            get => _firmwareVersionMinorNumber;
            protected set
            {
                if (_firmwareVersionMinorNumber == value)
                    return;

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
                    return;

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
                // Same change-only pattern as the version setters; null means the product number
                // is unknown.
                if (_productNumber == value)
                    return;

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
                    return;

                _productType = value;
                ProductTypeChanged.Raise(_productType);
            }
        }

        public ESimDeviceStatus DeviceStatus
        {
            get => _deviceStatus;
            protected set
            {
                // Within this class only SetDeviceStatus assigns this, so subscribers see only
                // changes the transition table accepted.
                if (_deviceStatus == value)
                    return;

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

        protected virtual void SetDefaultSettings()
        {
            // Writes the backing fields directly, so no change events fire and FirmwareVersion is
            // not refreshed.
            _firmwareVersionMajorNumber = UNKNOWN_NUMBER;
            _firmwareVersionMinorNumber = UNKNOWN_NUMBER;
            _firmwareVersionRevisionNumber = UNKNOWN_NUMBER;
            _productNumber = UNKNOWN_TYPE;
            _productType = UNKNOWN_TYPE;
        }

        public bool SetDeviceAsBootedToBootloader()
        {
            // Returns false when the current status forbids the move, for example from Normal or
            // Detected.
            return SetDeviceStatus(ESimDeviceStatus.BootedToBootloader);
        }

        protected void HandleDeviceStatusChanged()
        {
            // Other statuses need no action here.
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

        protected bool SetDeviceStatus(ESimDeviceStatus requestedDeviceStatus)
        {
            // The requested status is assigned only if it is listed as a successor of the current
            // one. Requesting the current status is refused except from BootedToBootloader, so
            // Normal to Normal returns false. A current status missing from the switch refuses
            // every request.
            var allowed = false;
            switch (DeviceStatus)
            {
                case ESimDeviceStatus.NotConnected:
                    allowed = requestedDeviceStatus == ESimDeviceStatus.Detected ||
                              requestedDeviceStatus == ESimDeviceStatus.FirmwareUpdateInProgress ||
                              requestedDeviceStatus == ESimDeviceStatus.BootedToBootloader;
                    break;
                case ESimDeviceStatus.Disconnected:
                    allowed = requestedDeviceStatus == ESimDeviceStatus.Detected;
                    break;
                case ESimDeviceStatus.Detected:
                    allowed = requestedDeviceStatus == ESimDeviceStatus.Disconnected ||
                              requestedDeviceStatus == ESimDeviceStatus.Normal ||
                              requestedDeviceStatus == ESimDeviceStatus.UnsupportedFirmwareDetected;
                    break;
                case ESimDeviceStatus.Normal:
                    allowed = requestedDeviceStatus == ESimDeviceStatus.Disconnected || requestedDeviceStatus == ESimDeviceStatus.CalibrationInProgress ||
                              requestedDeviceStatus == ESimDeviceStatus.FirmwareUpdateInProgress;
                    break;
                case ESimDeviceStatus.CalibrationInProgress:
                    allowed = requestedDeviceStatus == ESimDeviceStatus.Disconnected || requestedDeviceStatus == ESimDeviceStatus.Normal;
                    break;
                case ESimDeviceStatus.FirmwareUpdateInProgress:
                    // Leaving a firmware update is limited to Done or the bootloader; Disconnected
                    // is refused here.
                    allowed = requestedDeviceStatus == ESimDeviceStatus.FirmwareUpdateDone || requestedDeviceStatus == ESimDeviceStatus.BootedToBootloader;
                    break;
                case ESimDeviceStatus.FirmwareUpdateDone:
                    allowed = requestedDeviceStatus == ESimDeviceStatus.NotConnected || requestedDeviceStatus == ESimDeviceStatus.Disconnected ||
                              requestedDeviceStatus == ESimDeviceStatus.Detected || requestedDeviceStatus == ESimDeviceStatus.UnsupportedFirmwareDetected ||
                              requestedDeviceStatus == ESimDeviceStatus.BootedToBootloader;
                    break;
                case ESimDeviceStatus.UnsupportedFirmwareDetected:
                    allowed = requestedDeviceStatus == ESimDeviceStatus.Disconnected || requestedDeviceStatus == ESimDeviceStatus.FirmwareUpdateInProgress;
                    break;
                case ESimDeviceStatus.BootedToBootloader:
                    // From BootedToBootloader any state may follow
                    allowed = true;
                    break;
            }

            if (allowed)
            {
                DeviceStatus = requestedDeviceStatus;
                return true;
            }

            return false;
        }

        protected virtual void Initialization()
        {
            // Sentinels are restored first, then the firmware queries go out, then the hardware
            // queries.
            SetDefaultSettings();
            GetFirmwareVersion();
            GetHardwareVersion();
        }

        protected virtual void GetFirmwareVersion()
        {
            // Give all version number variables their default value
            _firmwareVersionMajorNumber = UNKNOWN_NUMBER;
            _firmwareVersionMinorNumber = UNKNOWN_NUMBER;
            _firmwareVersionRevisionNumber = UNKNOWN_NUMBER;

            SendCommand(_usbCommandIdRequestData, _usbCommandIdVersionMajorNumber);
            SendCommand(_usbCommandIdRequestData, _usbCommandIdVersionMinor);
            SendCommand(_usbCommandIdRequestData, _usbCommandIdVersionRevision);
        }

        public void GetHardwareVersion()
        {
            // Give all version number variables their default value
            _productNumber = UNKNOWN_TYPE;
            _productType = UNKNOWN_TYPE;

            SendCommand(_usbCommandIdRequestData, _usbCommandIdProductNumber);
            SendCommand(_usbCommandIdRequestData, _usbCommandIdProductType);
        }

        protected void HandleIsUsbDeviceConnectedHasChanged(bool isDeviceConnected)
        {
            // The result is ignored, so a refused transition, such as a connect during
            // FirmwareUpdateInProgress, is dropped silently.
            SetDeviceStatus(
                isDeviceConnected
                    ? ESimDeviceStatus.Detected
                    : ESimDeviceStatus.Disconnected);
        }
    }
}
