/*
 * Exposes a legacy USB device's firmware version as a string and the command that opens its
 * firmware update window. It refreshes FirmwareVersion and raises PropertyChanged whenever the
 * controller reports a version. The update window view model is either passed in, built with a
 * LegacyFirmwareUpdater, or built with a page type for devices that need a manual reboot.
 */
using System.Windows.Controls;
using System.Windows.Input;
using LibEvremex;
using LibEvremex.FirmwareUpdate;
using LibEvremex.Framework;
using LibEvremex.Interface;
using LibEvremex.Model;
using SmartControl.FirmwareUpdate.ViewModel;
using SmartControl.ViewModels;

namespace SmartControl.Common.ViewModels
{
    public class LegacyDeviceInfoViewModel : WarningDialogWindowLayerViewModel
    {
        public LegacyDeviceInfoViewModel(UsbDeviceInformationBase controller, GenericFirmwareUpdateWindowViewModel firmwareUpdateWindowViewModel)
        {
            _controller = controller;
            // FirmwareVersion stays null until this handler runs.
            _controller.FirmwareVersion.Observe(HandleFirmwareVersionChanged);

            _firmwareUpdateWindowViewModel = firmwareUpdateWindowViewModel;
        }

        /// <summary>
        /// By default the generic update window is used together with a LegacyFirmwareUpdater for
        /// the same controller.
        /// </summary>
        public LegacyDeviceInfoViewModel(UsbDeviceInformationBase controller)
            : this(controller, new GenericFirmwareUpdateWindowViewModel(controller, new LegacyFirmwareUpdater(controller)))
        {
            
        }

        public string? FirmwareVersion { get; private set; }
        public ICommand ShowFirmwareUpdateWindowCommand => _firmwareUpdateWindowViewModel.ShowWindowCommand;

        private void HandleFirmwareVersionChanged(in Version value)
        {
            FirmwareVersion = value.ToString();
            RaisePropertyChangedEvent(nameof(FirmwareVersion));
        }

        /// <summary>
        /// The page type must be a UserControl with a parameterless constructor, and it is passed
        /// on to the legacy update window view model.
        /// </summary>
        public static LegacyDeviceInfoViewModel CreateWithManualReboot<TRebootInstructionPage>(UsbDeviceInformationBase controller) where TRebootInstructionPage : UserControl, new()
        {
            return new LegacyDeviceInfoViewModel(controller, new LegacyFirmwareUpdateWindowViewModel<TRebootInstructionPage>(controller));
        }

        private readonly IEvremexDevice _controller;
        private readonly GenericFirmwareUpdateWindowViewModel _firmwareUpdateWindowViewModel;
    }
}
