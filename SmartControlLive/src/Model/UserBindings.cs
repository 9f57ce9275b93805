/*
 * Gathers the keyboard bindings, the profiles and one InputDeviceBindings object per stored input
 * device of the active profile. When the active profile or the device list changes, or a device is
 * removed, the device objects are detached, rebuilt from the database and
 * InputDeviceBindingsChanged is raised.
 */
using System;
using System.Collections.Generic;
using LibEvremex.Database;
using LibEvremex.Database.Model;
using LibEvremex.Framework;

namespace SmartControlLive.Model
{
    public class UserBindings
    {
        public EventWrapper<object> InputDeviceBindingsChanged;

        public UserBindings()
        {
            InputDeviceBindingsChanged = new EventWrapper<object>();
            KeyboardBindings = new KeyboardBindings();
            // Starts empty; devices are loaded only on the first profile change, device list
            // change or device removal.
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
            // Old entries detach from the singleton before being dropped, otherwise they would
            // stay subscribed and keep handling binding requests.
            foreach (var inputDevice in InputDeviceBindings)
            {
                inputDevice.CleanUp();
            }

            InputDeviceBindings.Clear();
            InputDeviceBindings = null;

            InputDeviceBindings = new List<InputDeviceBindings>();
            var devices = DatabaseAccess.LoadJoystickDevices(SmartControlLiveProfile.ActiveProfileId);
            foreach (var device in devices)
            {
                // The device's Identifiers value becomes the device path each object uses to load
                // and match its bindings.
                InputDeviceBindings.Add(new InputDeviceBindings(device.Name, device.VendorId, device.ProductId,
                    device.Identifiers));
            }

            InputDeviceBindingsChanged.Raise(new object());
        }

        private void RemoveInputDevice(InputDevice inputDevice)
        {
            // The device is removed from the database first, so the rebuild that follows no longer
            // includes it.
            DatabaseAccess.RemoveInputDevice(SmartControlLiveProfile.ActiveProfileId, inputDevice.DeviceId);
            Update(new object());
        }
    }
}
