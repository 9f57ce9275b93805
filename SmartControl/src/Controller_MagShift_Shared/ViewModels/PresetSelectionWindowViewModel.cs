/*
 * Drives a modal preset picker. A factory builds it for the MagShift or the MagShift Mini from a
 * preset list, with the first preset preselected. ShowWindow opens a new dialog bound to this
 * object and blurs the main window while the dialog is open. ApplyPresetCommand hands the
 * selection to ApplyPresetButtonClicked subscribers, and CloseWindow closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using SmartControl.Controller_MagShift_Shared.Models;
using SmartControl.Controller_MagShift_Shared.Views;
using SmartControl.ViewModels.Framework;

namespace SmartControl.Controller_MagShift_Shared.ViewModels
{
    public class PresetSelectionWindowViewModel : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event Action<MagShiftPresetBase> ApplyPresetButtonClicked;

        private List<MagShiftPresetBase> _presets;
        private MagShiftPresetBase _selectedPreset;
        private PresetSelectionWindow _window;

        /// <summary>
        /// The constructor is private, so instances come only from the two factories below, which
        /// also set DeviceName and HasButtons. An empty list leaves SelectedPreset null and
        /// IsPresetSelected false.
        /// </summary>
        private PresetSelectionWindowViewModel(IEnumerable<MagShiftPresetBase> presets)
        {
            Presets = presets.ToList();
            SelectedPreset = Presets.FirstOrDefault();
        }

        public static PresetSelectionWindowViewModel ForSimMagShift(IEnumerable<MagShiftPresetBase> presets)
        {
            return new PresetSelectionWindowViewModel(presets)
            {
                DeviceName = "MagShift",
                HasButtons = true
            };
        }

        public static PresetSelectionWindowViewModel ForSimMagShiftMini(IEnumerable<MagShiftPresetBase> presets)
        {
            return new PresetSelectionWindowViewModel(presets)
            {
                DeviceName = "MagShift Mini",
                HasButtons = false
            };
        }

        public MagShiftPresetBase SelectedPreset
        {
            get => _selectedPreset;
            set
            {
                if (_selectedPreset == value)
                {
                    return;
                }

                _selectedPreset = value;
                OnPropertyChanged();
                // IsPresetSelected is derived from SelectedPreset, so its change is announced here
                // as well.
                OnPropertyChanged(nameof(IsPresetSelected));
            }
        }

        public List<MagShiftPresetBase> Presets
        {
            get => _presets;
            set
            {
                if (_presets == value)
                {
                    return;
                }

                _presets = value;
                OnPropertyChanged();
            }
        }

        public bool IsPresetSelected => SelectedPreset != null;

        public string DeviceName { get; private set; }

        public string WindowTitle => $"Select a preset configuration for your {DeviceName}";

        public string WarningText => $"⚠️ Applying the preset will overwrite the current settings on your {DeviceName}.";

        public bool HasButtons { get; private set; }

        /// <summary>
        /// Passes SelectedPreset as it is, which is null when there are no presets.
        /// </summary>
        public ICommand ApplyPresetCommand => new DelegateCommand(() => 
            ApplyPresetButtonClicked?.Invoke(SelectedPreset));
        
        public void ShowWindow()
        {
            // Creates a new window on every call, with the main window as its owner and this
            // object as its DataContext.
            _window = new PresetSelectionWindow
            {
                Owner = Window.GetWindow(Application.Current.MainWindow),
                DataContext = this
            };

            _window.Loaded += (_, __) =>
                ApplicationEvents.Instance.BlurSmartControlWindowRequest.Raise(true);

            _window.Closed += (_, __) =>
                ApplicationEvents.Instance.BlurSmartControlWindowRequest.Raise(false);

            // ShowDialog blocks until the window closes, so CloseWindow can only be reached from
            // code that runs while the dialog is open.
            _window.ShowDialog();
        }

        public void CloseWindow()
        {
            // Expects _window to have been set by ShowWindow. Clearing the field means a later
            // ShowWindow starts with a fresh window.
            _window.Close();
            _window = null;
        }

        public void Dispose()
        {
            // Drops all subscribers to both events.
            PropertyChanged = null;
            ApplyPresetButtonClicked = null;
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
