using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using LibEvremex;
using LibEvremex.FirmwareUpdate;
using LibEvremex.Interface;
using LibEvremex.Sim_DisplayDash;
using LibEvremex.Sim_DisplayDash.FirmwareUpdate;
using LibEvremex.Sim_Wheel_One;
using LibEvremex.Sim_Wheel_One.FirmwareUpdate;
using SmartControl.FirmwareUpdate.ViewModel;

namespace SmartControl.FirmwareRecovery.ViewModel
{
    /// <summary>
    /// The recovery tab: the devices found in their bootloader, which need their firmware
    /// written again.
    /// </summary>
    public class FirmwareRecoveryTabViewModel : INotifyPropertyChanged
    {
        public FirmwareRecoveryTabViewModel(SimController simController)
        {
            BootloadedDevices = simController.BootloadedDevices;
            // The collection changes on the scanner's thread; only notifications are raised here.
            BootloadedDevices.CollectionChanged += (_, __) =>
            {
                OnPropertyChanged(nameof(BootloadedDevices));
                OnPropertyChanged(nameof(FirmwareUpdates));
                OnPropertyChanged(nameof(HasDevices));
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<IEvremexDevice> BootloadedDevices { get; }

        /// <summary>
        /// One firmware update wizard per device in its bootloader; each offers the device's name
        /// and the command that opens the wizard.
        /// </summary>
        public List<GenericFirmwareUpdateWindowViewModel> FirmwareUpdates =>
            BootloadedDevices.Select(device => new GenericFirmwareUpdateWindowViewModel(device, CreateFirmwareUpdater(device))).ToList();

        public bool HasDevices => BootloadedDevices.Any();

        /// <summary>
        /// The DisplayDash and the Wheel One update through MCUboot, every other device through its
        /// legacy serial bootloader.
        /// </summary>
        private static FirmwareUpdaterBase CreateFirmwareUpdater(IEvremexDevice device)
        {
            switch (device)
            {
                case SimDisplayDashController displayDash:
                    return new DisplayDashFirmwareUpdater(displayDash);
                case SimWheelOneControllerBase wheelOne:
                    return new SimWheelOneFirmwareUpdater(wheelOne);
                default:
                    return new LegacyFirmwareUpdater((UsbDeviceInformationBase)device);
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
