/*
 * Holds the keyboard bindings, the profile list and one input-device binding set per joystick
 * stored for the active profile. Whenever the active profile or the device list changes, or a
 * device is removed from the active profile in the database, the device bindings are rebuilt from
 * the database and InputDeviceBindingsChanged is raised for listeners.
 */
using SmartControlLive.Model.JsonDatabase;
using System;
using System.Collections.Generic;
using SmartControlLive;
using LibEvremex.Framework;
using LibEvremex.Database;
using LibEvremex.Database.Model;

namespace SmartControlLive.Model
{
    public class UserBindings
    {
        public EventWrapper<object> InputDeviceBindingsChanged;
        public UserBindings()
        {
            InputDeviceBindingsChanged = new EventWrapper<object>();
            KeyboardBindings = new KeyboardBindings();
            InputDeviceBindings = new List<InputDeviceBindings>();
            SmartControlLiveProfiles = new SmartControlLiveProfiles();
            SystemEvents.GetInstance.ActiveSmartControlLiveProfileChanged.Subscribe(Update);
            SystemEvents.GetInstance.InputDeviceListChanged.Subscribe(Update);
            SystemEvents.GetInstance.RemoveInputDeviceRequest.Subscribe(RemoveInputDevice);
        }

        public KeyboardBindings KeyboardBindings { get; private set; }
        public List<InputDeviceBindings> InputDeviceBindings { get; private set; }
        public SmartControlLiveProfiles SmartControlLiveProfiles { get; private set; }

        private void Update(object o)
        {
            // Old binding sets are cleaned up before they are discarded; the property then points
            // to a new list, so any code holding the old list reference sees it emptied.
            foreach (InputDeviceBindings joystickBindings in InputDeviceBindings)
            {
                joystickBindings.CleanUp();
            }

            InputDeviceBindings.Clear();
            InputDeviceBindings = null;
            InputDeviceBindings = new List<InputDeviceBindings>();

            // Devices are read for the current active profile id, which is -1 right after any
            // profile removal.
            List<JoystickDevice> joystickDevices = DatabaseAccess.LoadJoystickDevices(SmartControlLiveProfile.ActiveProfileId);

            foreach (JoystickDevice joystick in joystickDevices)
            {
                InputDeviceBindings.Add(new InputDeviceBindings(joystick.Name, joystick.VendorId, joystick.ProductId, joystick.Identifiers));
            }

            InputDeviceBindingsChanged.Raise(new object());
        }

        private void RemoveInputDevice(InputDevice inputDevice)
        {
            DatabaseAccess.RemoveInputDevice(SmartControlLiveProfile.ActiveProfileId, inputDevice.DeviceId);
            this.Update(new object());
        }
    }
}
