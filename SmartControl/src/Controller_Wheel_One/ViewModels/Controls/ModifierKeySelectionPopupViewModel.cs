using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

using SmartControl.Controller_Wheel_One.Models;
using SmartControl.Hid.Keyboard;
using SmartControl.ViewModels.Framework;

namespace SmartControl.Controller_Wheel_One.ViewModels.Controls
{
    /// <summary>
    /// A <see cref="ModifierKeySelectionPopupView"/>'s viewmodel
    /// </summary>
    public class ModifierKeySelectionPopupViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// INotifyPropertyChanged impl.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Event that signals that the bound value has changed.
        /// </summary>
        public event Action InputSettingsChanged;

        /// <summary>
        /// Implements <see cref="INotifyPropertyChanged"/>'s OnPropertyChanged event handler
        /// </summary>
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // An empty propertyName tells WPF bindings that every property of this object changed.
            // CurrentFlags and ClearSelectionCommand rely on that to refresh all checkboxes with
            // one call.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Constructor. 
        /// </summary>
        public ModifierKeySelectionPopupViewModel()
        {
            // The fields already default to false, so each setter here returns at its equality
            // check and no events are raised during construction.
            IsOpen = false;

            //left-right modifiers
            IsLeftControlChecked = false;
            IsRightControlChecked = false;
            IsLeftAltChecked = false;
            IsRightAltChecked = false;
            IsLeftShiftChecked = false;
            IsRightShiftChecked = false;
            IsLeftWinChecked = false;
            IsRightWinChecked = false;
        }

        /// <summary>
        /// Applies the given key to all currently checked left- and right modifiers
        /// </summary>
        /// <param name="key">The key to apply the modifiers to</param>
        public KeyboardOutput ApplyToKey(byte key)
        {
            // Uses the flags as they are at call time. Later checkbox changes do not alter an
            // output already built.
            return new KeyboardOutput(CurrentFlags, key);
        }

