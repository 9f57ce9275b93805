/*
 * Shared profile-view logic for MagShift devices. It follows the device status to enable or
 * disable the controls and to show a firmware warning dialog with window blur. When a button
 * report arrives, it updates the active state of rows whose outputs are controller buttons.
 * Subclasses supply the rows and the settings request, and must call
 * RegisterBaseClassEventSubscribers themselves, because the constructor only stores the
 * controller.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Windows;
using LibEvremex.Enum;
using LibEvremex.Sim_MagShift_Shared;
using SmartControl.Controller_MagShift_Shared.Models;
using SmartControl.Controller_MagShift_Shared.ViewModels.Controls;
using SmartControl.Profile.Models;
using SmartControl.ViewModels;
using SmartControl.ViewModels.Enum;

namespace SmartControl.Controller_MagShift_Shared.ViewModels
{
    public abstract class MagShiftProfileViewModelBase : ProfileViewModelBase
    {
        private readonly SimMagShiftControllerBase _controller;

        protected abstract ProfileRowViewModel[] ProfileRowViewModels { get; }

        protected abstract void RequestDeviceSettings();

        protected MagShiftProfileViewModelBase(SimMagShiftControllerBase deviceController,
            SmartControlProfileController smartControlProfileController)
            : base(deviceController, smartControlProfileController)
        {
            _controller = deviceController;
        }

        /// <summary>
        /// Runs the status handler once after subscribing, so the view matches the current status
        /// without waiting for the next change.
        /// </summary>
        protected void RegisterBaseClassEventSubscribers()
        {
            _controller.DeviceStatusChanged.Subscribe(_ =>
                HandleDeviceStatusChanged());

            _controller.ButtonInputReportReceived.Subscribe(ButtonStateChangedHandler);

            HandleDeviceStatusChanged();
        }

        /// <summary>
        /// Buttons are numbered from 1 and map to bit Value - 1 of the report. For example, button
        /// 3 reads bit 2 and is skipped when the report holds fewer than 3 bits.
        /// </summary>
        private void ButtonStateChangedHandler(BitArray buttonState)
        {
            if (buttonState.Length == 0)
            {
                return;
            }

            foreach (var viewModel in ProfileRowViewModels)
            {
                if (viewModel.PrimaryOutput is ButtonOutput primaryButton
                    && buttonState.Length >= primaryButton.Value)
                {
                    // The row properties are set through the application dispatcher as queued
                    // work, not directly on the calling thread.
                    Application.Current.Dispatcher.InvokeAsync(() =>
                        viewModel.PrimaryOutputActive = buttonState.Get(primaryButton.Value - 1));
                }

                if (viewModel.SecondaryOutput is ButtonOutput secondaryButton
                    && buttonState.Length >= secondaryButton.Value)
                {
                    Application.Current.Dispatcher.InvokeAsync(() =>
                        viewModel.SecondaryOutputActive = buttonState.Get(secondaryButton.Value - 1));
                }
            }
        }

        private void HandleDeviceStatusChanged()
        {
            switch (_controller.DeviceStatus)
            {
                // Only Normal status requests the device settings, so each return to Normal
                // reloads them.
                case ESimDeviceStatus.Normal:
                    RequestDeviceSettings();
                    IsControlsEnabled = true;
                    DisableWindowsBlur();
                    Content = null;
                    break;
                // Disconnected and Detected disable the controls and drop any dialog without requesting
                // settings; statuses not listed here leave the view unchanged.
                case ESimDeviceStatus.Disconnected:
                case ESimDeviceStatus.Detected:
                    IsControlsEnabled = false;
                    DisableWindowsBlur();
                    Content = null;
                    break;
                case ESimDeviceStatus.UnsupportedFirmwareDetected:
                    IsControlsEnabled = false;
                    Content = null;
                    // The warning becomes Content and blur is enabled. Both stay until a later
                    // Normal, Disconnected or Detected status clears them.
                    Content = new WarningDialogViewModel(EWarningDialogType.UnsupportedFirmware,
                        _controller.DeviceName);
                    EnableWindowBlur();
                    break;
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            RaisePropertyChangedEvent(propertyName);
    }
}
