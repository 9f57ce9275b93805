/*
 * Lets the user add or change a keyboard binding: a shortcut of one or two keys plus an action
 * with a value. The constructor fills the fields from the given binding, or from defaults when
 * there is none, and subscribes HandleKeyboardKeyDown to the listener. After
 * RecordShortcutCommand, that handler takes the next two key-downs as the first and second key.
 * Save raises an add request with a new binding, or writes the fields into the given binding and
 * raises an update request. Save and Cancel both end in Close, which unsubscribes the handler and
 * asks for the dialog window to close.
 */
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

namespace SmartControlLive.ViewModel
{
    /// <summary>
    /// The dialog that adds a keyboard binding or changes one: a shortcut of one or two keys,
    /// recorded from the keyboard listener after Record, and its action. The action's value is a
    /// SmartControl profile id ("N" format) for Set profile, else whole kilograms.
    /// </summary>
    public class SetKeyboardBindingViewModel : ObservableObject
    {
        private readonly List<KeyboardBinding> _keyboardBindings;
        private readonly List<SmartControlLiveProfile> _smartControlLiveProfiles;
        private readonly LowLevelKeyboardListener _lowLevelKeyboardListener;
        private readonly KeyboardBinding _keyboardBinding;
        private readonly SimController _simController;
        private string _firstKey = string.Empty;
        private string _secondKey = string.Empty;
        private bool _isRecordingShortcut;
        private bool _isSecondKeyNext;
        private EActionType _selectedActionType = EActionType.SetProfile;
        private Guid _selectedProfileId;
        private int _brakeForce;

        /// <summary>
        /// Add form: passes a null binding, so Title and HandleSave take their add paths.
        /// </summary>
        public SetKeyboardBindingViewModel(List<KeyboardBinding> keyboardBindings, List<SmartControlLiveProfile> smartControlLiveProfiles, LowLevelKeyboardListener lowLevelKeyboardListener, SimController simController)
            : this(keyboardBindings, smartControlLiveProfiles, lowLevelKeyboardListener, null, simController)
        {
        }

        public SetKeyboardBindingViewModel(List<KeyboardBinding> keyboardBindings, List<SmartControlLiveProfile> smartControlLiveProfiles, LowLevelKeyboardListener lowLevelKeyboardListener, KeyboardBinding keyboardBinding, SimController simController)
        {
            _keyboardBindings = keyboardBindings;
            _smartControlLiveProfiles = smartControlLiveProfiles;
            _lowLevelKeyboardListener = lowLevelKeyboardListener;
            _keyboardBinding = keyboardBinding;
            _simController = simController;

            // A momentary profile needs a button that is held; a keyboard shortcut fires on release.
            ActionTypes = Enum.GetValues(typeof(EActionType)).Cast<EActionType>()
                .Where(actionType => actionType != EActionType.ActivateProfileWhilePressingButton)
                .ToDictionary(actionType => actionType, actionType => actionType.GetDescription());
            Profiles = DatabaseAccess.GetSmartControlProfileNames();
            // Without an existing binding the picker starts on the first profile; with no profiles
            // this is the default Guid.
            _selectedProfileId = Profiles.Keys.FirstOrDefault();

            // The update form starts from the binding's values; they reach the binding only on Save.
            if (keyboardBinding != null)
            {
                _firstKey = keyboardBinding.Shortcut.FirstKey;
                _secondKey = keyboardBinding.Shortcut.SecondKey;
                _selectedActionType = keyboardBinding.Action.Type;
                if (_selectedActionType == EActionType.SetProfile)
                {
                    // Reads back the profile id that HandleSave wrote in "N" form; new Guid throws
                    // on text that is not a Guid.
                    _selectedProfileId = new Guid(keyboardBinding.Action.Value);
                }
                else
                {
                    // A failed parse sets _brakeForce to 0, so "12" gives 12 and "abc" gives 0.
                    int.TryParse(keyboardBinding.Action.Value, out _brakeForce);
                }
            }

            // Stays subscribed until Close, so key-downs reach this dialog for as long as it is
            // open.
            _lowLevelKeyboardListener.OnKeyboardKeyDown.Subscribe(HandleKeyboardKeyDown);
        }

        public string Title => _keyboardBinding == null ? "Add keyboard binding" : "Change keyboard binding";