        /// <summary>
        /// a bitmask for the currently selected modifier flags
        /// </summary>
        public EModifierMasks CurrentFlags
        {
            get
            {
                var modifierFlags = (EModifierMasks)EModifierMasks.None;

                // Each checked box adds its own mask and an unchecked one adds None, so Left Ctrl
                // plus Right Shift gives LeftCtrl | RightShift.
                modifierFlags |= (IsLeftControlChecked ? EModifierMasks.LeftCtrl : EModifierMasks.None) |
                                 (IsLeftShiftChecked ? EModifierMasks.LeftShift : EModifierMasks.None) |
                                 (IsLeftAltChecked ? EModifierMasks.LeftAlt : EModifierMasks.None) |
                                 (IsLeftWinChecked ? EModifierMasks.LeftGui : EModifierMasks.None) |

                                 (IsRightControlChecked ? EModifierMasks.RightCtrl : EModifierMasks.None) |
                                 (IsRightShiftChecked ? EModifierMasks.RightShift : EModifierMasks.None) |
                                 (IsRightAltChecked ? EModifierMasks.RightAlt : EModifierMasks.None) |
                                 (IsRightWinChecked ? EModifierMasks.RightGui : EModifierMasks.None);

                return modifierFlags;
            }
            set
            {
                // Writes the fields directly instead of the properties, so no per-property
                // notifications and no InputSettingsChanged are raised. Only the eight masks are
                // read, so any other bits in value are dropped.
                _isLeftControlChecked = value.HasFlag(EModifierMasks.LeftCtrl);
                _isRightControlChecked = value.HasFlag(EModifierMasks.RightCtrl);
                _isLeftAltChecked = value.HasFlag(EModifierMasks.LeftAlt);
                _isRightAltChecked = value.HasFlag(EModifierMasks.RightAlt);
                _isLeftShiftChecked = value.HasFlag(EModifierMasks.LeftShift);
                _isRightShiftChecked = value.HasFlag(EModifierMasks.RightShift);
                _isLeftWinChecked = value.HasFlag(EModifierMasks.LeftGui);
                _isRightWinChecked = value.HasFlag(EModifierMasks.RightGui);

                // One refresh covers all bindings, HasItemsSelected included.
                OnPropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// Command fired when user clears the selected modifiers
        /// </summary>
        public ICommand ClearSelectionCommand => new DelegateCommand(() =>
        {
            // The property body builds a new command on every read. The fields are cleared
            // directly so that InputSettingsChanged below fires once, even when nothing was
            // selected.
            _isLeftControlChecked = false;
            _isRightControlChecked = false;
            _isLeftAltChecked = false;
            _isRightAltChecked = false;
            _isLeftShiftChecked = false;
            _isRightShiftChecked = false;
            _isLeftWinChecked = false;
            _isRightWinChecked = false;

            OnPropertyChanged(string.Empty);

            // Raised after the refresh, so handlers reading CurrentFlags see the cleared state.
            // Unlike the CurrentFlags setter, clearing counts as a settings change.
            InputSettingsChanged?.Invoke();
        });

        private bool _isOpen;
        /// <summary>
        /// True if the popup is shown, otherwise false
        /// </summary>
        public bool IsOpen
        {
            get => _isOpen;
            set
            {
                if (_isOpen == value) return;
                _isOpen = value;
                // Opening or closing the popup does not raise InputSettingsChanged.
                OnPropertyChanged(nameof(IsOpen));
            }
        }

        private bool _isLeftControlChecked;
        /// <summary>
        /// Returns true if the left control modifier should be applied to the keyboard output
        /// </summary>
        public bool IsLeftControlChecked
        {
            get => _isLeftControlChecked;
            set
            {
                // Assigning the current value raises nothing, so repeated binding writes do not
                // fire InputSettingsChanged.
                if (_isLeftControlChecked == value) return;
                _isLeftControlChecked = value;

                OnPropertyChanged(nameof(IsLeftControlChecked));
                // HasItemsSelected is derived from CurrentFlags and has no setter, so each
                // checkbox setter must announce it.
                OnPropertyChanged(nameof(HasItemsSelected));

                // Raised after the notifications, so handlers see the new state. The other seven
                // setters keep the same order.
                InputSettingsChanged?.Invoke();
            }
        }

        private bool _isRightControlChecked;
        /// <summary>
        /// Returns true if the right control modifier should be applied to the keyboard output
        /// </summary>
        public bool IsRightControlChecked
        {
            get => _isRightControlChecked;
            set
            {
                if (_isRightControlChecked == value) return;
                _isRightControlChecked = value;
                
                OnPropertyChanged(nameof(IsRightControlChecked));
                OnPropertyChanged(nameof(HasItemsSelected));

                InputSettingsChanged?.Invoke();
            }
        }

        private bool _isLeftAltChecked;
        /// <summary>
        /// Returns true if the left alt modifier should be applied to the keyboard output
        /// </summary>
        public bool IsLeftAltChecked
        {
            get => _isLeftAltChecked;
            set
            {
                if (_isLeftAltChecked == value) return;
                _isLeftAltChecked = value;
                
                OnPropertyChanged(nameof(IsLeftAltChecked));
                OnPropertyChanged(nameof(HasItemsSelected));

                InputSettingsChanged?.Invoke();
            }
        }

        private bool _isRightAltChecked;
        /// <summary>
        /// Returns true if the right alt modifier should be applied to the keyboard output
        /// </summary>
        public bool IsRightAltChecked
        {
            get => _isRightAltChecked;
            set
            {
                if (_isRightAltChecked == value) return;
                _isRightAltChecked = value;
                
                OnPropertyChanged(nameof(IsRightAltChecked));
                OnPropertyChanged(nameof(HasItemsSelected));

                InputSettingsChanged?.Invoke();
            }
        }

        private bool _isLeftShiftChecked;
        /// <summary>
        /// Returns true if the left shift modifier should be applied to the keyboard output
        /// </summary>
        public bool IsLeftShiftChecked
        {
            get => _isLeftShiftChecked;
            set
            {
                if (_isLeftShiftChecked == value) return;
                _isLeftShiftChecked = value;
                
                OnPropertyChanged(nameof(IsLeftShiftChecked));
                OnPropertyChanged(nameof(HasItemsSelected));

                InputSettingsChanged?.Invoke();
            }
        }

        private bool _isRightShiftChecked;
        /// <summary>
        /// Returns true if the right shift modifier should be applied to the keyboard output
        /// </summary>
        public bool IsRightShiftChecked
        {
            get => _isRightShiftChecked;
            set
            {
                if (_isRightShiftChecked == value) return;
                _isRightShiftChecked = value;
                
                OnPropertyChanged(nameof(IsRightShiftChecked));
                OnPropertyChanged(nameof(HasItemsSelected));

                InputSettingsChanged?.Invoke();
            }
        }

        private bool _isLeftWinChecked;
        /// <summary>
        /// Returns true if the left win modifier should be applied to the keyboard output
        /// </summary>
        public bool IsLeftWinChecked
        {
            get => _isLeftWinChecked;
            set
            {
                if (_isLeftWinChecked == value) return;
                _isLeftWinChecked = value;
                
                OnPropertyChanged(nameof(IsLeftWinChecked));
                OnPropertyChanged(nameof(HasItemsSelected));

                InputSettingsChanged?.Invoke();
            }
        }

        private bool _isRightWinChecked;
        /// <summary>
        /// Returns true if the right win modifier should be applied to the keyboard output
        /// </summary>
        public bool IsRightWinChecked
        {
            get => _isRightWinChecked;
            set
            {
                if (_isRightWinChecked == value) return;
                _isRightWinChecked = value;
                
                OnPropertyChanged(nameof(IsRightWinChecked));
                OnPropertyChanged(nameof(HasItemsSelected));

                InputSettingsChanged?.Invoke();
            }
        }

        /// <summary>
        /// True if any items are selected, otherwise False
        /// </summary>
        public bool HasItemsSelected => ((int)CurrentFlags) > 0;

        /// <summary>
        /// Deregister event handlers
        /// </summary>
        public void Dispose()
        {
            // Drops every subscriber at once. Later changes still update state but notify no one.
            PropertyChanged = null;
            InputSettingsChanged = null;
        }
    }
}
