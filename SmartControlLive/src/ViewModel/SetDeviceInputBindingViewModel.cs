using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using LibEvremex;
using LibEvremex.Database;
using LibEvremex.Database.Enum;
using LibEvremex.Database.Model;
using LibEvremex.Framework;
using LibMvvm;
using SmartControlLive.Model;
using InputDevice = SmartControlLive.Model.InputDevice;

namespace SmartControlLive.ViewModel
{
    /// <summary>
    /// The dialog that adds a game-controller button binding or changes one. The button is the
    /// next one the controller reports after Record, written as the executor matches it: the
    /// button name with " 🡅" when pressed and " 🡇" when released. The action's value is a
    /// SmartControl profile id ("N" format) for the profile actions, else whole kilograms.
    /// </summary>
    public class SetDeviceInputBindingViewModel : ObservableObject
    {
        private readonly List<KeyboardBinding> _bindings;
        private readonly string _vendorId;
        private readonly string _productId;
        private readonly string _devicePath;
        private readonly InputDeviceListener _inputDeviceListener;
        private readonly KeyboardBinding _keyboardBinding;
        private readonly SimController _simController;
        private readonly EventWrapper<Tuple<InputDevice, ButtonShortcut>> _inputEvents;
        private string _button = string.Empty;
        private bool _isRecordingButton;
        private EActionType _selectedActionType = EActionType.SetProfile;
        private Guid _selectedProfileId;
        private int _brakeForce;

        /// <summary>
        /// Add variant. A null binding gives the "Add" title, and Save raises an add request
        /// instead of an update.
        /// </summary>
        public SetDeviceInputBindingViewModel(List<KeyboardBinding> bindings, string vendorId, string productId, string devicePath, InputDeviceListener inputDeviceListener, SimController simController)
            : this(bindings, vendorId, productId, devicePath, inputDeviceListener, null, simController)
        {
        }

        public SetDeviceInputBindingViewModel(List<KeyboardBinding> bindings, string vendorId, string productId, string devicePath, InputDeviceListener inputDeviceListener, KeyboardBinding keyboardBinding, SimController simController)
        {
            _bindings = bindings;
            _vendorId = vendorId;
            _productId = productId;
            _devicePath = devicePath;
            _inputDeviceListener = inputDeviceListener;
            _keyboardBinding = keyboardBinding;
            _simController = simController;

            // One entry for every action type, mapped to its description text for the selector.
            ActionTypes = Enum.GetValues(typeof(EActionType)).Cast<EActionType>()
                .ToDictionary(actionType => actionType, actionType => actionType.GetDescription());
            Profiles = DatabaseAccess.GetSmartControlProfileNames();
            // With no profiles this is Guid.Empty, and Save would store that id for a profile
            // action.
            _selectedProfileId = Profiles.Keys.FirstOrDefault();

            // The update form starts from the binding's values; they reach the binding only on Save.
            if (keyboardBinding != null)
            {
                _button = keyboardBinding.Shortcut.FirstKey;
                _selectedActionType = keyboardBinding.Action.Type;
                // This reads SelectedActionType, which reads the field set just above, so the type
                // must be assigned first.
                if (IsProfileAction)
                {
                    // Throws if the stored value is not a GUID string.
                    _selectedProfileId = new Guid(keyboardBinding.Action.Value);
                }
                else
                {
                    // When parsing fails the force stays 0.
                    int.TryParse(keyboardBinding.Action.Value, out _brakeForce);
                }
            }

            // Events come only from the device with this vendor id, product id and path. Close is
            // the only place the handler is removed, and both Save and Cancel go through it.
            _inputEvents = _inputDeviceListener.GetInputEventsFromDevice(_vendorId, _productId, _devicePath);
            _inputEvents.Subscribe(HandleButtonStateChanged);
        }

        public string Title => _keyboardBinding == null ? "Add button binding" : "Change button binding";

        public string Button
        {
            get => _button;
            private set => SetField(ref _button, value);
        }

