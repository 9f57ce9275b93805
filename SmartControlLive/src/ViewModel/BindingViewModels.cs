using System;
using System.Windows.Input;
using LibEvremex.Database.Model;
using LibEvremex.Framework;
using LibMvvm;
using SmartControlLive.Model;
using InputDevice = SmartControlLive.Model.InputDevice;

namespace SmartControlLive.ViewModel
{
    /// <summary>
    /// One row of the keyboard section: a shortcut and its action, with edit and delete.
    /// </summary>
    public class KeyboardBindingViewModel : ObservableObject
    {
        public KeyboardBindingViewModel(KeyboardBinding keyboardBinding)
        {
            KeyboardBinding = keyboardBinding;
        }

        public KeyboardBinding KeyboardBinding { get; }

        /// <summary>
        /// The row's place in the list, from 0.
        /// </summary>
        public int KeyboardBindingListNummer { get; set; }

        public string Shortcut => KeyboardBinding.Shortcut.HasShortcutTwoKeys
            ? KeyboardBinding.Shortcut.FirstKey + " + " + KeyboardBinding.Shortcut.SecondKey
            : KeyboardBinding.Shortcut.FirstKey;

        public string Action => KeyboardBinding.Action.Type.GetDescription();

        public ICommand EditCommand => new DelegateCommand(() => SystemEvents.GetInstance.ShowUpdateKeyboardBindingDialogWindow.Raise(KeyboardBinding));

        public ICommand DeleteCommand => new DelegateCommand(() => SystemEvents.GetInstance.KeyboardBindingRemoveRequest.Raise(KeyboardBinding));
    }

    /// <summary>
    /// One row of a game controller's section: a button and its action, with edit and delete.
    /// </summary>
    public class InputDeviceBindingViewModel : ObservableObject
    {
        private readonly InputDevice _inputDevice;

        public InputDeviceBindingViewModel(string vendorId, string productId, string devicePath, KeyboardBinding keyboardBinding)
        {
            _inputDevice = new InputDevice { VendorId = vendorId, ProductId = productId, DeviceId = devicePath };
            KeyboardBinding = keyboardBinding;
        }

        public KeyboardBinding KeyboardBinding { get; }

        /// <summary>
        /// The row's place in the list, from 0.
        /// </summary>
        public int KeyboardBindingListNummer { get; set; }

        public string Shortcut => KeyboardBinding.Shortcut.FirstKey;

        public string Action => KeyboardBinding.Action.Type.GetDescription();

        public ICommand EditCommand => new DelegateCommand(() => SystemEvents.GetInstance.ShowUpdateInputDeviceBindingDialogWindow.Raise(new Tuple<InputDevice, KeyboardBinding>(_inputDevice, KeyboardBinding)));

        public ICommand DeleteCommand => new DelegateCommand(() => SystemEvents.GetInstance.InputDeviceBindingRemoveRequest.Raise(new Tuple<InputDevice, KeyboardBinding>(_inputDevice, KeyboardBinding)));
    }
}
