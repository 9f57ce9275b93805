using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using LibEvremex;
using LibEvremex.Database.Model;
using LibMvvm;
using SmartControlLive.Model;

namespace SmartControlLive.ViewModel
{
    /// <summary>
    /// The bindings dialog of a preset: the keyboard section and one section per game controller,
    /// the controller sections rebuilt whenever UserBindings rebuilds its device list.
    /// </summary>
    public class InputBindingsViewModel : ObservableObject
    {
        private readonly UserBindings _userBindings;
        private string _profileName;
        private List<InputDeviceInputBindingsViewModel> _inputDeviceInputBindings;

        public InputBindingsViewModel(UserBindings userBindings, LowLevelKeyboardListener lowLevelKeyboardListener, InputDeviceListener inputDeviceListener, SimController simController)
        {
            _userBindings = userBindings;

            ViewModelKeyboardInputBindings = new KeyboardInputBindingsViewModel(_userBindings.KeyboardBindings);
            UpdateInputDeviceInputBindings(new object());

            _userBindings.InputDeviceBindingsChanged.Subscribe(UpdateInputDeviceInputBindings);
        }

        /// <summary>
        /// The name of the preset whose bindings are shown.
        /// </summary>
        public string ProfileName
        {
            get => _profileName;
            set => SetField(ref _profileName, value);
        }

        public KeyboardInputBindingsViewModel ViewModelKeyboardInputBindings { get; }

        /// <summary>
        /// The presets, for the overview that lists them.
        /// </summary>
        public IReadOnlyList<SmartControlLiveProfile> SmartControlLiveProfiles => _userBindings.SmartControlLiveProfiles.Profiles;

        public List<InputDeviceInputBindingsViewModel> InputDeviceInputBindings
        {
            get => _inputDeviceInputBindings;
            private set => SetField(ref _inputDeviceInputBindings, value);
        }

        public ICommand AddInputDeviceCommand => new DelegateCommand(() => SystemEvents.GetInstance.ShowAddInputDeviceDialogWindow.Raise(new object()));

        public ICommand CloseCommand => new DelegateCommand(() => SystemEvents.GetInstance.CloseInputBindingsDialogWindow.Raise(new object()));

        private void UpdateInputDeviceInputBindings(object o)
        {
            InputDeviceInputBindings = _userBindings.InputDeviceBindings.Select(inputDeviceBindings => new InputDeviceInputBindingsViewModel(inputDeviceBindings)).ToList();
        }
    }
}
