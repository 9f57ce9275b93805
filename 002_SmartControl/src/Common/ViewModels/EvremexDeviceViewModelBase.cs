using LibEvremex.Framework;
using LibEvremex.Interface;
using SmartControl.ViewModels;

namespace SmartControl.Common.ViewModels
{
    public abstract class EvremexDeviceViewModelBase : WarningDialogWindowLayerViewModel
    {
        protected EvremexDeviceViewModelBase(IEvremexDevice device)
        {
            // Handles the current status once now, then again on every status change.
            device.DeviceStatusChanged.Subscribe(_ => HandleDeviceStatusChanged(device));
            HandleDeviceStatusChanged(device);
        }
    }
}
