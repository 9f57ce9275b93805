/*
 * Keeps the keyboard bindings of the active profile as loaded from the database. Add, update and
 * remove requests from the SystemEvents singleton write to the database and then raise
 * ActiveSmartControlLiveProfileChanged, whose handler here reloads the list. Other subscribers to
 * that event, such as UserBindings, rebuild too.
 */
using System.Collections.Generic;
using LibEvremex.Database;
using LibEvremex.Database.Model;

namespace SmartControlLive.Model
{
    public class KeyboardBindings
    {
        private List<KeyboardBinding> _bindings;

        public KeyboardBindings()
        {
            // Stays empty until the first ActiveSmartControlLiveProfileChanged, since the
            // constructor loads nothing itself.
            _bindings = new List<KeyboardBinding>();

            //SubSribe to events
            SystemEvents.GetInstance.KeyboardBindingRemoveRequest.Subscribe(keyboardBinding => RemoveKeyboardBinding(keyboardBinding));
            SystemEvents.GetInstance.KeyboardBindingAddRequest.Subscribe(keyboardBinding => AddKeyboardBinding(keyboardBinding));
            SystemEvents.GetInstance.KeyboardBindingUpdateRequest.Subscribe(keyboardBinding => UpdateKeyboardBinding(keyboardBinding));
            SystemEvents.GetInstance.ActiveSmartControlLiveProfileChanged.Subscribe(UpdateBindings);
        }

        public IReadOnlyList<KeyboardBinding> Bindings =>
            _bindings.AsReadOnly();

        private void UpdateBindings(object o)
        {
            _bindings = DatabaseAccess.LoadKeyboardBinding(SmartControlLiveProfile.ActiveProfileId);
        }

        private void RemoveKeyboardBinding(KeyboardBinding keyboardBinding)
        {
            DatabaseAccess.DeleteKeyboardBinding(keyboardBinding);
            // The reload runs through this event, not a direct call, so every profile listener
            // refreshes after a keyboard binding change.
            SystemEvents.GetInstance.ActiveSmartControlLiveProfileChanged.Raise(new object());
        }

        private void AddKeyboardBinding(KeyboardBinding keyboardBinding)
        {
            DatabaseAccess.SaveKeyboardBinding(SmartControlLiveProfile.ActiveProfileId, keyboardBinding);
            SystemEvents.GetInstance.ActiveSmartControlLiveProfileChanged.Raise(new object());
        }

        private void UpdateKeyboardBinding(KeyboardBinding keyboardBinding)
        {
            DatabaseAccess.UpdateKeyboardBinding(keyboardBinding);
            SystemEvents.GetInstance.ActiveSmartControlLiveProfileChanged.Raise(new object());
        }
    }
}
