/*
 * Binds the MagShift Mini's two lever inputs to profile rows and keeps the rows and the device in
 * step in both directions. An edit in a row raises DeviceSyncRequired, which turns that row's
 * configuration into settings for its input and sends them to the controller. A change to the
 * controller's active profile pushes the new lever settings back into the matching row. A preset
 * selection window, shared with the outputs view model, sends every setting of the chosen preset
 * and then re-enables all outputs.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using LibEvremex.Sim_MagShift_Mini;
using LibEvremex.Sim_MagShift_Mini.Enum;
using LibEvremex.Sim_MagShift_Shared.Enum;
using SmartControl.Controller_MagShift_Mini.Models;
using SmartControl.Controller_MagShift_Shared.ViewModels;
using SmartControl.Controller_MagShift_Shared.ViewModels.Controls;
using SmartControl.Profile.Models;

namespace SmartControl.Controller_MagShift_Mini.ViewModels
{
    public class ProfileViewModel : MagShiftProfileViewModelBase
    {
        /// <summary>
        /// Same object passed to the base constructor, kept with its MagShift Mini type for the
        /// Mini-specific commands and ActiveProfile.
        /// </summary>
        private readonly SimMagShiftMiniController _controller;

        private readonly PresetSelectionWindowViewModel _magShiftMiniPresetSelectionWindowViewModel;
        private EnableDisableOutputsViewModel _enableDisableOutputsViewModel;
        private ProfileRowViewModel _leverPullProfileRowViewModel;
        private ProfileRowViewModel _leverPushProfileRowViewModel;

        public ProfileViewModel(SimMagShiftMiniController simMagShiftMiniController,
            SmartControlProfileController smartControlProfileController)
            : base(simMagShiftMiniController, smartControlProfileController)
        {
            _controller = simMagShiftMiniController;
            
            // The rows are created first because the sync handlers, the profile subscriptions and
            // ProfileRowViewModels below all read these properties.
            LeverPullProfileRowViewModel = ProfileRowViewModel.ForLeverPull(1);
            LeverPushProfileRowViewModel = ProfileRowViewModel.ForLeverPush(2);

            ProfileRowViewModels = new[]
            {
                LeverPullProfileRowViewModel, LeverPushProfileRowViewModel
            };

            // Attach device sync handlers
            LeverPullProfileRowViewModel.DeviceSyncRequired += () => {
                // Each row is paired with a fixed input id here; swapping the ids would send one
                // lever's configuration to the other lever.
                InputSettingsChangedHandler(LeverPullProfileRowViewModel, EInputId.LeverPull);
            };
            LeverPushProfileRowViewModel.DeviceSyncRequired += () => {
                InputSettingsChangedHandler(LeverPushProfileRowViewModel, EInputId.LeverPush);
            };

            // Subscribes on the profile present at construction and ignores the notification
            // payload; the handler reads ActiveProfile.InputLeverPull when the change arrives and
            // copies it into the pull row.
            _controller.ActiveProfile.InputLeverPullSettingsChanged.Subscribe(_ =>
            {
                LeverPullProfileRowViewModel.UpdateConfigurationFromMagShiftSettings(_controller.ActiveProfile.InputLeverPull);
            });
            _controller.ActiveProfile.InputLeverPushSettingsChanged.Subscribe(_ =>
            {
                LeverPushProfileRowViewModel.UpdateConfigurationFromMagShiftSettings(_controller.ActiveProfile.InputLeverPush);
            });

            _magShiftMiniPresetSelectionWindowViewModel =
                PresetSelectionWindowViewModel.ForSimMagShiftMini(MagShiftMiniPresets.DefaultPresets);
            _magShiftMiniPresetSelectionWindowViewModel.ApplyPresetButtonClicked +=
                ApplyMagShiftMiniPresetButtonClickedHandler;

            EnableDisableOutputsViewModel = new EnableDisableOutputsViewModel(_controller, _magShiftMiniPresetSelectionWindowViewModel);

            // Runs last, after the rows, ProfileRowViewModels, the subscriptions and the outputs
            // view model all exist.
            RegisterBaseClassEventSubscribers();
        }

        public EnableDisableOutputsViewModel EnableDisableOutputsViewModel
        {
            get => _enableDisableOutputsViewModel;
            private set
            {
                // Skips PropertyChanged when the same instance is assigned again; the two row
                // properties below follow the same rule.
                if (_enableDisableOutputsViewModel == value)
                {
                    return;
                }

                _enableDisableOutputsViewModel = value;
                OnPropertyChanged(nameof(EnableDisableOutputsViewModel));
            }
        }

        public ProfileRowViewModel LeverPullProfileRowViewModel
        {
            get => _leverPullProfileRowViewModel;
            private set
            {
                if (_leverPullProfileRowViewModel == value)
                {
                    return;
                }

                _leverPullProfileRowViewModel = value;
                OnPropertyChanged(nameof(LeverPullProfileRowViewModel));
            }
        }

        public ProfileRowViewModel LeverPushProfileRowViewModel
        {
            get => _leverPushProfileRowViewModel;
            private set
            {
                if (_leverPushProfileRowViewModel == value)
                {
                    return;
                }

                _leverPushProfileRowViewModel = value;
                OnPropertyChanged(nameof(LeverPushProfileRowViewModel));
            }
        }

        /// <summary>
        /// Get-only, so it is set once in the constructor, with the pull row first and the push row
        /// second.
        /// </summary>
        protected override ProfileRowViewModel[] ProfileRowViewModels { get; }

        /// <summary>
        /// Turns every output on (the disable flags go back to off), then asks for the settings of
        /// every input.
        /// </summary>
        protected override void RequestDeviceSettings()
        {
            _controller.SendCommandRequestOutputDisabled(EOutputState.PrimaryAndSecondaryOutputEnabled);
            _controller.SendCommandGetSettings(EGetInputSetting.AllInputs);
        }

        private void ApplyMagShiftMiniPresetButtonClickedHandler(
            Controller_MagShift_Shared.Models.MagShiftPresetBase userSelectedMagShiftPreset)
        {
            _magShiftMiniPresetSelectionWindowViewModel.CloseWindow();
            // The window closes before any command goes out; then one set command is sent for each
            // preset setting, in list order.
            userSelectedMagShiftPreset.Settings.ForEach(_controller.SendCommandSetInputSettings);
            // Every output is turned on again only after all the preset settings have
            // been sent.
            _controller.SendCommandRequestOutputDisabled(EOutputState.PrimaryAndSecondaryOutputEnabled);
        }
        
        private void InputSettingsChangedHandler(ProfileRowViewModel profileRowViewModel, EInputId inputId)
        {
            // The byte value of inputId marks which input the settings apply to, and the result is
            // passed to the controller unchanged.
            var settings = profileRowViewModel.GetCurrentConfigurationAsMagShiftSettings((byte)inputId);
            _controller.SendCommandSetInputSettings(settings);
        }
    }
}
