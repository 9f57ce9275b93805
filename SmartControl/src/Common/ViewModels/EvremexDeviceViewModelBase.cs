/*
 * Makes a device tab react to its device's status by showing a warning dialog over the whole tab
 * or clearing it. A disconnected device, an update in progress or a device in its bootloader
 * disables the controls, sets Content to a WarningDialogViewModel and blurs the window. Any other
 * status re-enables the controls, removes the blur and clears Content.
 */
using LibEvremex.Enum;
using LibEvremex.Framework;
using LibEvremex.Interface;
using SmartControl.ViewModels;
using SmartControl.ViewModels.Enum;

namespace SmartControl.Common.ViewModels
{
    public abstract class EvremexDeviceViewModelBase : WarningDialogWindowLayerViewModel
    {
        protected EvremexDeviceViewModelBase(IEvremexDevice device)
        {
            // Subscribes first, then applies the current status right away so that the tab starts
            // in the right state.
            device.DeviceStatusChanged.Subscribe(_ => HandleDeviceStatusChanged(device));
            HandleDeviceStatusChanged(device);
        }

        /// <summary>
        /// A device that is gone, in its bootloader or being updated gets a warning over its whole
        /// tab; calibration and unsupported firmware are shown by the tab's own pages.
        /// </summary>
        private void HandleDeviceStatusChanged(IEvremexDevice device)
        {
            switch (device.DeviceStatus)
            {
                case ESimDeviceStatus.NotConnected:
                case ESimDeviceStatus.Disconnected:
                    ShowWarningDialog(EWarningDialogType.Disconnected, device.DeviceName);
                    break;
                case ESimDeviceStatus.FirmwareUpdateInProgress:
                    ShowWarningDialog(EWarningDialogType.FirmwareUpdateInProgress, device.DeviceName);
                    break;
                case ESimDeviceStatus.BootedToBootloader:
                    ShowWarningDialog(EWarningDialogType.DeviceNeedsFirmwareUpdate, device.DeviceName);
                    break;
                default:
                    // Every other status, including calibration and unsupported firmware, clears
                    // the overlay.
                    IsControlsEnabled = true;
                    DisableWindowsBlur();
                    Content = null;
                    break;
            }
        }

        private void ShowWarningDialog(EWarningDialogType warningDialogType, string deviceName)
        {
            // Controls are disabled before the dialog is shown and the window is blurred.
            IsControlsEnabled = false;
            Content = new WarningDialogViewModel(warningDialogType, deviceName);
            EnableWindowBlur();
        }
    }
}
