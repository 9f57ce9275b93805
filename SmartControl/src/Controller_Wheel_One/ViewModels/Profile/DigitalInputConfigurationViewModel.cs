/*
 * Backs the editor for one digital input on one profile layer: the constructor takes that input's
 * configuration object from the active profile, copies its fields into private editor state and
 * keeps the two in step. WPF bindings read and write string, bool and Output properties, and the
 * value setters funnel into ValidateState, which recomputes which pickers are enabled, forces
 * dependent values, raises one change notification for every property and then calls SyncToDevice
 * to write the fields back into the input and send it through the dongle controller.
 * SyncFromDevice runs the reverse path at construction and whenever the active profile reports a
 * change, validating without writing back. When the output type on the primary layer moves to or
 * from an Fn type, the same input's Fn-layer configuration is updated and sent as well. Live
 * joystick reports drive the pressed indicators, modifier popups rewrite keyboard outputs, and
 * Dispose detaches all four subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LibEvremex.Framework;
using LibEvremex.Sim_Wheel_One;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.Protocol.Models;
using SmartControl.Controller_Wheel_One.Models;
using SmartControl.Controller_Wheel_One.ViewModels.Controls;
using SmartControl.ViewModels.Framework;
using Application = System.Windows.Application;

namespace SmartControl.Controller_Wheel_One.ViewModels.Profile
{
    public class DigitalInputConfigurationViewModel : ConfigurationViewModelBase, IDisposable
    {
        #region Constants

        /// <summary>
        /// Delay restored whenever secondary state is reset; SyncToDevice stores it in a 16-bit
        /// field.
        /// </summary>
        private const int DefaultSecondaryTriggerDelayMs = 1000;
        /// <summary>
        /// Fallback pulse length, used when pulse mode has no duration set and whenever a null
        /// duration is written to the device.
        /// </summary>
        private const int DefaultPulseDurationMs = 30;

        /// <summary>
        /// Labels shown in the edge pickers; PrimaryEdge maps this one to RisingEdge and any other
        /// string to FallingEdge.
        /// </summary>
        private static string ActivationSentence => "When pressed";
        /// <summary>
        /// Secondary counterpart of the pressed label: SecondaryEdge maps it to RisingEdge.
        /// </summary>
        private static string StillActivatedSentence => "When held";
        /// <summary>
        /// Shared by both edge lists and mapped to FallingEdge in both directions.
        /// </summary>
        private static string DeactivationSentence => "When released";

        #endregion

        #region Fields

        /// <summary>
        /// Picker items for each output, with Output entries mixed with WPF Separator objects,
        /// hence the object type; each side gets its own list instance from
        /// CreateListOfAvailableOutputs.
        /// </summary>
        private List<object> _primaryOutputs;
        private List<object> _secondaryOutputs;

        /// <summary>
        /// Choices offered in the edge pickers; the edge properties convert the chosen label back
        /// to an EActivationEdge.
        /// </summary>
        private List<string> _primaryOutputEdges;
        private List<string> _secondaryOutputEdges;

        /// <summary>
        /// Live pressed state of the chosen outputs, refreshed from joystick input reports.
        /// </summary>
        private bool _primaryOutputActive;
        /// <summary>
        /// Set by ValidateState when the matching output is not a ButtonOutput, so the pressed
        /// indicator has nothing to show.
        /// </summary>
        private bool _primaryOutputActiveUnavailable;
        private bool _secondaryOutputActive;
        private bool _secondaryOutputActiveUnavailable;

        #endregion

        #region Device-backed fields

        readonly DigitalInput _input; // The underlying hardware input this VM represents
        /// <summary>
        /// Selects the layer written by SyncToDevice and, when Primary, enables the Fn-layer
        /// mirroring in HandleOutputTypeChanged.
        /// </summary>
        readonly ELayer _layer;

        /// <summary>
        /// The output type/mode of the input, or whether it's disabled altogether
        /// </summary>
        ESecondaryFunctionType _outputType;

        /// <summary>
        /// Primary output editor state
        /// </summary>
        EActivationEdge _primaryEdge;
        /// <summary>
        /// Hold or Pulse, shown to bindings as a string through PrimaryMode.
        /// </summary>
        EActivationType _primaryMode;
        /// <summary>
        /// May be null; SyncToDevice then writes the default device type and keeps the previous
        /// device value.
        /// </summary>
        Output              _primaryOutput;
        /// <summary>
        /// ValidateState clears this while the mode is the enum's zero value and fills in 30 ms
        /// otherwise.
        /// </summary>
        uint? _primaryPulseDuration;

        /// <summary>
        /// Secondary output editor state
        /// </summary>
        uint _secondaryTriggerDelay;
        /// <summary>
        /// RisingEdge is presented as "When held"; a falling edge forces Pulse mode in
        /// ValidateState.
        /// </summary>
        EActivationEdge _secondaryEdge;
        EActivationType _secondaryMode;
        /// <summary>
        /// ValidateState fills this from the first picker entry whenever it is null.
        /// </summary>
        Output          _secondaryOutput;
        uint?           _secondaryPulseDuration;

        #endregion

        #region Property-only state

        // Enabled states
        bool _secondaryOutputTypeSettingEnabled;

        /// <summary>
        /// Enable flags for the pickers; ValidateState writes these fields directly and announces
        /// them all with one blanket notification.
        /// </summary>
        bool _primaryEdgeSettingEnabled;
        bool _primaryModeSettingEnabled;
        bool _primaryModifierSettingEnabled;
        /// <summary>
        /// Popup that edits modifier flags for the primary keyboard output; its
        /// InputSettingsChanged event rebuilds PrimaryOutput.
        /// </summary>
        ModifierKeySelectionPopupViewModel _primaryModifierSettingPopupViewModel;
        bool _primaryPulseDurationSettingEnabled;

        bool _secondaryTriggerDelaySettingEnabled;
        bool _secondaryOutputSettingEnabled;
        bool _secondaryEdgeSettingEnabled;
        bool _secondaryModeSettingEnabled;
        bool _secondaryModifierSettingEnabled;
        ModifierKeySelectionPopupViewModel _secondaryModifierSettingPopupViewModel;
        bool _secondaryPulseDurationSettingEnabled;

        /// <summary>
        /// False for the whole constructor run, so validation triggered by the placeholder
        /// assignments cannot write to the device; a readonly field may be assigned any number of
        /// times inside the constructor.
        /// </summary>
        readonly bool _isInitialized;

        #endregion

        #region Constructor

        public DigitalInputConfigurationViewModel(
            SimWheelOneDongleController dongleController,
            EDigitalInputId digitalInputId,
            ELayer layer
        )
            : base(dongleController)
        {
            _isInitialized = false;
            _layer = layer;
            // GetDigitalInput takes both ids by ref, so the parameters serve as the variables;
            // _layer has already been copied.
            _input = DongleController.ActiveProfile.GetDigitalInput(ref digitalInputId, ref layer);

            // Separator is a WPF element, so the lists are built on the UI thread; Invoke blocks
            // until done, and the lists must exist before the setters below run ValidateState,
            // which reads SecondaryOutputs.First().
            Application.Current?.Dispatcher.Invoke(() =>
            {
                PrimaryOutputs = CreateListOfAvailableOutputs();
                SecondaryOutputs = CreateListOfAvailableOutputs();
            });

            // This contains all possible states
            PrimaryOutputEdges = new() { ActivationSentence, DeactivationSentence };
            // "When held" takes the place of "When pressed" in the secondary list.
            SecondaryOutputEdges = new() { StillActivatedSentence, DeactivationSentence };

            PrimaryOutputActive = false;
            SecondaryOutputActive = false;

            // These placeholder assignments go through validating setters, but SyncToDevice
            // returns early while _isInitialized is false, and SyncFromDevice overwrites them
            // below.
            PrimaryEdge = ActivationSentence;
            PrimaryMode = Mode.Hold;
            PrimaryOutput = null;
            PrimaryPulseDuration = DefaultPulseDurationMs;
            PrimaryModifierSettingEnabled = false;
            // Popups are created before SubscribeToEvents attaches their change handlers.
            PrimaryModifierSettingPopupViewModel = new();

            SecondaryOutput = null;
            // Null matches neither Mode.Pulse nor StillActivatedSentence, so these two resolve to
            // Hold and FallingEdge.
            SecondaryMode = null;
            SecondaryEdge = null;
            SecondaryTriggerDelay = DefaultSecondaryTriggerDelayMs;
            SecondaryPulseDuration = null;
            SecondaryModifierSettingEnabled = false;
            SecondaryModifierSettingPopupViewModel = new();

            // Loads the real values from the input object and validates with sendBackToDevice
            // false, so nothing is written.
            SyncFromDevice();
            // Subscribing after the sync means the report handler reads outputs already loaded
            // from the device object.
            SubscribeToEvents();

            // From here on, every validating setter sends its change to the device.
            _isInitialized = true;
        }

        /// <summary>
        /// Runs for each joystick report; the work is marshalled synchronously onto the UI thread
        /// because the active flags raise PropertyChanged for bindings.
        /// </summary>
        private void HandleNewJoystickInputReport(JoystickInputReport report)
        {
            Application.Current?.Dispatcher.Invoke(() =>
            {
                // Values of 128 or less are read as indexes into report.Buttons; an early return
                // on the primary output also skips the secondary update.
                if (PrimaryOutput.Value > 128) return; // Not a button
                PrimaryOutputActive = report.Buttons[(int)PrimaryOutput.Value];
                if (SecondaryOutput.Value > 128) return; // Not a button
                SecondaryOutputActive = report.Buttons[(int)SecondaryOutput.Value];
            });
        }

        #endregion

        #region Events

        /// <summary>
        /// Each handler is a method group, so UnsubscribeFromEvents can detach the same delegates.
        /// </summary>
        private void SubscribeToEvents()
        {
            ((EventWrapper<object>)DongleController.ActiveProfile.ProfileChanged).Subscribe(HandleActiveProfileChanged);
            PrimaryModifierSettingPopupViewModel.InputSettingsChanged += PrimaryModifierSettingPopupViewModel_InputSettingsChanged;
            SecondaryModifierSettingPopupViewModel.InputSettingsChanged += SecondaryModifierSettingPopupViewModel_InputSettingsChanged;
            DongleController.JoystickInputReportReceived.Subscribe(HandleNewJoystickInputReport);
        }

        /// <summary>
        /// Mirrors SubscribeToEvents one for one and is called from Dispose.
        /// </summary>
        private void UnsubscribeFromEvents()
        {
            ((EventWrapper<object>)DongleController.ActiveProfile.ProfileChanged).Unsubscribe(HandleActiveProfileChanged);
            PrimaryModifierSettingPopupViewModel.InputSettingsChanged -= PrimaryModifierSettingPopupViewModel_InputSettingsChanged;
            SecondaryModifierSettingPopupViewModel.InputSettingsChanged -= SecondaryModifierSettingPopupViewModel_InputSettingsChanged;
            DongleController.JoystickInputReportReceived.Unsubscribe(HandleNewJoystickInputReport);
        }

        /// <summary>
        /// Any change to the active profile reloads this input's editor state from the device
        /// object without writing it back.
        /// </summary>
        private void HandleActiveProfileChanged(object _)
        {
            SyncFromDevice();
        }

        /// <summary>
        /// Keeps the Fn layer in step with a primary-layer choice of Fn hold or Fn toggle for the
        /// same physical input; OutputType calls it before ValidateState, and ResetToDefault calls
        /// it after its own device write.
        /// </summary>
        private void HandleOutputTypeChanged(ESecondaryFunctionType oldOutputType, ESecondaryFunctionType newOutputType)
        {
            // We're on the layer selector front
            if (_layer != ELayer.Primary) return;


            // Get Fn config (yes we want the config actually here, not the instance)
            var fnConfig = DongleController.ActiveProfile[ELayer.Fn][_input.InputId];
            
            // Fn active = yeet config into Fn config
            if (newOutputType.IsFnHoldOrToggle())
            {
                Trace.WriteLine($"{_input.InputId.GetDescription()} was changed from normal to fn - " +
                                $"also setting Fn to {newOutputType}");
                // The Fn-layer copy of the input receives the same Fn type as the primary layer.
                fnConfig.SecondaryFunctionType = newOutputType;
            }
            // Fn no longer active = reset to default, regardless of whether it was fn hold or toggle
            else if (oldOutputType.IsFnHoldOrToggle())
            {
                Trace.WriteLine($"{_input.InputId.GetDescription()} was changed from fn to normal - " +
                                "resetting Fn to default");
                // Leaving an Fn type, for example FnHold to Single, restores the Fn-layer
                // defaults.
                fnConfig.LoadDefaultSettings();
            }

            // Sent in every case that reaches this point, so a change such as Single to And on the
            // primary layer resends the Fn configuration unchanged.
            DongleController.SteerConfigurationInterface.SetDigitalInputConfiguration(fnConfig, ELayer.Fn).Apply();
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Builds the picker list with separators between the joystick, alphanumeric, numpad,
        /// function key, other, navigation and media groups; the joystick buttons come first, so
        /// when there are any, the first entry is the default that ValidateState gives a null
        /// secondary output.
        /// </summary>
        private static List<object> CreateListOfAvailableOutputs()
        {
            // Initial capacity only; the list grows if the groups hold more.
            var newList = new List<object>(512);
            newList.AddRange(AvailableOutputs.Joystick.Buttons);
            newList.AddRange(AvailableOutputs.Joystick.HatSwitches);
            newList.Add(new Separator());
            newList.AddRange(AvailableOutputs.Keyboard.Alphanumeric);
            newList.Add(new Separator());
            newList.AddRange(AvailableOutputs.Keyboard.Numpad);
            newList.Add(new Separator());
            newList.AddRange(AvailableOutputs.Keyboard.FunctionKeys);
            newList.Add(new Separator());
            newList.AddRange(AvailableOutputs.Keyboard.Other);
            newList.Add(new Separator());
            newList.AddRange(AvailableOutputs.Keyboard.NavigationCluster);
            newList.Add(new Separator());
            newList.AddRange(AvailableOutputs.Media.Keys);
            return newList;
        }

        /// <summary>
        /// A new command object is created on every read of the property.
        /// </summary>
        public ICommand ResetToDefaultCommand => new DelegateCommand(ResetToDefault);

        /// <summary>
        /// Restores defaults on the input object itself, bypassing the editor fields, writes the
        /// whole input to the device, and then lets HandleOutputTypeChanged adjust the Fn layer
        /// from the old and new types.
        /// </summary>
        private void ResetToDefault()
        {
            // Cache the current output type
            var oldFunctionType = _input.SecondaryFunctionType;

            // Load default settings for this input
            _input.LoadDefaultSettings();

            // Get the new output type
            var newFunctionType = _input.SecondaryFunctionType;

            // Write it to device
            DongleController.SteerConfigurationInterface.SetDigitalInputConfiguration(_input, _layer).Apply();

            // Call our handler for the function type changing
            HandleOutputTypeChanged(oldFunctionType, newFunctionType);
        }

        /// <summary>
        /// Rebuilds the primary keyboard output with the popup's modifier flags applied to the same
        /// key code; the field is set directly, so ValidateState is skipped and the change goes
        /// straight to the device. Outputs that are not keyboard outputs ignore the event.
        /// </summary>
        private void PrimaryModifierSettingPopupViewModel_InputSettingsChanged()
        {
            if (PrimaryOutput is not KeyboardOutput keyboardOutput) return;
            _primaryOutput = PrimaryModifierSettingPopupViewModel.ApplyToKey(keyboardOutput.KeyCode);
            OnPropertyChanged(nameof(PrimaryOutput));
            SyncToDevice();
        }
        
        /// <summary>
        /// Secondary counterpart of the primary modifier handler.
        /// </summary>
        private void SecondaryModifierSettingPopupViewModel_InputSettingsChanged()
        {
            if (SecondaryOutput is not KeyboardOutput keyboardOutput) return;
            _secondaryOutput = SecondaryModifierSettingPopupViewModel.ApplyToKey(keyboardOutput.KeyCode);
            OnPropertyChanged(nameof(SecondaryOutput));
            SyncToDevice();
        }
        
        /// <summary>
        /// The output type/mode of the primary input, or whether it's disabled altogether
        /// </summary>
        private ESecondaryFunctionType OutputType
        {
            get => _outputType;
            // Unchanged values return early, which also stops IsOutputTypeUserSelectable from
            // resending on every read; the Fn mirroring runs before ValidateState writes this
            // layer.
            set
            {
                if (_outputType == value) return;
                var old = _outputType;
                _outputType = value;
                HandleOutputTypeChanged(old, _outputType);
                ValidateState();
            }
        }

        /// <summary>
        /// Radio-button style flags: a false write is ignored, so unchecking one button changes
        /// nothing, only the newly checked button sets OutputType, and the blanket notification
        /// from ValidateState refreshes the others.
        /// </summary>
        public bool InputIsDisabled
        {
            get => OutputType == ESecondaryFunctionType.Disabled;
            set { if (value) OutputType = ESecondaryFunctionType.Disabled; }
        }

        public bool InputIsDigitalOutputSingle
        {
            get => OutputType == ESecondaryFunctionType.Single;
            set { if (value) OutputType = ESecondaryFunctionType.Single; }
        }

        public bool InputIsDigitalOutputAnd
        {
            get => OutputType == ESecondaryFunctionType.And;
            set { if (value) OutputType = ESecondaryFunctionType.And; }
        }

        public bool InputIsDigitalOutputOr
        {
            get => OutputType == ESecondaryFunctionType.Or;
            set { if (value) OutputType = ESecondaryFunctionType.Or; }
        }

        public bool InputIsFnHold
        {
            get => OutputType == ESecondaryFunctionType.FnHold;
            set { if (!value) return; OutputType = ESecondaryFunctionType.FnHold; }
        }

        public bool InputIsFnToggle
        {
            get => OutputType == ESecondaryFunctionType.FnToggle;
            set { if (!value) return; OutputType = ESecondaryFunctionType.FnToggle; }
        }

        /// <summary>
        /// True for Single, Or and And; Disabled and both Fn types are not configurable.
        /// </summary>
        public bool IsConfigurable =>
            OutputType is ESecondaryFunctionType.Single
                       or ESecondaryFunctionType.Or
                       or ESecondaryFunctionType.And;

        /// <summary>
        /// Fn types can be chosen on every layer except Fn itself.
        /// </summary>
        public bool IsFnAvailable => _layer != ELayer.Fn;

        public bool PrimaryEdgeSettingEnabled
        {
            get => _primaryEdgeSettingEnabled;
            set
            {
                if (value == _primaryEdgeSettingEnabled) return;
                _primaryEdgeSettingEnabled = value;
                OnPropertyChanged(nameof(PrimaryEdgeSettingEnabled));
            }
        }

        /// <summary>
        /// Any string other than Mode.Pulse, compared without case and including null, selects
        /// Hold; the setter raises no notification of its own and relies on the blanket one from
        /// ValidateState.
        /// </summary>
        public string PrimaryMode
        {
            get => _primaryMode switch
            {
                EActivationType.Hold => Mode.Hold,
                _ => Mode.Pulse
            };
            set
            {
                var newMode = string.Equals(value, Mode.Pulse, StringComparison.OrdinalIgnoreCase) ? EActivationType.Pulse : EActivationType.Hold;
                if (newMode == _primaryMode) return;
                _primaryMode = newMode;
                ValidateState();
            }
        }

        /// <summary>
        /// Connector word shown between the two outputs for And and Or, and empty for every other
        /// type.
        /// </summary>
        public string AndOrText => _outputType switch
        {
            ESecondaryFunctionType.And => "and,",
            ESecondaryFunctionType.Or => "or,",
            _ => string.Empty
        };

        /// <summary>
        /// Only ActivationSentence maps to RisingEdge; every other label, such as "When released",
        /// selects FallingEdge.
        /// </summary>
        public string PrimaryEdge
        {
            get => _primaryEdge switch
            {
                EActivationEdge.RisingEdge => ActivationSentence,
                _ => DeactivationSentence
            };
            set
            {
                var newEdge = string.Equals(value, ActivationSentence, StringComparison.OrdinalIgnoreCase) ? EActivationEdge.RisingEdge : EActivationEdge.FallingEdge;
                if (newEdge == _primaryEdge) return;
                _primaryEdge = newEdge;
                ValidateState();
            }
        }

        public List<string> PrimaryOutputEdges
        {
            get => _primaryOutputEdges;
            set
            {
                // Equals on lists compares references, so only a different list instance raises
                // the notification.
                if (Equals(value, _primaryOutputEdges)) return;
                _primaryOutputEdges = value;
                OnPropertyChanged(nameof(PrimaryOutputEdges));
            }
        }

        public bool PrimaryModeSettingEnabled
        {
            get => _primaryModeSettingEnabled;
            set
            {
                if (value == _primaryModeSettingEnabled) return;
                _primaryModeSettingEnabled = value;
                OnPropertyChanged(nameof(PrimaryModeSettingEnabled));
            }
        }

        public bool PrimaryModifierSettingEnabled
        {
            get => _primaryModifierSettingEnabled;
            set
            {
                if (value == _primaryModifierSettingEnabled) return;
                _primaryModifierSettingEnabled = value;
                OnPropertyChanged(nameof(PrimaryModifierSettingEnabled));
            }
        }

        public ModifierKeySelectionPopupViewModel PrimaryModifierSettingPopupViewModel
        {
            get => _primaryModifierSettingPopupViewModel;
            set
            {
                if (Equals(value, _primaryModifierSettingPopupViewModel)) return;
                _primaryModifierSettingPopupViewModel = value;
                OnPropertyChanged(nameof(PrimaryModifierSettingPopupViewModel));
            }
        }

        /// <summary>
        /// A new command per read; the popup opens through its view model's IsOpen flag.
        /// </summary>
        public ICommand ShowPrimaryModifierSettingPopup => new DelegateCommand(() =>
        {
            PrimaryModifierSettingPopupViewModel.IsOpen = true;
        });

        public ICommand ShowSecondaryModifierSettingPopup => new DelegateCommand(() =>
        {
            SecondaryModifierSettingPopupViewModel.IsOpen = true;
        });
        
        public ModifierKeySelectionPopupViewModel SecondaryModifierSettingPopupViewModel
        {
            get => _secondaryModifierSettingPopupViewModel;
            set
            {
                if (Equals(value, _secondaryModifierSettingPopupViewModel)) return;
                _secondaryModifierSettingPopupViewModel = value;
                OnPropertyChanged(nameof(SecondaryModifierSettingPopupViewModel));
            }
        }

        public List<object> PrimaryOutputs
        {
            get => _primaryOutputs;
            set
            {
                if (Equals(value, _primaryOutputs)) return;
                _primaryOutputs = value;
                OnPropertyChanged(nameof(PrimaryOutputs));
            }
        }

        /// <summary>
        /// Unlike the mode and edge setters, this one raises its own notification before
        /// validating; static Equals handles null on either side before deferring to the Output
        /// instance.
        /// </summary>
        public Output PrimaryOutput
        {
            get => _primaryOutput;
            set
            {
                if (Equals(_primaryOutput, value)) return;
                _primaryOutput = value;
                OnPropertyChanged(nameof(PrimaryOutput));
                ValidateState();
            }
        }

        /// <summary>
        /// Written from HandleNewJoystickInputReport on the UI thread.
        /// </summary>
        public bool PrimaryOutputActive
        {
            get => _primaryOutputActive;
            set
            {
                if (value == _primaryOutputActive) return;
                _primaryOutputActive = value;
                OnPropertyChanged(nameof(PrimaryOutputActive));
            }
        }

        public bool PrimaryOutputActiveUnavailable
        {
            get => _primaryOutputActiveUnavailable;
            set
            {
                if (value == _primaryOutputActiveUnavailable) return;
                _primaryOutputActiveUnavailable = value;
                OnPropertyChanged(nameof(PrimaryOutputActiveUnavailable));
            }
        }

        public bool PrimaryPulseDurationSettingEnabled
        {
            get => _primaryPulseDurationSettingEnabled;
            set
            {
                if (value == _primaryPulseDurationSettingEnabled) return;
                _primaryPulseDurationSettingEnabled = value;
                OnPropertyChanged(nameof(PrimaryPulseDurationSettingEnabled));
            }
        }

        /// <summary>
        /// Null means no pulse length; ValidateState restores 30 ms whenever pulse mode is on.
        /// </summary>
        public uint? PrimaryPulseDuration
        {
            get => _primaryPulseDuration;
            set
            {
                if (value == _primaryPulseDuration) return;
                _primaryPulseDuration = value;
                OnPropertyChanged(nameof(PrimaryPulseDuration));
                ValidateState();
            }
        }

        public bool SecondaryOutputTypeSettingEnabled
        {
            get => _secondaryOutputTypeSettingEnabled;
            set
            {
                if (value == _secondaryOutputTypeSettingEnabled) return;
                _secondaryOutputTypeSettingEnabled = value;
                OnPropertyChanged(nameof(SecondaryOutputTypeSettingEnabled));
            }
        }

        public bool SecondaryEdgeSettingEnabled
        {
            get => _secondaryEdgeSettingEnabled;
            set
            {
                if (value == _secondaryEdgeSettingEnabled) return;
                _secondaryEdgeSettingEnabled = value;
                OnPropertyChanged(nameof(SecondaryEdgeSettingEnabled));
            }
        }

        /// <summary>
        /// Millisecond delay for the secondary function; SyncToDevice casts it to ushort, which in
        /// an unchecked context keeps the low 16 bits, so 70000 becomes 4464.
        /// </summary>
        public uint SecondaryTriggerDelay
        {
            get => _secondaryTriggerDelay;
            set
            {
                if (value == _secondaryTriggerDelay) return;
                _secondaryTriggerDelay = value;
                ValidateState();
            }
        }

        public bool SecondaryTriggerDelaySettingEnabled
        {
            get => _secondaryTriggerDelaySettingEnabled;
            set
            {
                if (value == _secondaryTriggerDelaySettingEnabled) return;
                _secondaryTriggerDelaySettingEnabled = value;
                OnPropertyChanged(nameof(SecondaryTriggerDelaySettingEnabled));
            }
        }

        public string SecondaryMode
        {
            get => _secondaryMode switch
            {
                EActivationType.Hold => Mode.Hold,
                _ => Mode.Pulse
            };
            set
            {
                var newMode = string.Equals(value, Mode.Pulse, StringComparison.OrdinalIgnoreCase) ? EActivationType.Pulse : EActivationType.Hold;
                if (newMode == _secondaryMode) return;
                _secondaryMode = newMode;
                ValidateState();
            }
        }

        /// <summary>
        /// Only StillActivatedSentence maps to RisingEdge; any other string gives FallingEdge,
        /// which ValidateState pairs with a forced Pulse mode.
        /// </summary>
        public string SecondaryEdge
        {
            get => _secondaryEdge switch
            {
                EActivationEdge.RisingEdge => StillActivatedSentence,
                _ => DeactivationSentence
            };
            set
            {
                var newEdge = string.Equals(value, StillActivatedSentence, StringComparison.OrdinalIgnoreCase) ? EActivationEdge.RisingEdge : EActivationEdge.FallingEdge;
                if (newEdge == _secondaryEdge) return;
                _secondaryEdge = newEdge;
                ValidateState();
            }
        }

        public List<string> SecondaryOutputEdges
        {
            get => _secondaryOutputEdges;
            set
            {
                if (Equals(value, _secondaryOutputEdges)) return;
                _secondaryOutputEdges = value;
                OnPropertyChanged(nameof(SecondaryOutputEdges));
            }
        }

        public bool SecondaryModeSettingEnabled
        {
            get => _secondaryModeSettingEnabled;
            set
            {
                if (value == _secondaryModeSettingEnabled) return;
                _secondaryModeSettingEnabled = value;
                OnPropertyChanged(nameof(SecondaryModeSettingEnabled));
            }
        }

        public bool SecondaryOutputSettingEnabled
        {
            get => _secondaryOutputSettingEnabled;
            set
            {
                if (value == _secondaryOutputSettingEnabled) return;
                _secondaryOutputSettingEnabled = value;
                OnPropertyChanged(nameof(SecondaryOutputSettingEnabled));
            }
        }

        public bool SecondaryModifierSettingEnabled
        {
            get => _secondaryModifierSettingEnabled;
            set
            {
                if (value == _secondaryModifierSettingEnabled) return;
                _secondaryModifierSettingEnabled = value;
                OnPropertyChanged(nameof(SecondaryModifierSettingEnabled));
            }
        }

        /// <summary>
        /// On any layer other than Primary, the type is locked while the same input on the primary
        /// layer is FnHold or FnToggle; reading the property then copies that type into OutputType,
        /// which validates and syncs only when the type differs.
        /// </summary>
        public bool IsOutputTypeUserSelectable
        {
            get
            {
                if (_layer == ELayer.Primary) return true;
                // Locals are needed because GetDigitalInput takes its arguments by ref.
                var inputId = _input.InputId;
                var primaryLayer = ELayer.Primary;
                var inputFromPrimaryLayer =
                    DongleController.ActiveProfile.GetDigitalInput(ref inputId, ref primaryLayer);
                if (inputFromPrimaryLayer.SecondaryFunctionType
                    is not (ESecondaryFunctionType.FnHold or ESecondaryFunctionType.FnToggle)) 
                    return true;
                // Input is Fn on primary layer, sync ui with active config and prevent changes
                OutputType = inputFromPrimaryLayer.SecondaryFunctionType;
                return false;
            }
        }

        public List<object> SecondaryOutputs
        {
            get => _secondaryOutputs;
            set
            {
                if (Equals(value, _secondaryOutputs)) return;
                _secondaryOutputs = value;
                OnPropertyChanged(nameof(SecondaryOutputs));
            }
        }

        public Output SecondaryOutput
        {
            get => _secondaryOutput;
            set
            {
                if (Equals(value, _secondaryOutput)) return;
                _secondaryOutput = value;
                OnPropertyChanged(nameof(SecondaryOutput));
                ValidateState();
            }
        }

        public bool SecondaryOutputActive
        {
            get => _secondaryOutputActive;
            set
            {
                if (value == _secondaryOutputActive) return;
                _secondaryOutputActive = value;
                OnPropertyChanged(nameof(SecondaryOutputActive));
            }
        }

        public bool SecondaryOutputActiveUnavailable
        {
            get => _secondaryOutputActiveUnavailable;
            set
            {
                if (value == _secondaryOutputActiveUnavailable) return;
                _secondaryOutputActiveUnavailable = value;
                OnPropertyChanged(nameof(SecondaryOutputActiveUnavailable));
            }
        }

        public uint? SecondaryPulseDuration
        {
            get => _secondaryPulseDuration;
            set
            {
                if (value == _secondaryPulseDuration) return;
                _secondaryPulseDuration = value;
                OnPropertyChanged(nameof(SecondaryPulseDuration));
                ValidateState();
            }
        }

        public bool SecondaryPulseDurationSettingEnabled
        {
            get => _secondaryPulseDurationSettingEnabled;
            set
            {
                if (value == _secondaryPulseDurationSettingEnabled) return;
                _secondaryPulseDurationSettingEnabled = value;
                OnPropertyChanged(nameof(SecondaryPulseDurationSettingEnabled));
            }
        }

        /// <summary>
        /// Display name derived from the input id.
        /// </summary>
        public string InputName => _input.InputId.GetPhysicalInputAction();

        #endregion

        #region Mechanicals of validation

        /// <summary>
        /// Recomputes enable flags and dependent values from the current fields in a fixed order,
        /// with later blocks overriding flags set by earlier ones. For Single with a keyboard
        /// secondary output, the first block enables every picker, the second disables the
        /// secondary edge, mode, output, type, delay and pulse pickers, and the final lines leave
        /// the secondary modifier picker enabled.
        /// </summary>
        private void ValidateState(bool sendBackToDevice = true)
        {
            // Check if the input is disabled
            if (_outputType is ESecondaryFunctionType.Disabled or ESecondaryFunctionType.FnHold or ESecondaryFunctionType.FnToggle)
            {
                // disable all pickers
                _primaryModeSettingEnabled = false;
                _primaryEdgeSettingEnabled = false;
                _primaryModifierSettingEnabled = false;

                _secondaryEdgeSettingEnabled = false;
                _secondaryModeSettingEnabled = false;
                _secondaryModifierSettingEnabled = false;
                _secondaryOutputSettingEnabled = false;
                _secondaryTriggerDelaySettingEnabled = false;
                _secondaryPulseDurationSettingEnabled = false;

                // Reset all inner state
                _secondaryOutput = null;
                // default here is the enum's zero value.
                _secondaryMode = default;
                _secondaryEdge = default;
                _secondaryTriggerDelay = DefaultSecondaryTriggerDelayMs;
                _secondaryPulseDuration = null;
            }
            else
            {
                // Enable settings for primary
                _primaryModeSettingEnabled = true;
                _primaryEdgeSettingEnabled = true;
                _primaryModifierSettingEnabled = true;

                // Enable settings for secondary
                _secondaryEdgeSettingEnabled = true;
                _secondaryModeSettingEnabled = true;
                _secondaryModifierSettingEnabled = true;
                _secondaryOutputSettingEnabled = true;
                _secondaryTriggerDelaySettingEnabled = true;
                _secondaryPulseDurationSettingEnabled = true;
            }

            // Validate state of secondary output selector
            if (_outputType is ESecondaryFunctionType.Single)
            {
                // More secondary settings
                _secondaryEdgeSettingEnabled = false;
                _secondaryModeSettingEnabled = false;
                _secondaryOutputSettingEnabled = false;
                _secondaryOutputTypeSettingEnabled = false;
                _secondaryPulseDurationSettingEnabled = false;
                _secondaryTriggerDelaySettingEnabled = false;
            }
            else
            {
                // Enable secondary edge selector
                _secondaryOutputSettingEnabled = true;
                _secondaryModeSettingEnabled = true;
                _secondaryEdgeSettingEnabled = true;
                _secondaryOutputTypeSettingEnabled = true;
                _secondaryTriggerDelaySettingEnabled = true;
                _secondaryPulseDurationSettingEnabled = true;

                // Check state of secondary mode selector
                if (_secondaryMode == 0)
                {
                    _secondaryPulseDurationSettingEnabled = false;
                    _secondaryPulseDuration = null;
                }
                else
                {
                    _secondaryPulseDurationSettingEnabled = true;
                    _secondaryPulseDuration ??= DefaultPulseDurationMs;
                }

                // A falling secondary edge forces Pulse and locks the mode picker.
                if (_secondaryEdge == EActivationEdge.FallingEdge)
                {
                    _secondaryModeSettingEnabled = false;
                    _secondaryMode = EActivationType.Pulse;
                }
                else _secondaryModeSettingEnabled = true;
            }

            // Validate state of primary output selector
            if (_outputType is ESecondaryFunctionType.Or)
            {
                // force primary edge to always be released
                _primaryEdge = EActivationEdge.FallingEdge;
                // The edge picker stays disabled because the later edge check only touches the
                // mode picker.
                _primaryEdgeSettingEnabled = false;
                _primaryMode = EActivationType.Pulse;
                _primaryModeSettingEnabled = false;
            }

            // Check if secondary output has been set
            if (_secondaryOutput is null)
            {
                // The cast relies on the first picker item being an Output; mode, edge, delay and
                // pulse restart at their defaults together with the new output.
                _secondaryOutput = (Output)SecondaryOutputs.First();
                _secondaryMode = default;
                _secondaryEdge = default;
                _secondaryTriggerDelay = DefaultSecondaryTriggerDelayMs;
                _secondaryPulseDuration = DefaultPulseDurationMs;
            }

            // Check state of primary edge selector
            if (_primaryEdge == EActivationEdge.FallingEdge)
            {
                // A falling primary edge always pairs with Pulse, as on the secondary side.
                _primaryMode = EActivationType.Pulse;
                _primaryModeSettingEnabled = false;
            }
            else _primaryModeSettingEnabled = true;

            // Check state of primary mode selector
            if (_primaryMode == 0)
            {
                _primaryPulseDurationSettingEnabled = false;
                _primaryPulseDuration = null;
            }
            else
            {
                _primaryPulseDurationSettingEnabled = true;
                _primaryPulseDuration ??= DefaultPulseDurationMs;
            }

            // These lines override every earlier modifier flag: modifiers apply only to keyboard
            // outputs, and the pressed indicator only to button outputs.
            _primaryModifierSettingEnabled = PrimaryOutput is KeyboardOutput;
            _primaryOutputActiveUnavailable = PrimaryOutput is not ButtonOutput;
            _secondaryModifierSettingEnabled = SecondaryOutput is KeyboardOutput;
            _secondaryOutputActiveUnavailable = SecondaryOutput is not ButtonOutput;

            // Fields were written directly above, so an empty property name tells WPF bindings
            // that every property may have changed.
            OnPropertyChanged(string.Empty);

            // SyncFromDevice passes false so freshly read values are not echoed back.
            if (sendBackToDevice) SyncToDevice();
        }

        /// <summary>
        /// Copies the device object into the editor fields without using the setters, so no
        /// validation or device write happens midway; adjustments made by the final ValidateState
        /// stay local until the next edit writes them.
        /// </summary>
        private void SyncFromDevice()
        {
            _outputType = _input.SecondaryFunctionType;

            _secondaryTriggerDelay = _input.SecondaryFunctionInterval;

            _primaryMode = _input.PrimaryInputConfiguration.ActivationType;
            _primaryEdge = _input.PrimaryInputConfiguration.Edge;
            _primaryOutput = Output.FromTypeAndValue(_input.PrimaryInputConfiguration.InputDeviceType,
                _input.PrimaryInputConfiguration.InputDeviceValue);
            // Pulse lengths widen to uint here and narrow back to ushort in SyncToDevice.
            _primaryPulseDuration = (uint)_input.PrimaryInputConfiguration.PulseDuration;

            _secondaryMode = _input.SecondaryInputConfiguration.ActivationType;
            _secondaryEdge = _input.SecondaryInputConfiguration.Edge;
            _secondaryOutput = Output.FromTypeAndValue(_input.SecondaryInputConfiguration.InputDeviceType,
                _input.SecondaryInputConfiguration.InputDeviceValue);
            _secondaryPulseDuration = (uint)_input.SecondaryInputConfiguration.PulseDuration;

            // Modifier popups start from the flags already stored in keyboard outputs.
            if (PrimaryOutput is KeyboardOutput primaryKeyboardOutput) 
                PrimaryModifierSettingPopupViewModel.CurrentFlags = primaryKeyboardOutput.Modifiers;
            
            if (SecondaryOutput is KeyboardOutput secondaryKeyboardOutput) 
                SecondaryModifierSettingPopupViewModel.CurrentFlags = secondaryKeyboardOutput.Modifiers;

            // Force update general state
            ValidateState(false);
        }

        /// <summary>
        /// Writes back the values from this VM to the input state on the device
        /// </summary>
        private void SyncToDevice()
        {
            // Stops writes while the constructor is still running.
            if (!_isInitialized) return;
            
            // Set the function type and delay
            _input.SecondaryFunctionType = _outputType;
            _input.SecondaryFunctionInterval = (ushort)_secondaryTriggerDelay;

            // Set fields that have no UI associated with them
            _input.InputFilterTime = 0;

            // Set primary inputs
            _input.PrimaryInputConfiguration.ActivationType = _primaryMode;
            _input.PrimaryInputConfiguration.Edge = _primaryEdge;
            // A null output writes the default device type but keeps the previous device value.
            _input.PrimaryInputConfiguration.InputDeviceType = _primaryOutput?.Type ?? default(EInputDeviceType);
            _input.PrimaryInputConfiguration.InputDeviceValue = _primaryOutput?.Value ?? _input.PrimaryInputConfiguration.InputDeviceValue;
            // In hold mode the duration is null, and the device then receives 30 ms.
            _input.PrimaryInputConfiguration.PulseDuration = (ushort)(_primaryPulseDuration ?? DefaultPulseDurationMs);

            // Set secondary inputs
            _input.SecondaryInputConfiguration.ActivationType = _secondaryMode;
            _input.SecondaryInputConfiguration.Edge = _secondaryEdge;
            _input.SecondaryInputConfiguration.InputDeviceType = _secondaryOutput?.Type ?? default(EInputDeviceType);
            _input.SecondaryInputConfiguration.InputDeviceValue = _secondaryOutput?.Value ?? _input.SecondaryInputConfiguration.InputDeviceValue;
            _input.SecondaryInputConfiguration.PulseDuration = (ushort)(_secondaryPulseDuration ?? DefaultPulseDurationMs);

            // Sync to device
            DongleController.SteerConfigurationInterface.SetDigitalInputConfiguration(_input, _layer).Apply();
        }

        #endregion

        /// <summary>
        /// Only detaches the handlers added in SubscribeToEvents; until then, profile and joystick
        /// events keep calling this view model.
        /// </summary>
        public override void Dispose()
        {
            UnsubscribeFromEvents();
        }
    }
}
