/*
 * Provides one shared set of EventWrapper channels through which views and model classes talk
 * without holding references to each other. The instance is built on the first read of GetInstance
 * and reused after that, and every channel is created in the private constructor, so subscribers
 * never meet a null field. Request channels carry the item to add, update or remove to model
 * handlers, which write to the database and then raise a matching changed channel.
 */
using System;
using LibEvremex.Database.Model;
using LibEvremex.Framework;

namespace SmartControlLive.Model
{
    public sealed class SystemEvents
    {
        /// <summary>
        /// Null until the first read of GetInstance.
        /// </summary>
        private static SystemEvents _systemEvents;

        /// <summary>
        /// Private, so GetInstance is the only way to reach the channels.
        /// </summary>
        private SystemEvents()
        {
            SetActiveSmartControlLiveProfile = new EventWrapper<SmartControlLiveProfile>();
            ActiveSmartControlLiveProfileChanged = new EventWrapper<object>();
            SmartControlLiveProfileListChanged = new EventWrapper<object>();

            SmartControlLiveProfileAddRequest = new EventWrapper<SmartControlLiveProfile>();
            SmartControlLiveProfileUpdateRequest = new EventWrapper<SmartControlLiveProfile>();
            SmartControlLiveProfileRemoveRequest = new EventWrapper<SmartControlLiveProfile>();

            ShowAddSmartControliveProvileDialogWindow = new EventWrapper<object>();
            CloseAddSmartControlLiveProvileDialogWindow = new EventWrapper<object>();
            ShowUpdateSmartControlLiveProfileDialogWindow = new EventWrapper<SmartControlLiveProfile>();

            ShowInputBindingsDialogWindow = new EventWrapper<string>();
            CloseInputBindingsDialogWindow = new EventWrapper<object>();

            ShowConfirmDeleteActionDialogWindow = new EventWrapper<SmartControlLiveProfile>();
            CloseConfirmDeleteActionDialogWindow = new EventWrapper<object>();

            ShowConfirmDeleteActionForInputDeviceDialogWindow = new EventWrapper<InputDevice>();
            CloseConfirmDeleteActionForInputDeviceDialogWindow = new EventWrapper<object>();

            ListenToKeyBoardKeysForSmartControlLiveProfile = new EventWrapper<bool>();

            CloseApplication = new EventWrapper<object>();

            ShowAddKeyboardBindingDialogWindow = new EventWrapper<object>();
            ShowUpdateKeyboardBindingDialogWindow = new EventWrapper<KeyboardBinding>();

            ShowAddInputDeviceDialogWindow = new EventWrapper<object>();

            CloseKeyboardBindingDialogWindow = new EventWrapper<object>();
            CloseAddInputDeviceDialogWindow = new EventWrapper<object>();

            KeyBoardUserActionChanged = new EventWrapper<object>();
            KeyboardShortcutChanged = new EventWrapper<object>();

            KeyboardBindingAddRequest = new EventWrapper<KeyboardBinding>();
            KeyboardBindingUpdateRequest = new EventWrapper<KeyboardBinding>();
            KeyboardBindingRemoveRequest = new EventWrapper<KeyboardBinding>();
            KeyboardBindingChanged = new EventWrapper<object>();

            InputDeviceListChanged = new EventWrapper<object>();
            RemoveInputDeviceRequest = new EventWrapper<InputDevice>();

            ShowAddInputDeviceBindingDialogWindow = new EventWrapper<InputDevice>();
            ShowUpdateInputDeviceBindingDialogWindow = new EventWrapper<Tuple<InputDevice, KeyboardBinding>>();

            InputDeviceBindingAddRequest = new EventWrapper<Tuple<InputDevice, KeyboardBinding>>();
            InputDeviceBindingUpdateRequest = new EventWrapper<Tuple<InputDevice, KeyboardBinding>>();
            InputDeviceBindingRemoveRequest = new EventWrapper<Tuple<InputDevice, KeyboardBinding>>();
            InputDeviceBindingChanged = new EventWrapper<InputDevice>();

            SendNotification = new EventWrapper<string>();

            SaveSettings = new EventWrapper();

            RunOnStartUpChanged = new EventWrapper<bool>();

            EnableUserEvents = new EventWrapper<object>();
            DisableUserEvents = new EventWrapper<object>();
        }

        /// <summary>
        /// Creates the instance on the first read and returns that same instance on every later
        /// read.
        /// </summary>
        public static SystemEvents GetInstance
        {
            get
            {
                if (_systemEvents == null)
                {
                    _systemEvents = new SystemEvents();
                }
                return _systemEvents;
            }
        }

