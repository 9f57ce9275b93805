/*
 * Drives the editing panel for one joystick and rotary-encoder cluster on a fixed layer. Six
 * commands choose which of the five joystick inputs or the encoder is being edited. ActivateInput
 * then disables the matching selector button and builds a fresh configuration view, with its own
 * view model, for that input's stored id. Replacing the active view disposes the previous view's
 * DataContext when it implements IDisposable, so each earlier editor is disposed once it is
 * replaced. TryReplicateState copies only the current selection from another instance of this
 * class.
 */
#nullable enable

using System;
using System.Windows.Controls;
using System.Windows.Input;
using LibEvremex.Sim_Wheel_One;
using LibEvremex.Sim_Wheel_One.Enum;
using LibMvvm;
using SmartControl.Controller_Wheel_One.Views.Profile;

namespace SmartControl.Controller_Wheel_One.ViewModels.Profile
{
    public class JoystickConfigurationViewModel : ConfigurationViewModelBase
    {
        /// <summary>
        /// One value for each selector button; ActivateInput maps each value to the id it edits.
        /// </summary>
        public enum ESelectedInput
        {
            Rotary,
            JoystickUp,
            JoystickDown,
            JoystickLeft,
            JoystickRight,
            JoystickPress,
        }

        private readonly ELayer              _layer;
        /// <summary>
        /// The ids and the layer are fixed at construction, so editing another layer or cluster
        /// needs a new instance.
        /// </summary>
        private readonly EDigitalInputId     _pressId;
        private readonly EDigitalInputId     _leftId;
        private readonly EDigitalInputId     _rightId;
        private readonly EDigitalInputId     _upId;
        private readonly EDigitalInputId     _downId;
        private readonly EEncoderId           _encoderId;
        private          ESelectedInput       _selectedInput;
        private          UserControl?         _activeConfigurationView;

        /// <summary>
        /// After ActivateInput, exactly one of these flags is false: the one for the input being
        /// shown. Their private setters raise nothing, so ActivateInput raises the notifications
        /// itself.
        /// </summary>
        public bool RotaryButtonEnabled { get; private set; } = true;
        public bool JoystickPressButtonEnabled { get; private set; } = true;
        public bool JoystickUpButtonEnabled { get; private set; } = true;
        public bool JoystickDownButtonEnabled { get; private set; } = true;
        public bool JoystickLeftButtonEnabled { get; private set; } = true;
        public bool JoystickRightButtonEnabled { get; private set; } = true;

        public JoystickConfigurationViewModel(SimWheelOneDongleController dongleController,
                                              ELayer                      layer,
                                              EDigitalInputId             leftId,
                                              EDigitalInputId             rightId,
                                              EDigitalInputId             upId,
                                              EDigitalInputId             downId,
                                              EDigitalInputId             pressId,
                                              EEncoderId                   encoderId) : base(dongleController)
        {
            _layer     = layer;
            _leftId    = leftId;
            _rightId   = rightId;
            _pressId   = pressId;
            _upId      = upId;
            _downId    = downId;
            _encoderId = encoderId;

            // The panel opens on the joystick press. A local is used because passing an argument
            // with the in modifier needs a variable rather than a constant.
            ESelectedInput input = ESelectedInput.JoystickPress;
            ActivateInput(in input);
        }

