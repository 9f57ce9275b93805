/*
 * Keeps the bindings of one input device, identified by vendor id, product id and device path, in
 * step with the database for the active profile. The constructor subscribes to the add, update and
 * remove requests for device bindings on the SystemEvents singleton, then loads the current list
 * at once. Each handler writes to the database, reloads the whole list and raises
 * InputDeviceBindingChanged for this device. CleanUp detaches the handlers and must run before an
 * instance is dropped.
 */
using System;
using System.Collections.Generic;
using LibEvremex.Database;
using LibEvremex.Database.Model;

namespace SmartControlLive.Model
{
    public class InputDeviceBindings
    {
        /// <summary>
        /// Replaced, not edited, on each reload, so a view taken from Bindings before a reload
        /// keeps showing the old list.
        /// </summary>
        private List<KeyboardBinding> _bindings;

        public InputDeviceBindings(string name, string vendorId, string productId, string devicePath)
        {
            Name = name;
            VendorId = vendorId;
            ProductId = productId;
            DevicePath = devicePath;

            _bindings = new List<KeyboardBinding>();

            SystemEvents.GetInstance.InputDeviceBindingRemoveRequest.Subscribe(RemoveInputDeviceBinding);
            SystemEvents.GetInstance.InputDeviceBindingAddRequest.Subscribe(AddInputDeviceBinding);
            SystemEvents.GetInstance.InputDeviceBindingUpdateRequest.Subscribe(UpdateInputDevcieBinding);
            // Loads right away so Bindings is filled as soon as the object exists; the argument is
            // ignored.
            UpdateBindings(new object());
        }

        public string Name { get; set; }

        public string VendorId { get; private set; }

        public string ProductId { get; private set; }

        public string DevicePath { get; private set; }

        public IReadOnlyList<KeyboardBinding> Bindings =>
            _bindings.AsReadOnly();

        private void UpdateBindings(object o)
        {
            _bindings = DatabaseAccess.LoadJoystickBinding(SmartControlLiveProfile.ActiveProfileId, DevicePath);
        }

        /// <summary>
        /// No device check is made here, so each subscribed instance deletes the binding, reloads
        /// its own list and raises a change for itself.
        /// </summary>
        private void RemoveInputDeviceBinding(Tuple<InputDevice, KeyboardBinding> tuple)
        {
            DatabaseAccess.DeleteInputDeviceBinding(tuple.Item2);
            UpdateBindings(new object());
            SystemEvents.GetInstance.InputDeviceBindingChanged.Raise(new InputDevice { VendorId = VendorId, ProductId = ProductId, DeviceId = DevicePath});
        }

        private void AddInputDeviceBinding(Tuple<InputDevice, KeyboardBinding> tuple)
        {
            // Only the instance whose three identifiers all match saves the binding, so one add
            // request stores one row even with several devices live.
            if (tuple.Item1.VendorId == VendorId && tuple.Item1.ProductId == ProductId && tuple.Item1.DeviceId == DevicePath)
            {
                DatabaseAccess.SaveButtonBinding(SmartControlLiveProfile.ActiveProfileId, VendorId, ProductId, DevicePath, tuple.Item2);
                UpdateBindings(new object());
                SystemEvents.GetInstance.InputDeviceBindingChanged.Raise(new InputDevice { VendorId = VendorId, ProductId = ProductId, DeviceId = DevicePath });
            }
        }

        private void UpdateInputDevcieBinding(Tuple<InputDevice, KeyboardBinding> tuple)
        {
            DatabaseAccess.UpdateInputDeviceBinding(tuple.Item2);
            UpdateBindings(new object());
            SystemEvents.GetInstance.InputDeviceBindingChanged.Raise(new InputDevice { VendorId = VendorId, ProductId = ProductId, DeviceId = DevicePath });
        }

        /// <summary>
        /// Detaches every handler from the shared singleton; UserBindings calls this on each entry
        /// before rebuilding its device list.
        /// </summary>
        public void CleanUp()
        {
            SystemEvents.GetInstance.InputDeviceBindingRemoveRequest.Unsubscribe(RemoveInputDeviceBinding);
            SystemEvents.GetInstance.InputDeviceBindingAddRequest.Unsubscribe(AddInputDeviceBinding);
            SystemEvents.GetInstance.InputDeviceBindingUpdateRequest.Unsubscribe(UpdateInputDevcieBinding);
            SystemEvents.GetInstance.ActiveSmartControlLiveProfileChanged.Unsubscribe(UpdateBindings);
        }

        ~InputDeviceBindings()
        {
            CleanUp();
        }
    }
}
