using System.Windows.Input;
using LibEvremex.Enum;
using LibEvremex.Sim_DisplayDash;
using LibEvremex.Sim_DisplayDash.FirmwareUpdate;
using LibEvremex.Sim_DisplayDash.Protocol.Models;
using SmartControl.Common.ViewModels;
using SmartControl.FirmwareUpdate.ViewModel;
using SmartControl.Profile.Models;
using Version = LibEvremex.Model.Version;

namespace SmartControl.Controller_DisplayDash.ViewModels
{
    /// <summary>
    /// The DisplayDash tab: the device's status, the information it reports and its firmware
    /// update. The DisplayDash keeps no settings in profiles (the profile tab and the device
    /// selection leave it out), so the tab has no profile bar.
    /// </summary>
    public class ControllerDisplayDashViewModel : EvremexDeviceViewModelBase
    {
        private readonly SimDisplayDashController _controller;
        private readonly GenericFirmwareUpdateWindowViewModel _firmwareUpdateWindowViewModel;

        public ControllerDisplayDashViewModel(SimDisplayDashController controller, SmartControlProfileController smartControlProfileController) : base(controller)
        {
            _controller = controller;
            _firmwareUpdateWindowViewModel = new GenericFirmwareUpdateWindowViewModel(controller, new DisplayDashFirmwareUpdater(controller));

            // The information may have arrived before this tab was created, so the values held
            // now are taken first; observers only see later updates. The firmware version is read
            // from the device information, so it is known only once that has arrived.
            DeviceInformation = _controller.DeviceInfoGroup.DeviceInfo.GetValue();
            FirmwareVersion = DeviceInformation == null ? null : _controller.FirmwareVersion.GetValue().ToString();

            _controller.DeviceStatusChanged.Subscribe(_ => RaisePropertyChangedEvent(nameof(DeviceStatus)));
            _controller.DeviceInfoGroup.DeviceInfo.Observe(HandleDeviceInformationChanged);
            _controller.FirmwareVersion.Observe(HandleFirmwareVersionChanged);
        }

        public ESimDeviceStatus DeviceStatus => _controller.DeviceStatus;

        public DeviceInformationMessage DeviceInformation { get; private set; }

        public string FirmwareVersion { get; private set; }

        public ICommand UpdateFirmwareCommand => _firmwareUpdateWindowViewModel.ShowWindowCommand;

        private void HandleDeviceInformationChanged(in DeviceInformationMessage value)
        {
            DeviceInformation = value;
            RaisePropertyChangedEvent(nameof(DeviceInformation));
        }

        private void HandleFirmwareVersionChanged(in Version value)
        {
            FirmwareVersion = value.ToString();
            RaisePropertyChangedEvent(nameof(FirmwareVersion));
        }
    }
}