        /// <summary>
        /// Each read of a command property returns a new DelegateCommand; all six commands only
        /// call ActivateInput with their own selection.
        /// </summary>
        public ICommand RotaryEncoderButtonPress
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    ESelectedInput input = ESelectedInput.Rotary;
                    ActivateInput(in input);
                });
            }
        }

        public ICommand JoystickUpButtonPress
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    ESelectedInput input = ESelectedInput.JoystickUp;
                    ActivateInput(in input);
                });
            }
        }

        public ICommand JoystickPressButtonPress
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    ESelectedInput input = ESelectedInput.JoystickPress;
                    ActivateInput(in input);
                });
            }
        }

        public ICommand JoystickDownButtonPress
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    ESelectedInput input = ESelectedInput.JoystickDown;
                    ActivateInput(in input);
                });
            }
        }

        public ICommand JoystickLeftButtonPress
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    ESelectedInput input = ESelectedInput.JoystickLeft;
                    ActivateInput(in input);
                });
            }
        }

        public ICommand JoystickRightButtonPress
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    ESelectedInput input = ESelectedInput.JoystickRight;
                    ActivateInput(in input);
                });
            }
        }

        public UserControl? ActiveConfigurationView
        {
            get => _activeConfigurationView;
            private set
            {
                // Assigning the same instance again skips both the dispose and the notification.
                // ActivateInput always passes a new view, so each of its calls replaces the view.
                if (Equals(value, _activeConfigurationView))
                {
                    return;
                }

                // The old view model is disposed before the field is overwritten, while it can
                // still be reached.
                if (_activeConfigurationView?.DataContext is IDisposable disposable)
                {
                    disposable.Dispose();
                }

                _activeConfigurationView = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Objects that are not of this class are ignored. The other instance's selection is
        /// applied here, but the new view is built from this instance's own ids and layer.
        /// </summary>
        public void TryReplicateState(in object that)
        {
            if (that is not JoystickConfigurationViewModel jcvm)
            {
                return;
            }

            // Private state of another instance of the same class can be read directly.
            ActivateInput(in jcvm._selectedInput);
        }

        /// <summary>
        /// The buttons and notifications are updated first, then the view is replaced. Choosing the
        /// input that is already shown still builds a new view and disposes the previous view
        /// model.
        /// </summary>
        public void ActivateInput(in ESelectedInput input)
        {
            _selectedInput              = input;
            RotaryButtonEnabled         = input != ESelectedInput.Rotary;
            JoystickUpButtonEnabled     = input != ESelectedInput.JoystickUp;
            JoystickDownButtonEnabled   = input != ESelectedInput.JoystickDown;
            JoystickLeftButtonEnabled   = input != ESelectedInput.JoystickLeft;
            JoystickRightButtonEnabled  = input != ESelectedInput.JoystickRight;
            JoystickPressButtonEnabled  = input != ESelectedInput.JoystickPress;
            
            OnPropertyChanged(nameof(RotaryButtonEnabled));
            OnPropertyChanged(nameof(JoystickUpButtonEnabled));
            OnPropertyChanged(nameof(JoystickDownButtonEnabled));
            OnPropertyChanged(nameof(JoystickLeftButtonEnabled));
            OnPropertyChanged(nameof(JoystickRightButtonEnabled));
            OnPropertyChanged(nameof(JoystickPressButtonEnabled));

            // The rotary case uses the encoder id and the encoder view; every joystick case builds
            // a digital-input view for its own id, all on this instance's layer.
            switch (input)
            {
                case ESelectedInput.Rotary:
                    ActiveConfigurationView = new RotaryEncoderConfigurationView
                    {
                        DataContext = new RotaryEncoderConfigurationViewModel(DongleController, _encoderId, _layer)
                    };
                    break;
                case ESelectedInput.JoystickUp:
                    ActiveConfigurationView = new DigitalInputConfigurationView
                    {
                        DataContext = new DigitalInputConfigurationViewModel(DongleController, _upId, _layer)
                    };
                    break;
                case ESelectedInput.JoystickDown:
                    ActiveConfigurationView = new DigitalInputConfigurationView
                    {
                        DataContext = new DigitalInputConfigurationViewModel(DongleController, _downId, _layer)
                    };
                    break;
                case ESelectedInput.JoystickLeft:
                    ActiveConfigurationView = new DigitalInputConfigurationView
                    {
                        DataContext = new DigitalInputConfigurationViewModel(DongleController, _leftId, _layer)
                    };
                    break;
                case ESelectedInput.JoystickRight:
                    ActiveConfigurationView = new DigitalInputConfigurationView
                    {
                        DataContext = new DigitalInputConfigurationViewModel(DongleController, _rightId, _layer)
                    };
                    break;
                case ESelectedInput.JoystickPress:
                    ActiveConfigurationView = new DigitalInputConfigurationView
                    {
                        DataContext = new DigitalInputConfigurationViewModel(DongleController, _pressId, _layer)
                    };
                    break;
                default:
                    // Only a value outside the enum, such as one made by a cast, gets here, and by
                    // then _selectedInput and the button flags are already updated.
                    throw new ArgumentOutOfRangeException(nameof(input), input, null);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Sealing this override means subclasses can add cleanup only through Dispose(bool).
        /// </summary>
        public sealed override void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            // Tells the runtime that no finalizer needs to run for this object after explicit
            // disposal.
            GC.SuppressFinalize(this);
        }
    }
}
