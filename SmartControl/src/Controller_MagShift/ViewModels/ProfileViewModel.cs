/*
 * Binds the five device inputs to editable rows and keeps them in step with the controller in both
 * directions. When a row raises DeviceSyncRequired, that row's current configuration is sent to
 * the device. When the active profile reports a change for an input, the device's values are
 * loaded back into the matching row. A preset selection window writes a whole preset at once, and
 * the outputs view model is given the same controller and the same window. The constructor creates
 * the rows and the ProfileRowViewModels array before it attaches any handler, and calls
 * RegisterBaseClassEventSubscribers last.
 */
using System;
using System.Windows;
using LibEvremex.Framework;
using LibEvremex.Sim_MagShift;
using LibEvremex.Sim_MagShift.Enum;
using LibEvremex.Sim_MagShift_Shared.Enum;
using SmartControl.Controller_MagShift_Shared.ViewModels;
using SmartControl.Controller_MagShift_Shared.ViewModels.Controls;
using SmartControl.Profile.Models;
using SmartControl.Controller_MagShift.Models;

namespace SmartControl.Controller_MagShift.ViewModels
{
    public class ProfileViewModel : Controller_MagShift_Shared.ViewModels.MagShiftProfileViewModelBase
    {
        #region Private Properties

        /// <summary>
        /// This is the same controller instance that is passed to the base constructor, kept here
        /// with its concrete type for the device commands and the active profile's change streams.
        /// </summary>
        private readonly SimMagShiftController _controller;
        /// <summary>
        /// Created once in the constructor and shared with EnableDisableOutputsViewModel; the apply
        /// handler closes it before it writes a preset.
        /// </summary>
        private readonly PresetSelectionWindowViewModel _magShiftPresetSelectionWindowViewModel;

        #endregion

        #region Public Properties

        public EnableDisableOutputsViewModel EnableDisableOutputsViewModel
        {
            get => _enableDisableOutputsViewModel;
            private set
            {
                // Assigning the instance already held does nothing, so PropertyChanged is raised
                // only when the reference actually changes; the row properties below follow the
                // same pattern.
                if (_enableDisableOutputsViewModel == value) return;
                _enableDisableOutputsViewModel = value;
                OnPropertyChanged(nameof(EnableDisableOutputsViewModel));
            }
        }
        private EnableDisableOutputsViewModel _enableDisableOutputsViewModel;

        public ProfileRowViewModel LeverPullProfileRowViewModel
        {
            get => _leverPullProfileRowViewModel;
            private set
            {
                if (_leverPullProfileRowViewModel == value) return;
                _leverPullProfileRowViewModel = value;
                OnPropertyChanged(nameof(LeverPullProfileRowViewModel));
            }
        }
        private ProfileRowViewModel _leverPullProfileRowViewModel;

        public ProfileRowViewModel LeverPushProfileRowViewModel
        {
            get => _leverPushProfileRowViewModel;
            private set
            {
                if (_leverPushProfileRowViewModel == value) return;
                _leverPushProfileRowViewModel = value;
                OnPropertyChanged(nameof(LeverPushProfileRowViewModel));
            }
        }
        private ProfileRowViewModel _leverPushProfileRowViewModel;

        public ProfileRowViewModel LeftButtonProfileRowViewModel
        {
            get => _leftButtonProfileRowViewModel;
            private set
            {
                if (_leftButtonProfileRowViewModel == value) return;
                _leftButtonProfileRowViewModel = value;
                OnPropertyChanged(nameof(LeftButtonProfileRowViewModel));
            }
        }
        private ProfileRowViewModel _leftButtonProfileRowViewModel;

        public ProfileRowViewModel MiddleButtonProfileRowViewModel
        {
            get => _middleButtonProfileRowViewModel;
            private set
            {
                if (_middleButtonProfileRowViewModel == value) return;
                _middleButtonProfileRowViewModel = value;
                OnPropertyChanged(nameof(MiddleButtonProfileRowViewModel));
            }
        }
        private ProfileRowViewModel _middleButtonProfileRowViewModel;

        public ProfileRowViewModel RightButtonProfileRowViewModel
        {
            get => _rightButtonProfileRowViewModel;
            private set
            {
                if (_rightButtonProfileRowViewModel == value) return;
                _rightButtonProfileRowViewModel = value;
                OnPropertyChanged(nameof(RightButtonProfileRowViewModel));
            }
        }
        private ProfileRowViewModel _rightButtonProfileRowViewModel;

        /// <summary>
        /// Filled in the constructor in a fixed order: lever pull, lever push, left, middle, right.
        /// The base class reads the rows through this override.
        /// </summary>
        protected override ProfileRowViewModel[] ProfileRowViewModels { get; }

        #endregion

        #region Constructors

