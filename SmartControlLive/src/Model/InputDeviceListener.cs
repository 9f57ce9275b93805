/*
 * Keeps one DeviceInputListener per joystick device of the active profile and funnels all their
 * events into ButtonStateChangedFromInputDevice. The constructor builds no listeners. The whole
 * set is torn down and rebuilt each time the active profile or the input device list changes. Each
 * device also gets its own EventWrapper, keyed by its vendor ID, product ID and identifiers
 * concatenated, and GetInputEventsFromDevice hands these out.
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
        private readonly List<DeviceInputListener> _deviceInputListeners;
        private readonly Dictionary<string, EventWrapper<Tuple<InputDevice, ButtonShortcut>>> _inputDeviceEventList;

        public InputDeviceListener(UserBindings userBindings)
        {
            ButtonStateChangedFromInputDevice = new EventWrapper<Tuple<InputDevice, ButtonShortcut>>();
            _inputDeviceEventList = new Dictionary<string, EventWrapper<Tuple<InputDevice, ButtonShortcut>>>();
            _deviceInputListeners = new List<DeviceInputListener>();

            SystemEvents.GetInstance.ActiveSmartControlLiveProfileChanged.Subscribe(UpdateInputDevices);
            SystemEvents.GetInstance.InputDeviceListChanged.Subscribe(UpdateInputDevices);
        }

        public EventWrapper<Tuple<InputDevice, ButtonShortcut>> GetInputEventsFromDevice(string vendorId,
            string productId, string devicePath)
        {
            try
            {
                // An unknown key throws KeyNotFoundException, which is printed and answered with a
                // new EventWrapper that no listener raises.
                return _inputDeviceEventList[vendorId + productId + devicePath];
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return new EventWrapper<Tuple<InputDevice, ButtonShortcut>>();
            }
        }

        /// <summary>
        /// Old wrappers are detached and old threads stopped before the collections are cleared,
        /// and the handler is attached only after all new entries exist.
        /// </summary>
        private void UpdateInputDevices(object o)
        {
            foreach (var keyValuePair in _inputDeviceEventList)
                keyValuePair.Value.Unsubscribe(HandleButtonStateChanged);

            // Each stop can block for up to about 500ms.
            foreach (var deviceInputListener in _deviceInputListeners) deviceInputListener.StopListening();

            _deviceInputListeners.Clear();
            _inputDeviceEventList.Clear();

            foreach (var joystickDevice in DatabaseAccess.LoadJoystickDevices(SmartControlLiveProfile
                .ActiveProfileId))
            {
                // Dictionary.Add throws if two devices produce the same concatenated key.
                _inputDeviceEventList.Add(joystickDevice.VendorId + joystickDevice.ProductId + joystickDevice.Identifiers,
                    new EventWrapper<Tuple<InputDevice, ButtonShortcut>>());
                // Name and Id are left unset, so forwarded events carry a null Name.
                _deviceInputListeners.Add(new DeviceInputListener(new InputDevice
                {
                    VendorId = joystickDevice.VendorId,
                    ProductId = joystickDevice.ProductId,
                    DeviceId = joystickDevice.Identifiers
                }, _inputDeviceEventList[joystickDevice.VendorId + joystickDevice.ProductId + joystickDevice.Identifiers]));
            }

            foreach (var keyValuePair in _inputDeviceEventList)
                keyValuePair.Value.Subscribe(HandleButtonStateChanged);
        }

        private void HandleButtonStateChanged(Tuple<InputDevice, ButtonShortcut> tuple)
        {
            // Forwards a new InputDevice so subscribers get a separate object from the listener's
            // own; Id is not copied and stays 0.
            ButtonStateChangedFromInputDevice.Raise(new Tuple<InputDevice, ButtonShortcut>(new InputDevice
            {
                Name = tuple.Item1.Name,
                VendorId = tuple.Item1.VendorId,
                ProductId = tuple.Item1.ProductId,
                DeviceId = tuple.Item1.DeviceId
            }, tuple.Item2));
        }
    }
}
