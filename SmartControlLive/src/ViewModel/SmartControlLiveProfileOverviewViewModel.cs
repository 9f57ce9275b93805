using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using LibEvremex.Database.Model;
using LibMvvm;
using SmartControlLive.Model;

namespace SmartControlLive.ViewModel
{
    /// <summary>
    /// The preset list of the bindings tab. Choosing a preset activates it; the buttons add a
    /// preset and change, delete or open the bindings of the active one. The active preset is
    /// remembered in the settings, and the one used last is activated again at the start.
    /// </summary>
    public class SmartControlLiveProfileOverviewViewModel : ObservableObject
    {
        private readonly InputBindingsViewModel _inputBindingsViewModel;
        private readonly Setting _setting;

        public SmartControlLiveProfileOverviewViewModel(InputBindingsViewModel inputBindingsViewModel, Setting setting)
        {
            _inputBindingsViewModel = inputBindingsViewModel;
            _setting = setting;

            SystemEvents.GetInstance.SmartControlLiveProfileListChanged.Subscribe(HandleSmartControlLiveProfileListChanged);
            SystemEvents.GetInstance.ActiveSmartControlLiveProfileChanged.Subscribe(HandleActiveSmartControlLiveProfileChanged);

            // Until a preset is activated no bindings and no device listeners are loaded. An id
            // that no preset has any more (a deleted one) activates nothing.
            SmartControlLiveProfile lastUsedProfile = Profiles.FirstOrDefault(profile => profile.Id == _setting.SmartControlLive.LastUsedPresetId);
            if (lastUsedProfile != null)
            {
                SystemEvents.GetInstance.SetActiveSmartControlLiveProfile.Raise(lastUsedProfile);
            }
        }

        public IReadOnlyList<SmartControlLiveProfile> Profiles => _inputBindingsViewModel.SmartControlLiveProfiles;

        /// <summary>
        /// The list's selection. Setting it activates the preset; the list sets null while it is
        /// refilled and selects the active one again after, and neither activates anything.
        /// </summary>
        public SmartControlLiveProfile ActiveProfile
        {
            get => Profiles.FirstOrDefault(profile => profile.IsActive);
            set
            {
                if (value != null && !value.IsActive)
                {
                    SystemEvents.GetInstance.SetActiveSmartControlLiveProfile.Raise(value);
                }
            }
        }

        public ICommand AddCommand => new DelegateCommand(() => SystemEvents.GetInstance.ShowAddSmartControliveProvileDialogWindow.Raise(new object()));

        public ICommand EditCommand => new DelegateCommand(() => SystemEvents.GetInstance.ShowUpdateSmartControlLiveProfileDialogWindow.Raise(ActiveProfile));

        public ICommand DeleteCommand => new DelegateCommand(() => SystemEvents.GetInstance.ShowConfirmDeleteActionDialogWindow.Raise(ActiveProfile));

        public ICommand ShowInputBindingsCommand => new DelegateCommand(() => SystemEvents.GetInstance.ShowInputBindingsDialogWindow.Raise(ActiveProfile.Name));

        private void HandleSmartControlLiveProfileListChanged(object o)
        {
            RaisePropertyChangedEvent(nameof(Profiles));
            RaisePropertyChangedEvent(nameof(ActiveProfile));
        }

        /// <summary>
        /// Saved at once, so the preset is active again at the next start however the program
        /// ends.
        /// </summary>
        private void HandleActiveSmartControlLiveProfileChanged(object o)
        {
            _setting.SmartControlLive.LastUsedPresetId = SmartControlLiveProfile.ActiveProfileId;
            _setting.SaveSettingsToFile();
            RaisePropertyChangedEvent(nameof(ActiveProfile));
        }
    }
}
