/*
 * View models for the collapsible groups of input bindings: one for keyboard shortcuts and one for
 * each input device. Each group rebuilds its list of row view models from the model bindings every
 * time the list property is read. It raises that property again when SystemEvents reports a change
 * to bindings or to the active profile, so bound views reload. The expand state is a static field
 * in each class, so all groups of one class share it. Adding a shortcut or removing a device is
 * not done here: the commands raise SystemEvents requests, and the main input-bindings view model
 * answers them by opening a dialog.
 */
using System.Windows.Input;

using LibEvremex.Database.Model;
using LibMvvm;
using System.Collections.ObjectModel;
using System;
using SmartControlLive.Model;
using System.Windows;

namespace SmartControlLive.ViewModel
{
    public class KeyboardInputBindingsViewModel : ObservableObject
    {
        /// <summary>
        /// Static, so every keyboard group shares one expand state, but the setter raises change
        /// notices only on the instance it was called on.
        /// </summary>
        private static bool _isShowInputBindingsView = true;
        /// <summary>
        /// One collection instance is kept and refilled by KeyboardBindings1, so views bound to it
        /// stay attached to the same object.
        /// </summary>
        private ObservableCollection<KeyboardBindingViewModel> _keyboardBindings1;

        public KeyboardInputBindingsViewModel(KeyboardBindings keyboardBindings)
        {
            KeyboardBindings = keyboardBindings;
            _keyboardBindings1 = new ObservableCollection<KeyboardBindingViewModel>();

            // Raising the KeyboardBindings1 name makes the view read the getter again, which
            // rebuilds the rows from the current model.
            SystemEvents.GetInstance.KeyboardBindingChanged.Subscribe(o => RaisePropertyChangedEvent("KeyboardBindings1"));
            SystemEvents.GetInstance.ActiveSmartControlLiveProfileChanged.Subscribe(o => RaisePropertyChangedEvent("KeyboardBindings1"));
        }

        public KeyboardBindings KeyboardBindings { get; private set; }

        public string Name
        {
            get
            {
                // Down arrow while expanded, right arrow while collapsed.
                return _isShowInputBindingsView ? "⏷ Keyboard" : "⏵ Keyboard";
            }
        }

        public bool IsShowInputBindingsView
        {
            get
            {
                return _isShowInputBindingsView;
            }

            set
            {
                _isShowInputBindingsView = value;

                RaisePropertyChangedEvent("IsShowInputBindingsView");
                // Name is derived from the expand state, so it is raised as well.
                RaisePropertyChangedEvent("Name");
            }
        }

        private void HandleShowInputBindingsView()
        {
            if (_isShowInputBindingsView)
            {
                IsShowInputBindingsView = false;
            }
            else
            {
                IsShowInputBindingsView = true;
            }
        }

        public ICommand AddNewShortcutCommand
        {
            get
            {
                // A new command is created on each read.
                return new DelegateCommand(HandleAddNewShortcutCommand);
            }
        }

        public ICommand ShowInputBindingsView
        {
            get
            {
                return new DelegateCommand(HandleShowInputBindingsView);
            }
        }

        public ObservableCollection<KeyboardBindingViewModel> KeyboardBindings1
        {
            get
            {
                // Each read clears and refills the same collection with new wrappers numbered by
                // position. With three bindings the rows get 0, 1 and 2. Earlier wrappers are
                // dropped, so any state held on them is lost on every reload.
                _keyboardBindings1.Clear();

                int i = 0;

                foreach (KeyboardBinding k in KeyboardBindings.Bindings)
                {
                    _keyboardBindings1.Add(new KeyboardBindingViewModel(k) { KeyboardBindingListNummer = i++ });
                }

                return _keyboardBindings1;
            }
        }

        private void HandleAddNewShortcutCommand()
        {
            // The payload is a bare object with no binding in it, so the dialog the main view
            // model opens starts empty.
            SystemEvents.GetInstance.ShowAddKeyboardBindingDialogWindow.Raise(new Object());
        }
    }


