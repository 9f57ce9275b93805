/*
 * Lets the user edit how the two clutch paddles of the active profile behave on one layer, in
 * either a regular view or a combined view where one clutch is dominant and the other's output is
 * scaled. SetLayer loads both Clutch objects from the dongle's active profile and picks the view
 * from their output types. After that, the bound properties IsCombined, DominantClutch and
 * SlaveOutputScale pass each change to a private handler, which writes the affected clutch through
 * SteerConfigurationInterface and calls Apply. Both views share this instance as their
 * DataContext, so ClutchModeView only swaps which one is shown.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Input;
using LibEvremex.Framework;
using LibEvremex.Sim_Wheel_One;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.Lib;
using LibMvvm;
using SmartControl.Controller_Wheel_One.Views.Profile.ClutchMode;

namespace SmartControl.Controller_Wheel_One.ViewModels.Profile
{
    public class ClutchModeViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Pairs a clutch id with a display label for list binding; a null or empty name falls back
        /// to the id's description.
        /// </summary>
        public class SelectableClutch
        {
            public EClutchId ClutchId { get; }
            public string    Name     { get; }

            public SelectableClutch(in EClutchId clutchId, in string? name = null)
            {
                ClutchId = clutchId;
                Name     = string.IsNullOrEmpty(name) ? clutchId.GetDescription() : name!;
            }
        }

        private readonly SimWheelOneDongleController _dongleController;
        private readonly CombinedClutchView          _combinedClutchView;
        private readonly RegularClutchView           _regularClutchView;
        /// <summary>
        /// These two entries are created once and reused, and SelectableClutch does not override
        /// Equals, so SetField and list selection compare them by reference.
        /// </summary>
        private readonly SelectableClutch            _selectableLeftClutch;
        private readonly SelectableClutch            _selectableRightClutch;
        /// <summary>
        /// Null until combined mode is entered; Master and Slave treat null the same as Right being
        /// dominant.
        /// </summary>
        private          SelectableClutch?           _dominantClutch;
        private          SelectableClutch?           _slaveClutch;
        /// <summary>
        /// Replaced on every SetLayer call; the handlers change these objects and then send them to
        /// the device.
        /// </summary>
        private          Clutch                      _leftClutch;
        private          Clutch                      _rightClutch;
        private          ELayer                      _layer;
        private          bool                        _isCombined;
        private          UserControl?                _clutchModeView;
        private          double                      _slaveOutputScale;

        public ClutchModeViewModel(SimWheelOneDongleController dongleController)
        {
            _dongleController = dongleController;

            _selectableLeftClutch  = new SelectableClutch(EClutchId.Left);
            _selectableRightClutch = new SelectableClutch(EClutchId.Right);

            AvailableClutches = new List<SelectableClutch>
            {
                _selectableLeftClutch,
                _selectableRightClutch,
            };

            _combinedClutchView = new CombinedClutchView
            {
                DataContext = this
            };

            _regularClutchView = new RegularClutchView
            {
                DataContext = this
            };

            // Default
            // SetLayer reads from the dongle's active profile, so that profile must exist before
            // this view model is built.
            SetLayer(ELayer.Primary);
        }

        public ICommand SelectLeftClutchAnalogOutputCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                });
            }
        }

        public ICommand SelectLeftClutchDigitalOutputCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                });
            }
        }

        public ICommand SelectRightClutchAnalogOutputCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                });
            }
        }

        public ICommand SelectRightClutchDigitalOutputCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                });
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// With Left dominant the slave is _rightClutch; with Right dominant, or none chosen, it is
        /// _leftClutch.
        /// </summary>
        private Clutch Slave => _dominantClutch?.ClutchId == EClutchId.Left ? _rightClutch : _leftClutch;

        /// <summary>
        /// The mirror of Slave: _leftClutch only when Left is dominant, otherwise _rightClutch.
        /// </summary>
        private Clutch Master => _dominantClutch?.ClutchId == EClutchId.Left ? _leftClutch : _rightClutch;

        /// <summary>
        /// Rebuilds the state from the device without writing anything back, because it sets the
        /// fields directly and never goes through the setters whose handlers send configuration.
        /// </summary>
        public void SetLayer(in ELayer layer)
        {
            _layer       = layer;
            _leftClutch  = _dongleController.ActiveProfile.GetClutch(EClutchId.Left, in layer);
            _rightClutch = _dongleController.ActiveProfile.GetClutch(EClutchId.Right, in layer);

            bool needsCombinedMode = _leftClutch.OutputType  == EClutchOutputType.AnalogCombined ||
                                     _rightClutch.OutputType == EClutchOutputType.AnalogCombined;

            // The regular branch raises only IsCombined and ClutchModeView, so DominantClutch,
            // SlaveClutch and SlaveOutputScale keep whatever values they had before.
            if (!needsCombinedMode)
            {
                _isCombined = false;
                OnPropertyChanged(nameof(IsCombined));
                ClutchModeView = _regularClutchView;
                return;
            }

            _isCombined       = true;
            _clutchModeView   = _combinedClutchView;
            // With Right dominant, Slave resolves to _leftClutch, which is why the scale is read
            // from the left clutch.
            _dominantClutch   = _selectableRightClutch;
            // The device's raw scale becomes the 0–1 fraction the slider shows, as
            // HandleSlaveOutputScaleChanged takes it.
            _slaveOutputScale = Conversions.RawValueToPercentage(_leftClutch.OutputScale) / 100.0;
            // An empty property name tells WPF bindings that every property changed, refreshing
            // IsCombined, ClutchModeView, DominantClutch and SlaveOutputScale at once.
            OnPropertyChanged(string.Empty);
        }

        public bool IsCombined
        {
            get => _isCombined;
            set
            {
                // SetField returns false when the value is unchanged, so setting the same value
                // again sends nothing to the device.
                if (SetField(ref _isCombined, value))
                {
                    HandleCombinedSettingChanged();
                }
            }
        }

        public UserControl? ClutchModeView
        {
            get => _clutchModeView;
            set
            {
                _clutchModeView = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds a fraction from 0 to 1; for example, 0.5 is sent as PercentageToRawValue(50.0).
        /// </summary>
        public double SlaveOutputScale
        {
            get => _slaveOutputScale;
            set
            {
                if (SetField(ref _slaveOutputScale, value))
                {
                    HandleSlaveOutputScaleChanged();
                }
            }
        }

        public SelectableClutch? DominantClutch
        {
            get => _dominantClutch;
            set
            {
                if (SetField(ref _dominantClutch, value))
                {
                    HandleDominantClutchChanged();
                }
            }
        }

        public SelectableClutch? SlaveClutch
        {
            get => _slaveClutch;
            private set => SetField(ref _slaveClutch, value);
        }

        public List<SelectableClutch> AvailableClutches { get; }

        /// <summary>
        /// Entering combined mode makes Left dominant and sets the slave scale to one half. Leaving
        /// it sets both clutches to plain analog output. In both cases the two clutches are then
        /// sent together in one chained Apply.
        /// </summary>
        private void HandleCombinedSettingChanged()
        {
            if (_isCombined)
            {
                ClutchModeView = _combinedClutchView;
                // This must come before SlaveOutputScale: it makes Right the slave, so the scale
                // setter writes to the right clutch and not to whichever clutch was the slave
                // before.
                DominantClutch = _selectableLeftClutch;
                // The setter sends the slave clutch at once, but only if the scale was not already
                // 0.5.
                SlaveOutputScale = 0.5;
            }
            else
            {
                ClutchModeView = _regularClutchView;
                _leftClutch.OutputType  = EClutchOutputType.Analog;
                _rightClutch.OutputType = EClutchOutputType.Analog;
            }

            _dongleController.SteerConfigurationInterface
                .SetClutchConfiguration(_leftClutch,  _layer)
                .SetClutchConfiguration(_rightClutch, _layer)
                .Apply();
        }

        private void HandleDominantClutchChanged()
        {
            // Each id maps to the opposite clutch; an id other than Left or Right leaves
            // SlaveClutch unchanged.
            switch (_dominantClutch!.ClutchId)
            {
                case EClutchId.Left:
                    SlaveClutch = _selectableRightClutch;
                    break;
                case EClutchId.Right:
                    SlaveClutch = _selectableLeftClutch;
                    break;
            }
        }

        private void HandleSlaveOutputScaleChanged()
        {
            // The fraction is turned back into a percentage before raw conversion, so 0.25 becomes
            // 25.0.
            ushort output = Conversions.PercentageToRawValue(100.0 * _slaveOutputScale);

            // Slave is resolved at this moment from the current dominant clutch, so it is the
            // clutch that gets both the new scale and the Apply.
            Slave.OutputScale = output;
            _dongleController.SteerConfigurationInterface.SetClutchConfiguration(Slave, _layer).Apply();
        }

        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged for the calling property only when the value
        /// differs under the type's default equality; it returns whether anything changed.
        /// </summary>
        private bool SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
