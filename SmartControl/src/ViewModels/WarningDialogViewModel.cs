using SmartControl.ViewModels.Enum;

namespace SmartControl.ViewModels
{
    /// <summary>
    /// The warning laid over a device page while the device cannot be used.
    /// </summary>
    public class WarningDialogViewModel : ObservableObject
    {
        /// <summary>
        /// Both values are fixed here, so showing a different warning takes a new instance.
        /// </summary>
        public WarningDialogViewModel(EWarningDialogType warningDialogType, string deviceName)
        {
            WarningDialogType = warningDialogType;
            DeviceName = deviceName;
        }

        public EWarningDialogType WarningDialogType { get; }

        public string DeviceName { get; }

        /// <summary>
        /// Built on each read from the type and name. Any type without its own case gets the
        /// disconnected text.
        /// </summary>
        public string Message
        {
            get
            {
                switch (WarningDialogType)
                {
                    case EWarningDialogType.CalibrationInProgress:
                        return $"The {DeviceName} is being calibrated.";
                    case EWarningDialogType.FirmwareUpdateInProgress:
                        return $"The firmware of the {DeviceName} is being updated.";
                    case EWarningDialogType.UnsupportedFirmware:
                        return $"The firmware of the {DeviceName} is not supported. Please update the firmware.";
                    case EWarningDialogType.DeviceNeedsFirmwareUpdate:
                        return $"The {DeviceName} needs a firmware update.";
                    default:
                        return $"The {DeviceName} is disconnected.";
                }
            }
        }
    }
}
