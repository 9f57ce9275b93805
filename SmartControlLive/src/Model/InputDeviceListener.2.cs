/*
 * Keeps one event channel for each joystick device of the active profile and forwards every
 * device's button events into one shared event. Channels are keyed by the concatenated vendor id,
 * product id and device identifiers. When the active profile or the device list changes,
 * UpdateInputDevices detaches and stops the old channels and listeners, reloads the devices from
 * the database, and builds and subscribes new ones. Until one of those events fires, both
 * collections are empty.
 */
using System;
using System.Collections.Generic;
using HidSharp;
using LibEvremex.Database;
using LibEvremex.Database.Model;
using LibEvremex.Framework;

namespace SmartControlLive.Model
{
    public class InputDeviceListener
    {
        public EventWrapper<Tuple<InputDevice, ButtonShortcut>> ButtonStateChangedFromInputDevice;

        private Dictionary<string, EventWrapper<Tuple<InputDevice, ButtonShortcut>>> _inputDeviceEventList;

        private List<DeviceInputListener> _deviceInputListeners;
        public InputDeviceListener(UserBindings userBindings)
        {
            ButtonStateChangedFromInputDevice = new EventWrapper<Tuple<InputDevice, ButtonShortcut>>();
            _inputDeviceEventList = new Dictionary<string, EventWrapper<Tuple<InputDevice, ButtonShortcut>>>();
            _deviceInputListeners = new List<DeviceInputListener>();
            
            SystemEvents.GetInstance.ActiveSmartControlLiveProfileChanged.Subscribe(UpdateInputDevices);
            SystemEvents.GetInstance.InputDeviceListChanged.Subscribe(UpdateInputDevices);
        }

        /// <summary>
        /// Any missing key makes the indexer throw; the catch then returns a new wrapper that
        /// nothing raises. A wrapper obtained here stops receiving events after the next update,
        /// because update drops it and stops its listener.
        /// </summary>
        public EventWrapper<Tuple<InputDevice, ButtonShortcut>> GetInputEventsFromDevice(string vendorId, string productId, string devicePath)
        {
            try
            {
                return _inputDeviceEventList[vendorId + productId + devicePath];

            }                
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return new EventWrapper<Tuple<InputDevice, ButtonShortcut>>();
            }
        }

        private void UpdateInputDevices(object o)
        {
            foreach (var eventWrapper in _inputDeviceEventList)
            {
                // The old wrappers are detached before they are dropped so they can no longer
                // reach the shared event.
                eventWrapper.Value.Unsubscribe(HandleButtonStateChanged);
            }

            foreach (var listener in _deviceInputListeners)
            {
                listener.StopListening();
            }
            
            _deviceInputListeners.Clear();
            _inputDeviceEventList.Clear();

            foreach (var joystickDevice in DatabaseAccess.LoadJoystickDevices(SmartControlLiveProfile.ActiveProfileId))
            {
                // Two devices with the same concatenated key make Add throw and end the rebuild
                // part way through.
                _inputDeviceEventList.Add(joystickDevice.VendorId + joystickDevice.ProductId + joystickDevice.Identifiers, new EventWrapper<Tuple<InputDevice, ButtonShortcut>>());
                _deviceInputListeners.Add(new DeviceInputListener(new InputDevice
                {
                    VendorId = joystickDevice.VendorId, 
                    ProductId = joystickDevice.ProductId, 
                    DeviceId = joystickDevice.Identifiers
                }, 
                    _inputDeviceEventList[joystickDevice.VendorId + joystickDevice.ProductId + joystickDevice.Identifiers]));
            }

            foreach (var eventWrapper in _inputDeviceEventList)
            {
                // Subscribing happens only after every channel exists, so each new device is
                // forwarded exactly once.
                eventWrapper.Value.Subscribe(HandleButtonStateChanged);
            }
        }

        /// <summary>
        /// Subscribers get a fresh copy of the device fields rather than the listener's own
        /// InputDevice object.
        /// </summary>
        private void HandleButtonStateChanged(Tuple<InputDevice, ButtonShortcut> tuple) => ButtonStateChangedFromInputDevice.Raise(new Tuple<InputDevice, ButtonShortcut>(new InputDevice
        {
            Name = tuple.Item1.Name,
            VendorId = tuple.Item1.VendorId,
            ProductId = tuple.Item1.ProductId,
            DeviceId = tuple.Item1.DeviceId
        }
            ,tuple.Item2));
    }
}
