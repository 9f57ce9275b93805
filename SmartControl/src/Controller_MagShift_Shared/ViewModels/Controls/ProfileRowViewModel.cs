/*
 * Holds the editable state of one input row, which has a primary output and an optional secondary
 * output, and converts that state to and from the device's Settings record. Configuration setters
 * store a value and then call ValidateState. ValidateState normalises dependent fields, enables or
 * disables the matching editors, raises one change notification for every property and raises
 * DeviceSyncRequired. Loading from Settings writes the backing fields directly and validates once
 * without a sync, so reading from the device does not echo back to it. The two modifier popups
 * feed keyboard modifier changes back into the outputs through their InputSettingsChanged events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LibEvremex.Sim_MagShift_Shared;
using LibEvremex.Sim_MagShift_Shared.Enum;
using SmartControl.ViewModels.Framework;
using SmartControl.Controller_MagShift_Shared.Models;

namespace SmartControl.Controller_MagShift_Shared.ViewModels.Controls
{
    /// <summary>
    /// The configuration properties hold display strings rather than device enums: the edge
    /// sentences, Mode values and SecondaryOutputType values. The two conversion methods map
    /// between these strings and the EFunction, EMode and EInputEvent values the device uses.
    /// </summary>
    public class ProfileRowViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Item source for the primary output picker. It mixes Output entries with Separator
        /// elements, so code reading it cannot assume every item is an Output.
        /// </summary>
        public List<object> PrimaryOutputs
        {
            get => _primaryOutputs;
            set
            {
                // The check compares references only. Assigning a new list with the same contents
                // still notifies, while changing the current list in place does not.
                if (ReferenceEquals(_primaryOutputs, value))
                    return;
                _primaryOutputs = value;
                OnPropertyChanged();
            }
        }

        public List<object> SecondaryOutputs
        {
            get => _secondaryOutputs;
            set
            {
                if (ReferenceEquals(_secondaryOutputs, value))
                    return;
                _secondaryOutputs = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The three sentences also serve as edge identifiers. The edge lists hold them, and both
        /// ValidateState and the Settings conversion compare edges against them, so the sentences
        /// must differ from one another for the edges to be told apart.
        /// </summary>
        public string ActivationSentence
        {
            get => _activationSentence;
            set
            {
                if (_activationSentence == value) return;
                _activationSentence = value;
                OnPropertyChanged();
            }
        }

        public string DeactivationSentence
        {
            get => _deactivationSentence;
            set
            {
                if (_deactivationSentence == value) return;
                _deactivationSentence = value;
                OnPropertyChanged();
            }
        }

        public string StillActivatedSentence
        {
            get => _stillActivatedSentence;
            set
            {
                if (_stillActivatedSentence == value) return;
                _stillActivatedSentence = value;
                OnPropertyChanged();
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                if (_name == value)
                    return;
                _name = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set to false in the constructor and otherwise only stored and announced; nothing else in
        /// this class reads or writes it.
        /// </summary>
        public bool PrimaryOutputActive
        {
            get => _primaryOutputActive;
            set
            {
                if (_primaryOutputActive == value)
                    return;
                _primaryOutputActive = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// ValidateState sets this to true whenever PrimaryOutput is not a ButtonOutput, so a value
        /// assigned here is overwritten on the next validation.
        /// </summary>
        public bool PrimaryOutputActiveUnavailable
        {
            get => _primaryOutputActiveUnavailable;
            set
            {
                if (_primaryOutputActiveUnavailable == value)
                    return;
                _primaryOutputActiveUnavailable = value;
                OnPropertyChanged();
            }
        }

        public bool SecondaryOutputActive
        {
            get => _secondaryOutputActive;
            set
            {
                if (_secondaryOutputActive == value)
                    return;
                _secondaryOutputActive = value;
                OnPropertyChanged();
            }
        }

        public bool SecondaryOutputActiveUnavailable
        {
            get => _secondaryOutputActiveUnavailable;
            set
            {
                if (_secondaryOutputActiveUnavailable == value)
                    return;
                _secondaryOutputActiveUnavailable = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Built once in the constructor from the sentences, so later changes to the sentence
        /// properties do not update these lists.
        /// </summary>
        public List<string> PrimaryOutputEdges
        {
            get => _primaryOutputEdges;
            set
            {
                if (ReferenceEquals(_primaryOutputEdges, value))
                    return;
                _primaryOutputEdges = value;
                OnPropertyChanged();
            }
        }

        public List<string> SecondaryOutputEdges
        {
            get => _secondaryOutputEdges;
            set
            {
                if (ReferenceEquals(_secondaryOutputEdges, value))
                    return;
                _secondaryOutputEdges = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Assigning any configuration property from here through SecondaryPulseDuration runs
        /// ValidateState. That call may rewrite this and other fields, for example forcing Pulse
        /// mode, and it raises DeviceSyncRequired.
        /// </summary>
        public string PrimaryEdge
        {
            get => _primaryEdge;
            set
            {
                if (_primaryEdge == value)
                    return;
                _primaryEdge = value;
                // No OnPropertyChanged here, because ValidateState announces every property after
                // it has normalised the state.
                ValidateState();
            }
        }

        public string PrimaryMode
        {
            get => _primaryMode;
            set
            {
                if (_primaryMode == value)
                    return;
                _primaryMode = value;
                ValidateState();
            }
        }

        public Output PrimaryOutput
        {
            get => _primaryOutput;
            set
            {
                if (Equals(_primaryOutput, value))
                    return;
                _primaryOutput = value;
                ValidateState();
            }
        }

        /// <summary>
        /// Null means no pulse duration is set. ValidateState forces null in Hold mode and fills in
        /// DefaultPulseDurationMs when Pulse mode has no value.
        /// </summary>
        public int? PrimaryPulseDuration
        {
            get => _primaryPulseDuration;
            set
            {
                if (_primaryPulseDuration == value)
                    return;
                _primaryPulseDuration = value;
                ValidateState();
            }
        }

        public string SecondaryOutputType
        {
            get => _secondaryOutputType;
            set
            {
                if (_secondaryOutputType == value)
                    return;
                _secondaryOutputType = value;
                ValidateState();
            }
        }

        /// <summary>
        /// ValidateState resets this to DefaultSecondaryTriggerDelayMs whenever the secondary type
        /// is Off, so a delay set while Off does not persist.
        /// </summary>
        public int SecondaryTriggerDelay
        {
            get => _secondaryTriggerDelay;
            set
            {
                if (_secondaryTriggerDelay == value)
                    return;
                _secondaryTriggerDelay = value;
                ValidateState();
            }
        }

        public string SecondaryEdge
        {
            get => _secondaryEdge;
            set
            {
                if (_secondaryEdge == value)
                    return;
                _secondaryEdge = value;
                ValidateState();
            }
        }

        public string SecondaryMode
        {
            get => _secondaryMode;
            set
            {
                if (_secondaryMode == value)
                    return;
                _secondaryMode = value;
                ValidateState();
            }
        }

        public Output SecondaryOutput
        {
            get => _secondaryOutput;
            set
            {
                if (Equals(_secondaryOutput, value))
                    return;
                _secondaryOutput = value;
                ValidateState();
            }
        }

        public int? SecondaryPulseDuration
        {
            get => _secondaryPulseDuration;
            set
            {
                if (_secondaryPulseDuration == value)
                    return;
                _secondaryPulseDuration = value;
                ValidateState();
            }
        }

        /// <summary>
        /// ValidateState normally computes the SettingEnabled flags by writing their backing
        /// fields, so a value set through one of these setters lasts only until the next
        /// validation.
        /// </summary>
        public bool PrimaryModeSettingEnabled
        {
            get => _primaryModeSettingEnabled;
            set
            {
                if (_primaryModeSettingEnabled == value)
                    return;
                _primaryModeSettingEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool PrimaryPulseDurationSettingEnabled
        {
            get => _primaryPulseDurationSettingEnabled;
            set
            {
                if (_primaryPulseDurationSettingEnabled == value)
                    return;
                _primaryPulseDurationSettingEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool PrimaryEdgeSettingEnabled
        {
            get => _primaryEdgeSettingEnabled;
            set
            {
                if (_primaryEdgeSettingEnabled == value)
                    return;
                _primaryEdgeSettingEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool PrimaryModifierSettingEnabled
        {
            get => _primaryModifierSettingEnabled;
            set
            {
                if (_primaryModifierSettingEnabled == value)
                    return;
                _primaryModifierSettingEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The constructor subscribes to InputSettingsChanged only on the popup instance it
        /// creates. A popup assigned here later gets no subscription from this class.
        /// </summary>
        public ModifierKeySelectionPopupViewModel PrimaryModifierSettingPopupViewModel
        {
            get => _primaryModifierSettingPopupViewModel;
            set
            {
                if (ReferenceEquals(_primaryModifierSettingPopupViewModel, value))
                    return;
                _primaryModifierSettingPopupViewModel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// ValidateState never recomputes this flag, so it keeps its initial true unless it is set
        /// here.
        /// </summary>
        public bool SecondaryOutputTypeSettingEnabled
        {
            get => _secondaryOutputTypeSettingEnabled;
            set
            {
                if (_secondaryOutputTypeSettingEnabled == value)
                    return;
                _secondaryOutputTypeSettingEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool SecondaryTriggerDelaySettingEnabled
        {
            get => _secondaryTriggerDelaySettingEnabled;
            set
            {
                if (_secondaryTriggerDelaySettingEnabled == value)
                    return;
                _secondaryTriggerDelaySettingEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool SecondaryOutputSettingEnabled
        {
            get => _secondaryOutputSettingEnabled;
            set
            {
                if (_secondaryOutputSettingEnabled == value)
                    return;
                _secondaryOutputSettingEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool SecondaryModeSettingEnabled
        {
            get => _secondaryModeSettingEnabled;
            set
            {
                if (_secondaryModeSettingEnabled == value)
                    return;
                _secondaryModeSettingEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool SecondaryEdgeSettingEnabled
        {
            get => _secondaryEdgeSettingEnabled;
            set
            {
                if (_secondaryEdgeSettingEnabled == value)
                    return;
                _secondaryEdgeSettingEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool SecondaryPulseDurationSettingEnabled
        {
            get => _secondaryPulseDurationSettingEnabled;
            set
            {
                if (_secondaryPulseDurationSettingEnabled == value)
                    return;
                _secondaryPulseDurationSettingEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool SecondaryModifierSettingEnabled
        {
            get => _secondaryModifierSettingEnabled;
            set
            {
                if (_secondaryModifierSettingEnabled == value)
                    return;
                _secondaryModifierSettingEnabled = value;
                OnPropertyChanged();
            }
        }

        public ModifierKeySelectionPopupViewModel SecondaryModifierSettingPopupViewModel
        {
            get => _secondaryModifierSettingPopupViewModel;
            set
            {
                if (ReferenceEquals(_secondaryModifierSettingPopupViewModel, value))
                    return;
                _secondaryModifierSettingPopupViewModel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Each read creates a new command. Executing it opens the popup by setting IsOpen, which
        /// requires the popup view model to be non-null.
        /// </summary>
        public ICommand ShowPrimaryModifierSettingPopup
            => new DelegateCommand(() => PrimaryModifierSettingPopupViewModel.IsOpen = true);

        public ICommand ShowSecondaryModifierSettingPopup
            => new DelegateCommand(() => SecondaryModifierSettingPopupViewModel.IsOpen = true);

        /// <summary>
        /// ValidateState raises this with an empty name to mean every property changed; other
        /// members raise it with a specific property name.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Constructors

        /// <summary>
        /// Builds a row with the given sentences and primary output, in Hold mode on the activation
        /// edge with the secondary function Off. It then normalises the state without requesting a
        /// device sync.
        /// </summary>
        public ProfileRowViewModel(string name,
            string activationSentence,
            string deactivationSentence,
            string stillActivatedSentence, Output primaryOutput)
        {
            // Separator is a WPF element bound to the thread that creates it, so the lists are
            // built on the UI dispatcher. When no Application is running, both lists stay null.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                // Each call builds a separate list with its own Separator instances, so the two
                // pickers share no separator element.
                PrimaryOutputs = CreateListOfAvailableOutputs();
                SecondaryOutputs = CreateListOfAvailableOutputs();
            });

            Name = name;
            ActivationSentence = activationSentence;
            DeactivationSentence = deactivationSentence;
            StillActivatedSentence = stillActivatedSentence;

            // Primary edges are the activation or deactivation sentence, and secondary edges are
            // the still-activated or deactivation sentence. These strings are the exact values
            // PrimaryEdge and SecondaryEdge hold.
            PrimaryOutputEdges = new List<string> { ActivationSentence, DeactivationSentence };
            SecondaryOutputEdges = new List<string> { StillActivatedSentence, DeactivationSentence };
            PrimaryOutputActive = false;
            SecondaryOutputActive = false;

            // Each setter below runs ValidateState, but no handler can be attached to
            // DeviceSyncRequired yet, so these intermediate validations send nothing. While
            // SecondaryOutputType is still null, they treat the secondary function as on and fill
            // it with defaults; the Off assignment below then clears them.
            PrimaryEdge = ActivationSentence;
            PrimaryMode = Mode.Hold;
            PrimaryOutput = primaryOutput;
            // Because PrimaryMode is Hold, ValidateState clears this value again. The primary
            // pulse duration stays null until Pulse mode is chosen, which restores 100.
            PrimaryPulseDuration = DefaultPulseDurationMs;
            PrimaryModifierSettingEnabled = false;
            PrimaryModifierSettingPopupViewModel = new ModifierKeySelectionPopupViewModel();
            PrimaryModifierSettingPopupViewModel.InputSettingsChanged += PrimaryModifierSettingPopupViewModel_InputSettingsChanged;

            // Off makes ValidateState null the secondary output, mode, edge and pulse, and reset
            // the delay. The null and default assignments that follow therefore match the current
            // values and return early.
            SecondaryOutputType = Models.SecondaryOutputType.Off;
            SecondaryOutput = null;
            SecondaryMode = null;
            SecondaryEdge = null;
            SecondaryTriggerDelay = DefaultSecondaryTriggerDelayMs;
            SecondaryPulseDuration = null;
            SecondaryModifierSettingEnabled = false;
            SecondaryModifierSettingPopupViewModel = new ModifierKeySelectionPopupViewModel();
            SecondaryModifierSettingPopupViewModel.InputSettingsChanged +=
                SecondaryModifierSettingPopupViewModel_InputSettingsChanged;

            // This final pass sets every SettingEnabled flag from the completed state and notifies
            // all bindings, still without raising DeviceSyncRequired.
            ValidateState(false);
        }

        #region Factory methods

        /// <summary>
        /// The output byte becomes a ButtonOutput, so every factory row starts with a button as its
        /// primary output, and ValidateState marks the primary active state as available.
        /// </summary>
        public static ProfileRowViewModel ForButton(string name, byte output)
            => new ProfileRowViewModel(name, "when pressed", "when released", "if still pressed",
                new ButtonOutput(output));

        /// <summary>
        /// The lever factories differ from ForButton only in their fixed names and wording; that
        /// wording becomes the edge choices offered for the row.
        /// </summary>
        public static ProfileRowViewModel ForLeverPush(byte output)
            => new ProfileRowViewModel("Lever Push", "when pushed", "when released", "if still pushed",
                new ButtonOutput(output));

        public static ProfileRowViewModel ForLeverPull(byte output)
            => new ProfileRowViewModel("Lever Pull", "when pulled", "when released", "if still pulled",
                new ButtonOutput(output));

        #endregion

        #endregion

        /// <summary>
        /// CallerMemberName supplies the calling property's name, which is why the setters call
        /// this without an argument.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }
        
        /// <summary>
        /// Raised when a change made in the UI should be written to the device. Sources are
        /// ValidateState with its default argument and the modifier popup handlers. Construction
        /// cannot reach a handler, and UpdateConfigurationFromMagShiftSettings validates with
        /// false.
        /// </summary>
        public event Action DeviceSyncRequired;

        /// <summary>
        /// Orders the entries as joystick buttons, then the keyboard groups, then media keys, with
        /// a Separator between groups. The first item is therefore the first joystick button
        /// whenever that group is not empty, and ValidateState uses the first item as the default
        /// secondary output.
        /// </summary>
        private static List<object> CreateListOfAvailableOutputs()
        {
            var outputs = new List<object>();
            outputs.AddRange(AvailableOutputs.Joystick.Buttons);
            outputs.Add(new Separator());
            outputs.AddRange(AvailableOutputs.Keyboard.Alphanumeric);
            outputs.Add(new Separator());
            outputs.AddRange(AvailableOutputs.Keyboard.Numpad);
            outputs.Add(new Separator());
            outputs.AddRange(AvailableOutputs.Keyboard.FunctionKeys);
            outputs.Add(new Separator());
            outputs.AddRange(AvailableOutputs.Keyboard.Other);
            outputs.Add(new Separator());
            outputs.AddRange(AvailableOutputs.Keyboard.NavigationCluster);
            outputs.Add(new Separator());
            outputs.AddRange(AvailableOutputs.Media.Keys);
            return outputs;
        }

        /// <summary>
        /// Normalises the configuration in a fixed order: the Or rule first, then the secondary
        /// output, then the primary output, then the modifier and availability flags. The order
        /// matters because the Or rule sets the primary edge to deactivation, which the primary
        /// block then turns into Pulse mode with a pulse duration. Pass false when the state came
        /// from the device or from construction.
        /// </summary>
        private void ValidateState(bool sendBackToDevice = true)
        {
            #region Nac

            // Under Or, the primary mode and edge are fixed. For example, Hold on the activation
            // edge becomes Pulse on the deactivation edge, and the primary block below then raises
            // the pulse duration from null to 100.
            if (string.Equals(_secondaryOutputType, Models.SecondaryOutputType.Or,
                    StringComparison.OrdinalIgnoreCase))
            {
                _primaryModeSettingEnabled = false;
                _primaryEdgeSettingEnabled = false;
                _primaryMode = Mode.Pulse;
                _primaryEdge = DeactivationSentence;
            }
            else
            {
                _primaryModeSettingEnabled = true;
                _primaryEdgeSettingEnabled = true;
            }

            #endregion

            #region Secondary output

            // Comparisons in this method are ordinal and ignore case.
            if (string.Equals(_secondaryOutputType, Models.SecondaryOutputType.Off, StringComparison.OrdinalIgnoreCase))
            {
                _secondaryOutputSettingEnabled = false;
                _secondaryModeSettingEnabled = false;
                _secondaryEdgeSettingEnabled = false;
                _secondaryTriggerDelaySettingEnabled = false;
                _secondaryPulseDurationSettingEnabled = false;

                // Clearing these values means that switching Off and back on restarts the
                // secondary output from the defaults below, not from the earlier choice.
                _secondaryOutput = null;
                _secondaryMode = null;
                _secondaryEdge = null;
                _secondaryTriggerDelay = DefaultSecondaryTriggerDelayMs;
                _secondaryPulseDuration = null;
            }
            else
            {
                _secondaryOutputSettingEnabled = true;
                _secondaryModeSettingEnabled = true;
                _secondaryEdgeSettingEnabled = true;
                _secondaryTriggerDelaySettingEnabled = true;
                _secondaryPulseDurationSettingEnabled = true;

                // A null secondary output marks a function just switched on from Off. An existing
                // output keeps its mode, edge, delay and pulse values.
                if (_secondaryOutput == null)
                {
                    // Takes the first picker entry as the default output. The cast requires that
                    // entry to be an Output rather than a Separator, and SecondaryOutputs must
                    // already be filled.
                    _secondaryOutput = (Output)SecondaryOutputs.First();
                    _secondaryMode = Mode.Hold;
                    _secondaryEdge = StillActivatedSentence;
                    _secondaryTriggerDelay = DefaultSecondaryTriggerDelayMs;
                    _secondaryPulseDuration = DefaultPulseDurationMs;
                }

                // The deactivation edge forces Pulse mode and locks the mode editor, as on the
                // primary side. This runs after the defaults are applied, so a freshly enabled
                // function on the still-activated edge stays in Hold.
                if (string.Equals(_secondaryEdge, DeactivationSentence, StringComparison.OrdinalIgnoreCase))
                {
                    _secondaryModeSettingEnabled = false;
                    _secondaryMode = Mode.Pulse;
                }
                else
                {
                    _secondaryModeSettingEnabled = true;
                }

                // Hold clears the pulse duration. Pulse keeps a duration the user set, or restores
                // 100 if it was cleared.
                if (string.Equals(_secondaryMode, Mode.Hold, StringComparison.OrdinalIgnoreCase))
                {
                    _secondaryPulseDurationSettingEnabled = false;
                    _secondaryPulseDuration = null;
                }
                else
                {
                    _secondaryPulseDurationSettingEnabled = true;
                    if (_secondaryPulseDuration == null)
                    {
                        _secondaryPulseDuration = DefaultPulseDurationMs;
                    }
                }
            }

            #endregion

            #region Primary output 

            // In the Or case this branch always applies, because the first block set the edge to
            // the deactivation sentence, so the mode editor stays disabled.
            if (string.Equals(_primaryEdge, DeactivationSentence, StringComparison.OrdinalIgnoreCase))
            {
                _primaryModeSettingEnabled = false;
                _primaryMode = Mode.Pulse;
            }
            else
            {
                _primaryModeSettingEnabled = true;
            }

            if (string.Equals(_primaryMode, Mode.Hold, StringComparison.OrdinalIgnoreCase))
            {
                _primaryPulseDurationSettingEnabled = false;
                _primaryPulseDuration = null;
            }
            else
            {
                _primaryPulseDurationSettingEnabled = true;
                if (_primaryPulseDuration == null)
                {
                    _primaryPulseDuration = DefaultPulseDurationMs;
                }
            }

            #endregion

            #region Common

            // Modifier editors are enabled only for keyboard outputs. Any other output, including
            // a null secondary output, disables them.
            _primaryModifierSettingEnabled = PrimaryOutput is KeyboardOutput;
            // The active state is marked unavailable unless the output is a ButtonOutput; a null
            // secondary output also counts as unavailable.
            _primaryOutputActiveUnavailable = !(PrimaryOutput is ButtonOutput);

            _secondaryModifierSettingEnabled = SecondaryOutput is KeyboardOutput;
            _secondaryOutputActiveUnavailable = !(SecondaryOutput is ButtonOutput);

            #endregion

            // An empty property name tells WPF bindings that every property changed. This is
            // needed because the fields above were written without going through their setters.
            OnPropertyChanged(string.Empty);

            // The sync runs after the notification, so handlers see the normalised state.
            if (sendBackToDevice)
                DeviceSyncRequired?.Invoke();
        }

        #region State convert

        /// <summary>
        /// Builds the device format from the current UI state. Anything not recognised falls back
        /// to Single, Hold or Gamepad.
        /// </summary>
        public Settings GetCurrentConfigurationAsMagShiftSettings(byte inputId)
        {
            // String equality here is ordinal and case-sensitive. Off, or any value that matches
            // neither And nor Or, gives EFunction.Single.
            var func = SecondaryOutputType == Models.SecondaryOutputType.And ? EFunction.And :
                SecondaryOutputType == Models.SecondaryOutputType.Or ? EFunction.Or :
                EFunction.Single;

            // The int delay is cast to ushort, which in an unchecked context keeps only the low 16
            // bits. The default 1000 passes unchanged, while 70000 would become 4464.
            var timer = (ushort)SecondaryTriggerDelay;

            var primaryInputMode = PrimaryMode == Mode.Pulse ? EMode.Pulse : EMode.Hold;
            var primaryInputDeviceType = PrimaryOutput is MediaOutput ? EInputDeviceType.ConsumerMedia :
                PrimaryOutput is KeyboardOutput ? EInputDeviceType.Keyboard :
                EInputDeviceType.Gamepad;
            // There is no null fallback on this side. It relies on PrimaryOutput being set, which
            // the constructor and UpdateConfigurationFromMagShiftSettings do and ValidateState
            // leaves alone.
            var primaryInputDevice = PrimaryOutput.Value;
            // Any edge other than the activation sentence is sent as FallingEdge.
            var primaryInputActivationEdge = PrimaryEdge == ActivationSentence ? EInputEvent.RisingEdge : EInputEvent.FallingEdge;
            // Hold mode leaves the pulse duration null, so the device still receives 100 in that
            // case. The same ushort narrowing as the delay applies.
            var primaryInputPulseDuration = (ushort)(PrimaryPulseDuration ?? DefaultPulseDurationMs);
            var primaryInput = new InputConfiguration(primaryInputMode, primaryInputDeviceType,
                primaryInputDevice, primaryInputActivationEdge, primaryInputPulseDuration);

            // SecondaryMode is null when the function is Off, which maps to Hold.
            var secondaryInputMode = SecondaryMode == Mode.Pulse ? EMode.Pulse : EMode.Hold;
            var secondaryInputDeviceType =  SecondaryOutput is MediaOutput ? EInputDeviceType.ConsumerMedia :
                SecondaryOutput is KeyboardOutput ? EInputDeviceType.Keyboard :
                EInputDeviceType.Gamepad;
            // When the secondary function is Off, the output is null and goes out as Gamepad with
            // value 0. The edge is null too, so it is sent as FallingEdge.
            var secondaryInputDevice = SecondaryOutput?.Value ?? default(byte);
            // Only the still-activated sentence gives RisingEdge, which mirrors the reverse
            // mapping in UpdateConfigurationFromMagShiftSettings.
            var secondaryInputActivationEdge = SecondaryEdge == StillActivatedSentence ? EInputEvent.RisingEdge : EInputEvent.FallingEdge;
            // Null when the function is Off or the mode is Hold, so 100 is sent in both cases.
            var secondaryInputPulseDuration = (ushort)(SecondaryPulseDuration ?? DefaultPulseDurationMs);
            var secondaryInput = new InputConfiguration(secondaryInputMode, secondaryInputDeviceType,
                secondaryInputDevice, secondaryInputActivationEdge, secondaryInputPulseDuration);

            // InputId is a plain cast of the caller's byte to EInputId, with no range check here.
            return new Settings
            {
                InputId = (EInputId)inputId, SecondaryFunctionType = func, SecondaryFunctionActivationTime = timer,
                PrimaryInputConfiguration = primaryInput,
                SecondaryInputConfiguration = secondaryInput
            };
        }

        /// <summary>
        /// Loads a device record into the row. Backing fields are written directly because each
        /// configuration setter would run ValidateState with a sync and send partial state back to
        /// the device. A single ValidateState(false) at the end normalises the state and refreshes
        /// bindings instead.
        /// </summary>
        public void UpdateConfigurationFromMagShiftSettings(Settings settings)
        {
            // Single, or any other function value, loads as Off, so ValidateState then discards
            // the secondary fields read below.
            _secondaryOutputType = settings.SecondaryFunctionType == EFunction.And ? Models.SecondaryOutputType.And :
                settings.SecondaryFunctionType == EFunction.Or ? Models.SecondaryOutputType.Or :
                Models.SecondaryOutputType.Off;
            // Stored as received, with no range check.
            _secondaryTriggerDelay = settings.SecondaryFunctionActivationTime;
            _primaryMode = settings.PrimaryInputConfiguration.Mode == EMode.Pulse ? Mode.Pulse : Mode.Hold;
            // The keyboard branch passes the whole device value to KeyboardOutput, while media and
            // button values are narrowed to a byte first. Any device type other than ConsumerMedia
            // or Keyboard loads as a ButtonOutput.
            _primaryOutput = settings.PrimaryInputConfiguration.InputDeviceType == EInputDeviceType.ConsumerMedia
                ? new MediaOutput((MediaOutput.MediaKeys)(byte)settings.PrimaryInputConfiguration.InputDeviceValue)
                : settings.PrimaryInputConfiguration.InputDeviceType == EInputDeviceType.Keyboard
                    ? (Output)new KeyboardOutput(settings.PrimaryInputConfiguration.InputDeviceValue)
                    : new ButtonOutput((byte)settings.PrimaryInputConfiguration.InputDeviceValue);
            // A rising edge maps back to the activation sentence and any other edge to the
            // deactivation sentence, mirroring GetCurrentConfigurationAsMagShiftSettings. Under
            // Or, ValidateState forces deactivation regardless.
            _primaryEdge = settings.PrimaryInputConfiguration.ActivationEdge == EInputEvent.RisingEdge
                ? ActivationSentence
                : DeactivationSentence;
            // A Hold record still carries a pulse value, and ValidateState clears it to null when
            // the mode is Hold.
            _primaryPulseDuration = settings.PrimaryInputConfiguration.PulseDuration;

            _secondaryMode = settings.SecondaryInputConfiguration.Mode == EMode.Pulse ? Mode.Pulse : Mode.Hold;
            _secondaryOutput = settings.SecondaryInputConfiguration.InputDeviceType == EInputDeviceType.ConsumerMedia
                ? new MediaOutput((MediaOutput.MediaKeys)(byte)settings.SecondaryInputConfiguration.InputDeviceValue)
                : settings.SecondaryInputConfiguration.InputDeviceType == EInputDeviceType.Keyboard
                    ? (Output)new KeyboardOutput(settings.SecondaryInputConfiguration.InputDeviceValue)
                    : new ButtonOutput((byte)settings.SecondaryInputConfiguration.InputDeviceValue);
            _secondaryEdge = settings.SecondaryInputConfiguration.ActivationEdge == EInputEvent.RisingEdge
                ? StillActivatedSentence
                : DeactivationSentence;
            _secondaryPulseDuration = settings.SecondaryInputConfiguration.PulseDuration;

            // Passes the loaded keyboard output's modifiers to the popup so its selection matches
            // the device. Other output types leave the popup flags unchanged.
            if (PrimaryOutput is KeyboardOutput primaryKeyboardOutput)
            {
                PrimaryModifierSettingPopupViewModel.CurrentFlags = primaryKeyboardOutput.Modifiers;
            }

            if (SecondaryOutput is KeyboardOutput secondaryKeyboardOutput)
            {
                SecondaryModifierSettingPopupViewModel.CurrentFlags = secondaryKeyboardOutput.Modifiers;
            }

            // Also drops the secondary values when the function is Off and applies the Or and Hold
            // rules to the loaded values, without raising DeviceSyncRequired.
            ValidateState(false);
        }

        #endregion

        #region Modifier keyboard selection event

        /// <summary>
        /// Runs when the primary popup's modifier selection changes, and rebuilds the output from
        /// the current key code with the popup's modifiers applied. Does nothing when the primary
        /// output is not a KeyboardOutput.
        /// </summary>
        private void PrimaryModifierSettingPopupViewModel_InputSettingsChanged()
        {
            if (PrimaryOutput is KeyboardOutput output)
            {
                // The field is written directly, so ValidateState does not run and only
                // PrimaryOutput is announced below.
                _primaryOutput = PrimaryModifierSettingPopupViewModel.ApplyToKey(output.KeyCode);

                OnPropertyChanged(nameof(PrimaryOutput));

                // Unlike a loaded configuration, a modifier change made in the popup is sent to
                // the device.
                DeviceSyncRequired?.Invoke();
            }
        }

        /// <summary>
        /// Secondary counterpart of the handler above, with the same keyboard-only check and the
        /// same direct field write.
        /// </summary>
        private void SecondaryModifierSettingPopupViewModel_InputSettingsChanged()
        {
            if (SecondaryOutput is KeyboardOutput output)
            {
                _secondaryOutput = SecondaryModifierSettingPopupViewModel.ApplyToKey(output.KeyCode);

                OnPropertyChanged(nameof(SecondaryOutput));

                DeviceSyncRequired?.Invoke();
            }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Used whenever a pulse duration has to be filled in or sent and none is set.
        /// </summary>
        private const int DefaultPulseDurationMs = 100;
        /// <summary>
        /// The delay restored whenever the secondary function is Off or freshly enabled.
        /// </summary>
        private const int DefaultSecondaryTriggerDelayMs = 1000;

        private string _activationSentence;
        private string _deactivationSentence;
        private string _name;
        private string _primaryEdge;
        private string _primaryMode;
        private bool _primaryModifierSettingEnabled;
        private ModifierKeySelectionPopupViewModel _primaryModifierSettingPopupViewModel;
        private Output _primaryOutput;
        private bool _primaryOutputActive;
        private bool _primaryOutputActiveUnavailable;
        private List<string> _primaryOutputEdges;
        private List<object> _primaryOutputs;
        private int? _primaryPulseDuration;
        private string _secondaryEdge;
        private string _secondaryMode;
        private bool _secondaryModifierSettingEnabled;
        private ModifierKeySelectionPopupViewModel _secondaryModifierSettingPopupViewModel;
        private Output _secondaryOutput;
        private bool _secondaryOutputActive;
        private bool _secondaryOutputActiveUnavailable;
        private List<string> _secondaryOutputEdges;
        private List<object> _secondaryOutputs;
        private string _secondaryOutputType;
        private int? _secondaryPulseDuration;
        private int _secondaryTriggerDelay;
        private string _stillActivatedSentence;

        /// <summary>
        /// These flags start true. The constructor's ValidateState sets all of them except
        /// _secondaryOutputTypeSettingEnabled to values derived from the state.
        /// </summary>
        private bool _primaryEdgeSettingEnabled = true;
        private bool _primaryModeSettingEnabled = true;
        private bool _primaryPulseDurationSettingEnabled = true;
        private bool _secondaryEdgeSettingEnabled = true;
        private bool _secondaryModeSettingEnabled = true;
        private bool _secondaryOutputSettingEnabled = true;
        private bool _secondaryOutputTypeSettingEnabled = true;
        private bool _secondaryPulseDurationSettingEnabled = true;
        private bool _secondaryTriggerDelaySettingEnabled = true;

        #endregion
    }
}
