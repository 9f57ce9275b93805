/*
 * Backs a popup of eight modifier checkboxes (left and right Ctrl, Shift, Alt and Win) and turns
 * them into a modifier mask for a keyboard output. Each checkbox setter updates its field,
 * notifies the view and HasItemsSelected, then raises InputSettingsChanged. CurrentFlags reads all
 * boxes as one bit mask, and assigning it loads every box from a mask at once. ApplyToKey pairs
 * that mask with a key code. Bulk updates write the fields directly and raise one nameless
 * PropertyChanged, which refreshes every binding.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using SmartControl.Controller_MagShift_Shared.Models;
using SmartControl.Hid.Keyboard;
using SmartControl.ViewModels.Framework;

namespace SmartControl.Controller_MagShift_Shared.ViewModels.Controls
{
    public class ModifierKeySelectionPopupViewModel : INotifyPropertyChanged
    {
        private bool _isOpen;
        private bool _isLeftControlChecked;
        private bool _isRightControlChecked;
        private bool _isLeftAltChecked;
        private bool _isRightAltChecked;
        private bool _isLeftShiftChecked;
        private bool _isRightShiftChecked;
        private bool _isLeftWinChecked;
        private bool _isRightWinChecked;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised by the checkbox setters and by ClearSelectionCommand, but not when CurrentFlags
        /// is assigned.
        /// </summary>
        public event Action InputSettingsChanged;

        public ModifierKeySelectionPopupViewModel()
        {
            // All fields already start false, so these setters return early and raise no events
            // during construction.
            IsOpen = false;
            IsLeftControlChecked = false;
            IsRightControlChecked = false;
            IsLeftAltChecked = false;
            IsRightAltChecked = false;
            IsLeftShiftChecked = false;
            IsRightShiftChecked = false;
            IsLeftWinChecked = false;
            IsRightWinChecked = false;
        }

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Puts CurrentFlags in the high byte and key in the low byte. For example, with only left
        /// Shift checked (0b0000_0010) and key 0x04, the output Value is 0x0204.
        /// </summary>
        public KeyboardOutput ApplyToKey(byte key)
        {
            return new KeyboardOutput(CurrentFlags, key);
        }

        public EModifierMasks CurrentFlags
        {
            // Left Ctrl, Shift, Alt and Win take bits 0 to 3 in that order. Right Ctrl, Shift and
            // Alt take bits 4 to 6, and right Win uses the RightGui mask. For example, left Ctrl
            // plus right Shift gives 0b0010_0001.
            get => (EModifierMasks) (
                (IsLeftControlChecked ? (byte) 0b0000_0001 : (byte) 0) |
                (IsLeftShiftChecked ? (byte) 0b0000_0010 : (byte) 0) |
                (IsLeftAltChecked ? (byte) 0b0000_0100 : (byte) 0) |
                (IsLeftWinChecked ? (byte) 0b0000_1000 : (byte) 0) |
                (IsRightControlChecked ? (byte) 0b0001_0000 : (byte) 0) |
                (IsRightShiftChecked ? (byte) 0b0010_0000 : (byte) 0) |
                (IsRightAltChecked ? (byte) 0b0100_0000 : (byte) 0) |
                (IsRightWinChecked ? (byte) EModifierMasks.RightGui : (byte) 0)
            );

            set
            {
                // Loads every box from the mask by writing the fields directly, so neither per-box
                // notifications nor InputSettingsChanged fire. One nameless PropertyChanged then
                // refreshes all bindings, HasItemsSelected included.
                _isLeftControlChecked = value.HasFlag(EModifierMasks.LeftCtrl);
                _isLeftShiftChecked = value.HasFlag(EModifierMasks.LeftShift);
                _isLeftAltChecked = value.HasFlag(EModifierMasks.LeftAlt);
                _isLeftWinChecked = value.HasFlag(EModifierMasks.LeftGui);

                _isRightControlChecked = value.HasFlag(EModifierMasks.RightCtrl);
                _isRightShiftChecked = value.HasFlag(EModifierMasks.RightShift);
                _isRightAltChecked = value.HasFlag(EModifierMasks.RightAlt);
                _isRightWinChecked = value.HasFlag(EModifierMasks.RightGui);
                
                OnPropertyChanged(string.Empty);
            }
        }

        /// <summary>
        /// Clears all eight boxes at once with a single nameless notification. It also raises
        /// InputSettingsChanged, so listeners see the cleared mask.
        /// </summary>
        public ICommand ClearSelectionCommand => new DelegateCommand(() =>
        {
            _isLeftControlChecked = false;
            _isRightControlChecked = false;
            _isLeftAltChecked = false;
            _isRightAltChecked = false;
            _isLeftShiftChecked = false;
            _isRightShiftChecked = false;
            _isLeftWinChecked = false;
            _isRightWinChecked = false;
            OnPropertyChanged(string.Empty);
            InputSettingsChanged?.Invoke();
        });
        
        /// <summary>
        /// Notifies only its own name. Opening or closing the popup does not change the selection
        /// and does not raise InputSettingsChanged.
        /// </summary>
        public bool IsOpen
        {
            get => _isOpen;
            set
            {
                if (_isOpen == value)
                {
                    return;
                }

                _isOpen = value;
                OnPropertyChanged();
            }
        }
        
        public bool IsLeftControlChecked
        {
            get => _isLeftControlChecked;
            set
            {
                if (_isLeftControlChecked == value)
                {
                    return;
                }

                _isLeftControlChecked = value;
                OnPropertyChanged();
                // HasItemsSelected depends on every box, so each box setter announces it as well.
                // The same pattern repeats in the seven setters below.
                OnPropertyChanged(nameof(HasItemsSelected));
                InputSettingsChanged?.Invoke();
            }
        }

        public bool IsRightControlChecked
        {
            get => _isRightControlChecked;
            set
            {
                if (_isRightControlChecked == value)
                {
                    return;
                }

                _isRightControlChecked = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(HasItemsSelected));
                InputSettingsChanged?.Invoke();
            }
        }

        public bool IsLeftAltChecked
        {
            get => _isLeftAltChecked;
            set
            {
                if (_isLeftAltChecked == value)
                {
                    return;
                }

                _isLeftAltChecked = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(HasItemsSelected));
                InputSettingsChanged?.Invoke();
            }
        }

        public bool IsRightAltChecked
        {
            get => _isRightAltChecked;
            set
            {
                if (_isRightAltChecked == value)
                {
                    return;
                }

                _isRightAltChecked = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(HasItemsSelected));
                InputSettingsChanged?.Invoke();
            }
        }

        public bool IsLeftShiftChecked
        {
            get => _isLeftShiftChecked;
            set
            {
                if (_isLeftShiftChecked == value)
                {
                    return;
                }

                _isLeftShiftChecked = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(HasItemsSelected));
                InputSettingsChanged?.Invoke();
            }
        }

        public bool IsRightShiftChecked
        {
            get => _isRightShiftChecked;
            set
            {
                if (_isRightShiftChecked == value)
                {
                    return;
                }

                _isRightShiftChecked = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(HasItemsSelected));
                InputSettingsChanged?.Invoke();
            }
        }

        public bool IsLeftWinChecked
        {
            get => _isLeftWinChecked;
            set
            {
                if (_isLeftWinChecked == value)
                {
                    return;
                }

                _isLeftWinChecked = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(HasItemsSelected));
                InputSettingsChanged?.Invoke();
            }
        }

        public bool IsRightWinChecked
        {
            get => _isRightWinChecked;
            set
            {
                if (_isRightWinChecked == value)
                {
                    return;
                }

                _isRightWinChecked = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(HasItemsSelected));
                InputSettingsChanged?.Invoke();
            }
        }

        /// <summary>
        /// True when CurrentFlags is non-zero. With all boxes cleared the mask is 0, so it is
        /// false.
        /// </summary>
        public bool HasItemsSelected => CurrentFlags > 0;
    }
}
