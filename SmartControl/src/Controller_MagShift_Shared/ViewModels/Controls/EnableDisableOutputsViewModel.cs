/*
 * Mirrors the device's primary and secondary output-disable state as two bindable flags and sends
 * user changes back to the controller. A user toggle goes through a setter, which raises
 * PropertyChanged with its name, and OnPropertyChanged then sends both flags to the device.
 * Device-side changes arrive through OutputStateChanged. That handler writes the fields directly
 * and raises a nameless change, so the view refreshes without sending a command back. The class
 * also opens the preset selection window and an information popup.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using LibEvremex.Sim_MagShift_Shared;
using LibEvremex.Sim_MagShift_Shared.Enum;
using SmartControl.Controller_MagShift_Shared.Models;
using SmartControl.ViewModels.Framework;

namespace SmartControl.Controller_MagShift_Shared.ViewModels.Controls
{
    public class EnableDisableOutputsViewModel : INotifyPropertyChanged
    {
        private readonly SimMagShiftControllerBase _controller;
        private readonly PresetSelectionWindowViewModel _presetSelectionWindowViewModel;
        private bool _isEnableDisableOutputsInformationPopupOpen;
        private bool _primaryOutputsDisabled;
        private bool _secondaryOutputsDisabled;

        public EnableDisableOutputsViewModel(SimMagShiftControllerBase controller,
            PresetSelectionWindowViewModel presetSelectionWindowViewModel)
        {
            _controller = controller;
            _presetSelectionWindowViewModel = presetSelectionWindowViewModel;
            // The fields already start false, so these setter calls return early and send nothing
            // to the device during construction.
            PrimaryOutputsDisabled = false;
            SecondaryOutputsDisabled = false;
            IsEnableDisableOutputsInformationPopupOpen = false;

            _controller.OutputStateChanged.Subscribe(OutputStateChangedHandler);
        }

        public bool PrimaryOutputsDisabled
        {
            get => _primaryOutputsDisabled;
            set
            {
                if (_primaryOutputsDisabled == value)
                {
                    return;
                }

                _primaryOutputsDisabled = value;
                OnPropertyChanged(nameof(PrimaryOutputsDisabled));
            }
        }

        public bool SecondaryOutputsDisabled
        {
            get => _secondaryOutputsDisabled;
            set
            {
                if (_secondaryOutputsDisabled == value)
                {
                    return;
                }

                _secondaryOutputsDisabled = value;
                OnPropertyChanged(nameof(SecondaryOutputsDisabled));
            }
        }

        public bool IsEnableDisableOutputsInformationPopupOpen
        {
            get => _isEnableDisableOutputsInformationPopupOpen;
            set
            {
                if (_isEnableDisableOutputsInformationPopupOpen == value)
                {
                    return;
                }

                _isEnableDisableOutputsInformationPopupOpen = value;
                OnPropertyChanged(nameof(IsEnableDisableOutputsInformationPopupOpen));
            }
        }

        public string EnableDisableOutputsInformation => 
            "Your Evremex MagShift / MagShift Mini allows you to assign multiple outputs to one physical input. " +
            "This may lead to difficulties when you are configuring your device in a game.\n\n" +
            "When you try to bind a secondary output in a game, the primary output could be registered first. " +
            "This is what the \"Disable primary outputs\" function is for. It disables all primary outputs of your " +
            "MagShift (Mini) to make it easier to assign your secondary output.\n\n" +
            "The \"Disable secondary outputs\" function is useful when you have a very small delay (or no delay) between " +
            "your primary and secondary output. In this case, the game might only register the secondary output. The " +
            "\"Disable secondary outputs\" function makes it easier to assign your primary output in a game.\n\n" +
            "Don't forget to turn these functions off again!";

        public ICommand ShowPresetSelectionModalWindowCommand =>
            new DelegateCommand(() => _presetSelectionWindowViewModel.ShowWindow());

        public ICommand ShowEnableDisableOutputsInformationPopup =>
            new DelegateCommand(() => IsEnableDisableOutputsInformationPopupOpen = true);

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Writes the backing fields instead of going through the setters, then raises a change
        /// with an empty name. This refreshes every binding but skips SendCurrentStateToDevice, so
        /// device updates are not sent straight back to the device.
        /// </summary>
        private void OutputStateChangedHandler()
        {
            _primaryOutputsDisabled = _controller.OutputState.HasFlag(EOutputState.PrimaryOutputDisabled);
            _secondaryOutputsDisabled = 
                _controller.OutputState.HasFlag(EOutputState.SecondaryOutputDisabled);
            OnPropertyChanged(string.Empty);
        }

        private void SendCurrentStateToDevice()
        {
            // Each flag contributes either its disabled flag or PrimaryAndSecondaryOutputEnabled,
            // and the two are ORed. For example, with only secondary outputs disabled the call
            // sends PrimaryAndSecondaryOutputEnabled | SecondaryOutputDisabled.
            _controller.SendCommandRequestOutputDisabled(
                (PrimaryOutputsDisabled ? EOutputState.PrimaryOutputDisabled : EOutputState.PrimaryAndSecondaryOutputEnabled) |
                (SecondaryOutputsDisabled ? EOutputState.SecondaryOutputDisabled : EOutputState.PrimaryAndSecondaryOutputEnabled));
        }

        private void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

            // Any named change sends the full state. That includes a change of
            // IsEnableDisableOutputsInformationPopupOpen, which resends the current flags
            // unchanged.
            if (!string.IsNullOrEmpty(name))
            {
                SendCurrentStateToDevice();
            }
        }
    }
}