        public bool IsRecordingButton
        {
            get => _isRecordingButton;
            private set => SetField(ref _isRecordingButton, value);
        }

        public Dictionary<EActionType, string> ActionTypes { get; }

        public EActionType SelectedActionType
        {
            get => _selectedActionType;
            set
            {
                if (SetField(ref _selectedActionType, value))
                {
                    RaisePropertyChangedEvent(nameof(IsProfileAction));
                    RaisePropertyChangedEvent(nameof(IsBrakeForceAction));
                }
            }
        }

        public bool IsProfileAction => SelectedActionType == EActionType.SetProfile || SelectedActionType == EActionType.ActivateProfileWhilePressingButton;

        /// <summary>
        /// NoAction shows neither the profile nor the force field. Save still stores BrakeForce as
        /// its value.
        /// </summary>
        public bool IsBrakeForceAction => !IsProfileAction && SelectedActionType != EActionType.NoAction;

        /// <summary>
        /// The SmartControl profiles by id.
        /// </summary>
        public Dictionary<Guid, string> Profiles { get; }

        public Guid SelectedProfileId
        {
            get => _selectedProfileId;
            set => SetField(ref _selectedProfileId, value);
        }

        /// <summary>
        /// The force to set, or the step to increase or decrease by, in kilograms.
        /// </summary>
        public int BrakeForce
        {
            get => _brakeForce;
            set => SetField(ref _brakeForce, value);
        }

        /// <summary>
        /// Arms recording. The next button event sets Button and disarms it, so only one press is
        /// taken.
        /// </summary>
        public ICommand RecordButtonCommand => new DelegateCommand(() => IsRecordingButton = true);

        public ICommand SaveCommand => new DelegateCommand(HandleSave);

        public ICommand CancelCommand => new DelegateCommand(Close);

        /// <summary>
        /// Runs on the device's listening thread.
        /// </summary>
        private void HandleButtonStateChanged(Tuple<InputDevice, ButtonShortcut> tuple)
        {
            if (!IsRecordingButton)
            {
                return;
            }

            // For example, button "A" released gives "A 🡇".
            Button = tuple.Item2.FirstKey + (tuple.Item2.IsFirstKeyUp == ButtonState.Up ? " 🡇" : " 🡅");
            IsRecordingButton = false;
        }

        private void HandleSave()
        {
            // The "N" format is 32 hex digits with no hyphens; a force of 25 is stored as "25".
            string value = IsProfileAction ? SelectedProfileId.ToString("N") : BrakeForce.ToString();
            var inputDevice = new InputDevice { VendorId = _vendorId, ProductId = _productId, DeviceId = _devicePath };

            if (_keyboardBinding == null)
            {
                SystemEvents.GetInstance.InputDeviceBindingAddRequest.Raise(new Tuple<InputDevice, KeyboardBinding>(inputDevice, new KeyboardBinding
                {
                    Shortcut = new KeyboardShortcut(Button),
                    Action = new UserAction(SelectedActionType, value)
                }));
            }
            else
            {
                // Changes the binding object the caller handed in, before the update request
                // carries it out.
                _keyboardBinding.Shortcut.FirstKey = Button;
                _keyboardBinding.Action.Type = SelectedActionType;
                _keyboardBinding.Action.Value = value;
                SystemEvents.GetInstance.InputDeviceBindingUpdateRequest.Raise(new Tuple<InputDevice, KeyboardBinding>(inputDevice, _keyboardBinding));
            }

            Close();
        }

        private void Close()
        {
            // Unsubscribed before the close event, so no more button events reach this dialog once
            // it closes.
            _inputEvents.Unsubscribe(HandleButtonStateChanged);
            // The same close event as the keyboard-binding dialogs; its handler clears the overlay
            // and turns profile key listening back on.
            SystemEvents.GetInstance.CloseKeyboardBindingDialogWindow.Raise(new object());
        }
    }
}