    public class InputDeviceInputBindingsViewModel : ObservableObject
    {
        /// <summary>
        /// Shared by all device groups, and separate from the keyboard groups' static field.
        /// </summary>
        private static bool _isShowInputBindingsView = true;
        private ObservableCollection<InputDeviceBindingViewModel> _keyboardBindings1;

        public InputDeviceInputBindingsViewModel(InputDeviceBindings inputDeviceBindings)
        {
            InputDeviceBindings = inputDeviceBindings;
            _keyboardBindings1 = new ObservableCollection<InputDeviceBindingViewModel>();

            SystemEvents.GetInstance.ActiveSmartControlLiveProfileChanged.Subscribe(o => RaisePropertyChangedEvent("KeyboardBindings1"));
            SystemEvents.GetInstance.InputDeviceBindingChanged.Subscribe(T => RaisePropertyChangedEvent("KeyboardBindings1"));
        }

        public string Name
        {
            get
            {
                // Uses the device name from the model, with the same arrow prefix as the keyboard
                // group.
                return _isShowInputBindingsView ? "⏷ " + InputDeviceBindings.Name : "⏵ " + InputDeviceBindings.Name;
            }
        }

        public bool IsShowInputBindingsView
        {
            get
            {
                return _isShowInputBindingsView;
            }

            set
            {
                _isShowInputBindingsView = value;

                RaisePropertyChangedEvent("IsShowInputBindingsView");
                RaisePropertyChangedEvent("Name");
            }
        }

        private void HandleShowInputBindingsView()
        {
            if (_isShowInputBindingsView)
            {
                IsShowInputBindingsView = false;
            }
            else
            {
                IsShowInputBindingsView = true;
            }
        }

        public InputDeviceBindings InputDeviceBindings { get; private set; }

        public ICommand AddNewShortcutCommand
        {
            get
            {
                return new DelegateCommand(HandleAddNewShortcutCommand);
            }
        }

        public ICommand RemoveDeviceCommand
        {
            get
            {
                return new DelegateCommand(HandleRemoveDeviceCommand);
            }
        }

        public ICommand ShowInputBindingsView
        {
            get
            {
                return new DelegateCommand(HandleShowInputBindingsView);
            }
        }

        public ObservableCollection<InputDeviceBindingViewModel> KeyboardBindings1
        {
            get
            {
                _keyboardBindings1.Clear();

                int i = 0;

                foreach (KeyboardBinding k in InputDeviceBindings.Bindings)
                {
                    // Each row gets the device's vendor id, product id and path along with its
                    // binding, and is numbered from 0 like the keyboard rows.
                    _keyboardBindings1.Add(new InputDeviceBindingViewModel(InputDeviceBindings.VendorId, InputDeviceBindings.ProductId, InputDeviceBindings.DevicePath, k) { KeyboardBindingListNummer = i++ });
                }

                return _keyboardBindings1;
            }
        }

        private void HandleAddNewShortcutCommand()
        {
            // These three ids are what the main view model matches against the user's device
            // bindings. The dialog opens only if one device matches.
            SystemEvents.GetInstance.ShowAddInputDeviceBindingDialogWindow.Raise(new InputDevice() { VendorId = InputDeviceBindings.VendorId, ProductId = InputDeviceBindings.ProductId, DeviceId = InputDeviceBindings.DevicePath });
        }

        private void HandleRemoveDeviceCommand()
        {
            // Unlike the add request, this one includes the Name; the main view model hands this
            // device to the confirmation dialog's view model.
            SystemEvents.GetInstance.ShowConfirmDeleteActionForInputDeviceDialogWindow.Raise(new InputDevice() { Name = InputDeviceBindings.Name, VendorId = InputDeviceBindings.VendorId, ProductId = InputDeviceBindings.ProductId, DeviceId = InputDeviceBindings.DevicePath });
        }
    }
}
