/*
 * Keeps an in-memory list of profiles in step with the database. The constructor loads the list,
 * then subscribes to the system-wide add, update, remove and set-active requests. Each change is
 * written to the database first, then the whole list is reloaded and a list-changed event is
 * raised. Setting or removing a profile also changes the static active profile id and raises the
 * active-profile-changed event.
 */
using LibEvremex.Database;
using LibEvremex.Database.Model;
using LibEvremex.Framework;
using System.Collections.Generic;

namespace SmartControlLive.Model
{
    public class SmartControlLiveProfiles
    {
        private List<SmartControlLiveProfile> _profiles;
        public SmartControlLiveProfiles()
        {
            GetAllSmartControlLiveProfiles();
            SystemEvents.GetInstance.SmartControlLiveProfileRemoveRequest.Subscribe(RemoveSmartControlLiveProfile);
            SystemEvents.GetInstance.SmartControlLiveProfileAddRequest.Subscribe(AddSmartControlLiveProfile);
            SystemEvents.GetInstance.SmartControlLiveProfileUpdateRequest.Subscribe(UpdateSmartControlLiveProfile);
            SystemEvents.GetInstance.SetActiveSmartControlLiveProfile.Subscribe(SetActiveProfile);
        }

        public IReadOnlyList<SmartControlLiveProfile> Profiles
        {
            // Each call wraps the current list; a wrapper taken earlier still points to the list
            // that a later reload replaced.
            get { return _profiles.AsReadOnly();}
        }
        private void GetAllSmartControlLiveProfiles()
        {
            // The loaded list replaces the old one rather than being merged, so every change
            // handler ends with a fresh copy of all stored rows.
            _profiles = DatabaseAccess.LoadSmartcontrolLiveProfiles();
            SystemEvents.GetInstance.SmartControlLiveProfileListChanged.Raise(new object());
        }

        private void UpdateSmartControlLiveProfile(SmartControlLiveProfile smartControlLiveProfile)
        {
            DatabaseAccess.UpdateSmartcontrolLiveProfile(smartControlLiveProfile);
            this.GetAllSmartControlLiveProfiles();
        }

        private void RemoveSmartControlLiveProfile(SmartControlLiveProfile smartControlLiveProfile)
        {
            // The active id is reset to -1 whichever profile is removed, and the change is
            // raised so the bindings, the device listeners and the executor drop the old preset.
            SmartControlLiveProfile.ActiveProfileId = -1;
            DatabaseAccess.DeleteSmartcontrolLiveProfile(smartControlLiveProfile);
            this.GetAllSmartControlLiveProfiles();
            SystemEvents.GetInstance.ActiveSmartControlLiveProfileChanged.Raise(new object());
        }
        
        private void AddSmartControlLiveProfile(SmartControlLiveProfile smartControlLiveProfile)
        {
            DatabaseAccess.CreateSmartControlLiveProfile(smartControlLiveProfile);
            this.GetAllSmartControlLiveProfiles();
        }

        private void SetActiveProfile(SmartControlLiveProfile smartControlLiveProfile)
        {
            // A profile whose Id is null is ignored: the active id keeps its value and no event is
            // raised.
            if(smartControlLiveProfile.Id != null)
            {
                SmartControlLiveProfile.ActiveProfileId = smartControlLiveProfile.Id.Value;
                SystemEvents.GetInstance.ActiveSmartControlLiveProfileChanged.Raise(new object());
            }
        }
    }
}
