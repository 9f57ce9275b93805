/*
 * Lets the user add or change a preset: its name and a shortcut of one or two keys. The
 * constructor copies the given preset's values, or empty strings for a new preset, and subscribes
 * HandleKeyboardKeyDown to the listener. After RecordShortcutCommand, the next two key-downs
 * become the first and second key. Save raises an add request with a new preset, or writes into
 * the given preset and raises an update request. Save and Cancel both go through Close, which
 * unsubscribes the handler and asks for the window to close.
 */
using System.Windows.Input;
using LibEvremex.Database.Model;
using LibMvvm;
using SmartControlLive.Model;

namespace SmartControlLive.ViewModel
{
    /// <summary>
    /// The dialog that adds a preset or changes one: its name and its own shortcut of one or two
    /// keys. The shortcut is recorded from the keyboard listener after Record: the first key down
    /// becomes the first key, the next one the second key.
    /// </summary>
    public class SetSmartControlLiveProfileViewModel : ObservableObject
    {
        private readonly LowLevelKeyboardListener _lowLevelKeyboardListener;
        private readonly SmartControlLiveProfile _smartControlLiveProfile;
        private readonly UserBindings _userBindings;
        private string _name;
        private string _firstKey;
        private string _secondKey;
        private bool _isRecordingShortcut;
        private bool _isSecondKeyNext;

        /// <summary>
        /// Add form: passes a null preset, so Title and HandleSave take their add paths.
        /// </summary>
        public SetSmartControlLiveProfileViewModel(LowLevelKeyboardListener lowLevelKeyboardListener, UserBindings userBindings)
            : this(lowLevelKeyboardListener, null, userBindings)
        {
        }

        public SetSmartControlLiveProfileViewModel(LowLevelKeyboardListener lowLevelKeyboardListener, SmartControlLiveProfile smartControlLiveProfile, UserBindings userBindings)
        {
            _lowLevelKeyboardListener = lowLevelKeyboardListener;
            _smartControlLiveProfile = smartControlLiveProfile;
            _userBindings = userBindings;

            // The update form starts from the preset's values; they reach the preset only on Save.
            _name = smartControlLiveProfile?.Name ?? string.Empty;
            // With no preset the keys start empty rather than null, so Shortcut shows an empty
            // text.
            _firstKey = smartControlLiveProfile?.FirstKey ?? string.Empty;
            _secondKey = smartControlLiveProfile?.SecondKey ?? string.Empty;

            // Paired with the Unsubscribe in Close.
            _lowLevelKeyboardListener.OnKeyboardKeyDown.Subscribe(HandleKeyboardKeyDown);
        }

        public string Title => _smartControlLiveProfile == null ? "Add preset" : "Change preset";

        public string Name
        {
            get => _name;
            set => SetField(ref _name, value);
        }

        public string FirstKey
        {
            get => _firstKey;
            private set
            {
                // Shortcut is built from both keys, so a change to either must also raise
                // Shortcut.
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

        public string Shortcut => string.IsNullOrEmpty(SecondKey) ? FirstKey : FirstKey + " + " + SecondKey;

        public bool IsRecordingShortcut
        {
            get => _isRecordingShortcut;
            private set => SetField(ref _isRecordingShortcut, value);
        }

        /// <summary>
        /// Clearing _isSecondKeyNext sends the next key-down to FirstKey, even if an earlier
        /// recording ended after one key.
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
            // Key-downs outside recording are dropped, because the subscription lasts as long as
            // the dialog is open.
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
                // Clears the old second key and waits for one more key-down. For example, Shift
                // then P records "Shift + P" and ends recording.
                FirstKey = key;
                SecondKey = string.Empty;
                _isSecondKeyNext = true;
            }
        }

        private void HandleSave()
        {
            if (_smartControlLiveProfile == null)
            {
                // An empty SecondKey is passed as it is and means a one-key shortcut.
                SystemEvents.GetInstance.SmartControlLiveProfileAddRequest.Raise(new SmartControlLiveProfile { Name = Name, FirstKey = FirstKey, SecondKey = SecondKey });
            }
            else
            {
                // Changes the given preset in place, so holders of that reference see the new
                // values before the update request is handled.
                _smartControlLiveProfile.Name = Name;
                _smartControlLiveProfile.FirstKey = FirstKey;
                _smartControlLiveProfile.SecondKey = SecondKey;
                SystemEvents.GetInstance.SmartControlLiveProfileUpdateRequest.Raise(_smartControlLiveProfile);
            }

            Close();
        }

        private void Close()
        {
            // Stops the closed dialog from receiving the shared listener's key-downs.
            _lowLevelKeyboardListener.OnKeyboardKeyDown.Unsubscribe(HandleKeyboardKeyDown);
            SystemEvents.GetInstance.CloseAddSmartControlLiveProvileDialogWindow.Raise(new object());
        }
    }
}