        public string FirstKey
        {
            get => _firstKey;
            private set
            {
                // Shortcut is computed from both keys and has no field of its own, so a change to
                // either key must also raise Shortcut.
                if (SetField(ref _firstKey, value))
                    RaisePropertyChangedEvent(nameof(Shortcut));
            }
        }

        public string SecondKey
        {
            get => _secondKey;
            private set
            {
                if (SetField(ref _secondKey, value))
                    RaisePropertyChangedEvent(nameof(Shortcut));
            }
        }

        /// <summary>
        /// Example: "Ctrl" and "F1" show as "Ctrl + F1"; "Ctrl" with an empty second key shows as
        /// "Ctrl".
        /// </summary>
        public string Shortcut => string.IsNullOrEmpty(SecondKey) ? FirstKey : FirstKey + " + " + SecondKey;

        public bool IsRecordingShortcut
        {
            get => _isRecordingShortcut;
            private set => SetField(ref _isRecordingShortcut, value);
        }

        public Dictionary<EActionType, string> ActionTypes { get; }

        public EActionType SelectedActionType
        {
            get => _selectedActionType;
            set
            {
                // Both flags are derived from the type, so they are raised here to let the view
                // switch between the profile picker and the force field.
                if (SetField(ref _selectedActionType, value))
                {
                    RaisePropertyChangedEvent(nameof(IsProfileAction));
                    RaisePropertyChangedEvent(nameof(IsBrakeForceAction));
                }
            }
        }

        public bool IsProfileAction => SelectedActionType == EActionType.SetProfile;

        /// <summary>
        /// NoAction shows neither the profile picker nor the force field.
        /// </summary>
        public bool IsBrakeForceAction => SelectedActionType != EActionType.SetProfile && SelectedActionType != EActionType.NoAction;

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
        /// Each read builds a new command. Clearing _isSecondKeyNext sends the next key-down to
        /// FirstKey, even if an earlier recording ended after one key.
        /// </summary>
        public ICommand RecordShortcutCommand => new DelegateCommand(() =>
        {
            _isSecondKeyNext = false;
            IsRecordingShortcut = true;
        });

        public ICommand SaveCommand => new DelegateCommand(HandleSave);

        public ICommand CancelCommand => new DelegateCommand(Close);

        private void HandleKeyboardKeyDown(string key)
        {
            // The listener reports every key-down while the dialog is open, so keys pressed
            // outside recording are dropped here.
            if (!IsRecordingShortcut)
            {
                return;
            }

            if (_isSecondKeyNext)
            {
                SecondKey = key;
                IsRecordingShortcut = false;
            }
            else
            {
                // The first key clears the old second key, so half of a previous two-key shortcut
                // never stays visible. Recording continues: pressing A then B gives "A + B" and
                // then stops recording.
                FirstKey = key;
                SecondKey = string.Empty;
                _isSecondKeyNext = true;
            }
        }

        private void HandleSave()
        {
            // A profile id is written as 32 hex digits without hyphens, which the constructor
            // parses back. Every other type, including NoAction, stores BrakeForce as a decimal
            // string.
            string value = IsProfileAction ? SelectedProfileId.ToString("N") : BrakeForce.ToString();

            if (_keyboardBinding == null)
            {
                SystemEvents.GetInstance.KeyboardBindingAddRequest.Raise(new KeyboardBinding
                {
                    Shortcut = new KeyboardShortcut(FirstKey, SecondKey),
                    Action = new UserAction(SelectedActionType, value)
                });
            }
            else
            {
                // The given binding object is changed in place, so any holder of the same
                // reference sees the new values even before the update request is handled.
                _keyboardBinding.Shortcut.FirstKey = FirstKey;
                _keyboardBinding.Shortcut.SecondKey = SecondKey;
                _keyboardBinding.Action.Type = SelectedActionType;
                _keyboardBinding.Action.Value = value;
                SystemEvents.GetInstance.KeyboardBindingUpdateRequest.Raise(_keyboardBinding);
            }

            // Runs after the request is raised, so the add or update is sent before the handler is
            // unsubscribed and the window closes.
            Close();
        }

        private void Close()
        {
            // Without this, the closed dialog's handler would keep receiving key-downs from the
            // shared listener.
            _lowLevelKeyboardListener.OnKeyboardKeyDown.Unsubscribe(HandleKeyboardKeyDown);
            SystemEvents.GetInstance.CloseKeyboardBindingDialogWindow.Raise(new object());
        }
    }
}