        public EventWrapper<SmartControlLiveProfile> SetActiveSmartControlLiveProfile;
        /// <summary>
        /// Raised with a throwaway object; KeyboardBindings reloads on it and raises it after each
        /// keyboard binding change, and UserBindings rebuilds its device bindings on it.
        /// </summary>
        public EventWrapper<object> ActiveSmartControlLiveProfileChanged;
        public EventWrapper<object> SmartControlLiveProfileListChanged;

        /// <summary>
        /// Each request carries the profile it acts on.
        /// </summary>
        public EventWrapper<SmartControlLiveProfile> SmartControlLiveProfileAddRequest;
        public EventWrapper<SmartControlLiveProfile> SmartControlLiveProfileUpdateRequest;
        public EventWrapper<SmartControlLiveProfile> SmartControlLiveProfileRemoveRequest;

        public EventWrapper<object> ShowAddSmartControliveProvileDialogWindow;
        public EventWrapper<object> CloseAddSmartControlLiveProvileDialogWindow;
        public EventWrapper<SmartControlLiveProfile> ShowUpdateSmartControlLiveProfileDialogWindow;

        public EventWrapper<string> ShowInputBindingsDialogWindow;
        public EventWrapper<object> CloseInputBindingsDialogWindow;

        public EventWrapper<SmartControlLiveProfile> ShowConfirmDeleteActionDialogWindow;
        public EventWrapper<object> CloseConfirmDeleteActionDialogWindow;

        public EventWrapper<InputDevice> ShowConfirmDeleteActionForInputDeviceDialogWindow;
        public EventWrapper<object> CloseConfirmDeleteActionForInputDeviceDialogWindow;

        public EventWrapper<bool> ListenToKeyBoardKeysForSmartControlLiveProfile;

        public EventWrapper<object> CloseApplication;

        public EventWrapper<object> ShowAddKeyboardBindingDialogWindow;
        public EventWrapper<KeyboardBinding> ShowUpdateKeyboardBindingDialogWindow;

        public EventWrapper<object> ShowAddInputDeviceDialogWindow;

        public EventWrapper<object> CloseKeyboardBindingDialogWindow;
        public EventWrapper<object> CloseAddInputDeviceDialogWindow;

        public EventWrapper<object> KeyBoardUserActionChanged;
        public EventWrapper<object> KeyboardShortcutChanged;

        /// <summary>
        /// Handled by KeyboardBindings, which writes to the database and then raises
        /// ActiveSmartControlLiveProfileChanged.
        /// </summary>
        public EventWrapper<KeyboardBinding> KeyboardBindingAddRequest;
        public EventWrapper<KeyboardBinding> KeyboardBindingUpdateRequest;
        public EventWrapper<KeyboardBinding> KeyboardBindingRemoveRequest;
        public EventWrapper<object> KeyboardBindingChanged;

        /// <summary>
        /// Both lead UserBindings to rebuild its per-device bindings; the remove request first
        /// deletes the device from the active profile.
        /// </summary>
        public EventWrapper<object> InputDeviceListChanged;
        public EventWrapper<InputDevice> RemoveInputDeviceRequest;

        public EventWrapper<InputDevice> ShowAddInputDeviceBindingDialogWindow;
        public EventWrapper<Tuple<InputDevice, KeyboardBinding>> ShowUpdateInputDeviceBindingDialogWindow;

        /// <summary>
        /// Each request carries the device together with the binding; of the three handlers in
        /// InputDeviceBindings, only the add handler compares that device with its own.
        /// </summary>
        public EventWrapper<Tuple<InputDevice, KeyboardBinding>> InputDeviceBindingAddRequest;
        public EventWrapper<Tuple<InputDevice, KeyboardBinding>> InputDeviceBindingUpdateRequest;
        public EventWrapper<Tuple<InputDevice, KeyboardBinding>> InputDeviceBindingRemoveRequest;
        /// <summary>
        /// Raised by InputDeviceBindings after each add, update or remove, with a new InputDevice
        /// built from its vendor id, product id and device path.
        /// </summary>
        public EventWrapper<InputDevice> InputDeviceBindingChanged;

        /// <summary>
        /// Each message goes to VisualNotification, which shows it only while visual notifications
        /// are enabled.
        /// </summary>
        public EventWrapper<string> SendNotification;

        /// <summary>
        /// Has no payload; Setting writes its current values to the settings file on each raise.
        /// </summary>
        public EventWrapper SaveSettings;

        public EventWrapper<bool> RunOnStartUpChanged;

        public EventWrapper<object> EnableUserEvents;
        public EventWrapper<object> DisableUserEvents;
    }
}