        public ProfileViewModel(
            SimMagShiftController simMagShiftController,
            SmartControlProfileController smartControlProfileController)
            : base(simMagShiftController, smartControlProfileController)
        {
            _controller = simMagShiftController;

            LeverPullProfileRowViewModel =
                ProfileRowViewModel.ForLeverPull(1);

            LeverPushProfileRowViewModel =
                ProfileRowViewModel.ForLeverPush(2);

            LeftButtonProfileRowViewModel =
                ProfileRowViewModel.ForButton("Left Button", 3);

            MiddleButtonProfileRowViewModel =
                ProfileRowViewModel.ForButton("Middle Button", 4);

            RightButtonProfileRowViewModel =
                ProfileRowViewModel.ForButton("Right Button", 5);

            // The array holds the instances assigned just above, so it must be built after all
            // five rows exist.
            ProfileRowViewModels = new[]
            {
                LeverPullProfileRowViewModel,
                LeverPushProfileRowViewModel,
                LeftButtonProfileRowViewModel,
                MiddleButtonProfileRowViewModel,
                RightButtonProfileRowViewModel
            };

            // Each lambda reads the row property when the event fires and pairs it with that row's
            // own EInputId. If a pair were mixed up, one row's settings would be written to
            // another input.
            LeverPullProfileRowViewModel.DeviceSyncRequired += () =>
                SyncToDevice(LeverPullProfileRowViewModel, EInputId.LeverPull);
            LeverPushProfileRowViewModel.DeviceSyncRequired += () =>
                SyncToDevice(LeverPushProfileRowViewModel, EInputId.LeverPush);
            LeftButtonProfileRowViewModel.DeviceSyncRequired += () =>
                SyncToDevice(LeftButtonProfileRowViewModel, EInputId.LeftButton);
            MiddleButtonProfileRowViewModel.DeviceSyncRequired += () =>
                SyncToDevice(MiddleButtonProfileRowViewModel, EInputId.MiddleButton);
            RightButtonProfileRowViewModel.DeviceSyncRequired += () =>
                SyncToDevice(RightButtonProfileRowViewModel, EInputId.RightButton);

            // The value carried by the change notification is ignored. The handler reads the
            // current settings for that input from _controller.ActiveProfile and loads them into
            // the matching row, so the device's state flows back into the view.
            _controller.ActiveProfile.InputLeverPullSettingsChanged.Subscribe(_ =>
                LeverPullProfileRowViewModel.UpdateConfigurationFromMagShiftSettings(
                    _controller.ActiveProfile.InputLeverPull));

            _controller.ActiveProfile.InputLeverPushSettingsChanged.Subscribe(_ =>
                LeverPushProfileRowViewModel.UpdateConfigurationFromMagShiftSettings(
                    _controller.ActiveProfile.InputLeverPush));

            _controller.ActiveProfile.InputLeftButtonSettingsChanged.Subscribe(_ =>
                LeftButtonProfileRowViewModel.UpdateConfigurationFromMagShiftSettings(
                    _controller.ActiveProfile.InputLeftButton));

            _controller.ActiveProfile.InputMiddleButtonSettingsChanged.Subscribe(_ =>
                MiddleButtonProfileRowViewModel.UpdateConfigurationFromMagShiftSettings(
                    _controller.ActiveProfile.InputMiddleButton));

            _controller.ActiveProfile.InputRightButtonSettingsChanged.Subscribe(_ =>
                RightButtonProfileRowViewModel.UpdateConfigurationFromMagShiftSettings(
                    _controller.ActiveProfile.InputRightButton));

            // The window is populated from MagShiftPresets.DefaultPresets.
            _magShiftPresetSelectionWindowViewModel =
                PresetSelectionWindowViewModel.ForSimMagShift(MagShiftPresets.DefaultPresets);
            _magShiftPresetSelectionWindowViewModel.ApplyPresetButtonClicked += ApplyMagShiftPresetButtonClickedHandler;

            // Created after the preset window because it receives that window along with the
            // controller.
            EnableDisableOutputsViewModel =
                new EnableDisableOutputsViewModel(_controller, _magShiftPresetSelectionWindowViewModel);

            // Called only after every row, handler and subscription is in place.
            RegisterBaseClassEventSubscribers();
        }

        #endregion

        #region Overridden Methods

        /// <summary>
        /// Turns both outputs on first (the disable flags go back to off) and then asks for the full settings.
        /// </summary>
        protected override void RequestDeviceSettings()
        {
            _controller.SendCommandRequestOutputDisabled(EOutputState.PrimaryAndSecondaryOutputEnabled);
            _controller.SendCommandGetSettings(EGetInputSetting.AllInputs);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Closes the window first, then sends one set-input command for each setting in the
        /// preset, in list order. A preset with no settings sends no input commands and only
        /// re-enables the outputs.
        /// </summary>
        private void ApplyMagShiftPresetButtonClickedHandler(
            Controller_MagShift_Shared.Models.MagShiftPresetBase userSelectedMagShiftPreset)
        {
            _magShiftPresetSelectionWindowViewModel.CloseWindow();
            userSelectedMagShiftPreset.Settings.ForEach(_controller.SendCommandSetInputSettings);
            // Turns both outputs on again after the preset has been written.
            _controller.SendCommandRequestOutputDisabled(EOutputState.PrimaryAndSecondaryOutputEnabled);
        }

        private void SyncToDevice(
            ProfileRowViewModel profileRowViewModel,
            EInputId inputId)
        {
            // The row turns its current configuration into one settings object tagged with the
            // input id cast to a byte. That object goes to the device as a single set-input
            // command.
            var settings = profileRowViewModel.GetCurrentConfigurationAsMagShiftSettings((byte)inputId);
            _controller.SendCommandSetInputSettings(settings);
        }

        #endregion
    }
}
