/*
 * Hosts the main window's single modal dialog slot. The constructor subscribes to show and close
 * requests on SystemEvents. Each show handler puts a dialog view model into Content and blurs the
 * window behind an overlay; most handlers create a new one, while the input-bindings dialog reuses
 * a shared one. Each close handler clears Content and removes the blur. Only one dialog exists at
 * a time, so a show replaces whatever Content held. The input-bindings dialog also turns off
 * keyboard listening for profiles, and several close handlers turn it back on.
 */
using System;
using System.Linq;

using SmartControlLive.Model;
using LibMvvm;
using LibEvremex.Database.Model;

namespace SmartControlLive.ViewModel
{
    public class MainInputBindingsViewModel : ObservableObject
    {
        private UserBindings _userBindings;

        private LowLevelKeyboardListener _lowLevelKeyboardListener;

        private InputDeviceListener _inputDeviceListener;

        private SystemEvents _systemEvents;
        private bool _isControlsEnabled;
        private bool _overlayVisibility;
        private int _blurRadius;
        private object _content;
        private LibEvremex.SimController _simController;

        public MainInputBindingsViewModel(UserBindings userBindings, LowLevelKeyboardListener lowLevelKeyboardListener, InputDeviceListener inputDeviceListener, LibEvremex.SimController simController, Setting setting)
        {
            _userBindings = userBindings;
            _lowLevelKeyboardListener = lowLevelKeyboardListener;
            _inputDeviceListener = inputDeviceListener;
            _simController = simController;

            // Built once and reused each time the input-bindings dialog opens. It must exist
            // before the profile overview is created, because the overview takes it.
            ViewModelInputBindings = new InputBindingsViewModel(_userBindings, _lowLevelKeyboardListener, _inputDeviceListener, simController);
            _systemEvents = SystemEvents.GetInstance;

            ViewModelSmartControlLiveProfileOverview = new SmartControlLiveProfileOverviewViewModel(ViewModelInputBindings, setting);

            // Nothing in this class changes it after this.
            IsControlsEnabled = true;

            // Starts with no dialog, while the overlay and blur keep their defaults of false and
            // 0.
            Content = null;

            // Each subscription binds one show or close request to one handler below. A handler
            // runs whenever any code raises its event.
            SystemEvents.GetInstance.ShowAddSmartControliveProvileDialogWindow.Subscribe(HandleShowAddSmartControlLiveProfileDialogWindow);
            SystemEvents.GetInstance.CloseAddSmartControlLiveProvileDialogWindow.Subscribe(HandleCloseAddSmartControlLiveProvileDialogWindow);

            SystemEvents.GetInstance.ShowUpdateSmartControlLiveProfileDialogWindow.Subscribe(HandleShowUpdateSmartControlLiveProfileDialogWindow);


            SystemEvents.GetInstance.ShowInputBindingsDialogWindow.Subscribe(HandleShowInputBindingsDialogWindow);
            SystemEvents.GetInstance.CloseInputBindingsDialogWindow.Subscribe(HandleCloseInputBindingsDialogWindow);

            // Add and update requests share handler names, and the payload type of each event
            // picks the overload. The add request for keyboards carries a plain object, so it gets
            // the overload that takes no existing binding.
            SystemEvents.GetInstance.ShowAddKeyboardBindingDialogWindow.Subscribe(HandleShowAddKeyboardBindingDialogWindow);
            SystemEvents.GetInstance.ShowAddInputDeviceBindingDialogWindow.Subscribe(HandleShowAddInputDeviceBindingDialogWindow);
            SystemEvents.GetInstance.ShowUpdateKeyboardBindingDialogWindow.Subscribe(HandleShowAddKeyboardBindingDialogWindow);
            SystemEvents.GetInstance.ShowUpdateInputDeviceBindingDialogWindow.Subscribe(HandleShowAddInputDeviceBindingDialogWindow);

            SystemEvents.GetInstance.ShowAddInputDeviceDialogWindow.Subscribe(HandleShowAddInputDeviceDialogWindow);

            SystemEvents.GetInstance.CloseKeyboardBindingDialogWindow.Subscribe(HandleCloseAddKeyboardBindingDialogWindow);
            SystemEvents.GetInstance.CloseAddInputDeviceDialogWindow.Subscribe(HandleCloseAddInputDeviceDialogWindow);

            SystemEvents.GetInstance.ShowConfirmDeleteActionDialogWindow.Subscribe(HandleShowConfirmDeleteActionDialogWindow);
            SystemEvents.GetInstance.CloseConfirmDeleteActionDialogWindow.Subscribe(HandleCloseConfirmDeleteActionDialogWindow);

            SystemEvents.GetInstance.ShowConfirmDeleteActionForInputDeviceDialogWindow.Subscribe(HandleShowConfirmDeleteActionForInputDeviceDialogWindow);
            SystemEvents.GetInstance.CloseConfirmDeleteActionForInputDeviceDialogWindow.Subscribe(HandleCloseConfirmDeleteActionForInputDeviceDialogWindow);
        }

        private void HandleShowAddSmartControlLiveProfileDialogWindow(Object o)
        {
            // A fresh dialog view model is made on every show, so an earlier unfinished one is
            // dropped.
            Content = new SetSmartControlLiveProfileViewModel(_lowLevelKeyboardListener, _userBindings);
            EnableWindowBlur();
        }

        private void HandleCloseAddSmartControlLiveProvileDialogWindow(Object o)
        {
            Content = null;
            DisableWindowBlur();
        }

        private void HandleShowUpdateSmartControlLiveProfileDialogWindow(SmartControlLiveProfile smartControlLiveProfile)
        {
            Content = new SetSmartControlLiveProfileViewModel(_lowLevelKeyboardListener, smartControlLiveProfile, _userBindings);
            EnableWindowBlur();
        }

        private void HandleShowInputBindingsDialogWindow(String profileName)
        {
            // Profile key listening is paused before the dialog appears and resumed by its close
            // handler.
            _systemEvents.ListenToKeyBoardKeysForSmartControlLiveProfile.Raise(false);

            // Set before Content so the reused view model already holds the chosen profile when it
            // is shown.
            ViewModelInputBindings.ProfileName = profileName;

            Content = ViewModelInputBindings;
            EnableWindowBlur();
        }

        /// <summary>
        /// Runs in the reverse order of the show: the dialog goes, then the blur, then listening
        /// resumes.
        /// </summary>
        private void HandleCloseInputBindingsDialogWindow(Object o)
        {
            Content = null;
            DisableWindowBlur();

            _systemEvents.ListenToKeyBoardKeysForSmartControlLiveProfile.Raise(true);
        }

        public InputBindingsViewModel ViewModelInputBindings { get; private set; }

        public SmartControlLiveProfileOverviewViewModel ViewModelSmartControlLiveProfileOverview { get; private set; }

        public object Content
        {
            get
            {
                return _content;
            }

            set
            {
                _content = value;

                RaisePropertyChangedEvent("Content");
            }
        }

        public bool OverlayVisibility
        {
            get
            {
                return _overlayVisibility;
            }

            set
            {
                _overlayVisibility = value;

                RaisePropertyChangedEvent("OverlayVisibility");
            }
        }

        public int BlurRadius
        {
            get
            {
                return _blurRadius;
            }

            set
            {
                _blurRadius = value;

                RaisePropertyChangedEvent("BlurRadius");
            }
        }

        public bool IsControlsEnabled
        {
            get
            {
                return _isControlsEnabled;
            }

            set
            {
                _isControlsEnabled = value;

                RaisePropertyChangedEvent("IsControlsEnabled");
            }
        }

        private void EnableWindowBlur()
        {
            // Radius 5 with the overlay shown; DisableWindowBlur undoes both, in reverse order.
            BlurRadius = 5;
            OverlayVisibility = true;
        }

        private void DisableWindowBlur()
        {
            OverlayVisibility = false;
            BlurRadius = 0;
        }

        private void HandleShowAddKeyboardBindingDialogWindow(Object o)
        {
            // ToList gives the dialog new lists holding the current bindings and profiles, not the
            // model's own collections.
            Content = new SetKeyboardBindingViewModel(_userBindings.KeyboardBindings.Bindings.ToList(), (_userBindings.SmartControlLiveProfiles.Profiles).ToList(), _lowLevelKeyboardListener, _simController);
            EnableWindowBlur();
        }

        private void HandleShowAddKeyboardBindingDialogWindow(KeyboardBinding keyboardBinding)
        {
            Content = new SetKeyboardBindingViewModel(_userBindings.KeyboardBindings.Bindings.ToList(), (_userBindings.SmartControlLiveProfiles.Profiles).ToList(), _lowLevelKeyboardListener, keyboardBinding, _simController);
            EnableWindowBlur();
        }

        private void HandleShowAddInputDeviceBindingDialogWindow(Tuple<InputDevice, KeyboardBinding> tuple)
        {
            // Finds the user's bindings for the device by vendor id, product id and path. The
            // first match opens the dialog with that device's bindings and the binding to edit.
            // With no match, no dialog is shown and no blur is set.
            foreach (var d in _userBindings.InputDeviceBindings)
            {
                if (d.VendorId == tuple.Item1.VendorId && d.ProductId == tuple.Item1.ProductId && d.DevicePath == tuple.Item1.DeviceId)
                {
                    Content = new SetDeviceInputBindingViewModel(d.Bindings.ToList(), tuple.Item1.VendorId, tuple.Item1.ProductId, tuple.Item1.DeviceId, _inputDeviceListener, tuple.Item2, _simController) ;
                    EnableWindowBlur();
                    return;
                }
            }
        }

        private void HandleShowAddInputDeviceBindingDialogWindow(InputDevice inputDevice)
        {
            foreach (var d in _userBindings.InputDeviceBindings)
            {
                if (d.VendorId == inputDevice.VendorId && d.ProductId == inputDevice.ProductId && d.DevicePath == inputDevice.DeviceId)
                {
                    // Uses the same lookup as the update overload, but passes no existing binding.
                    Content = new SetDeviceInputBindingViewModel(d.Bindings.ToList(), inputDevice.VendorId, inputDevice.ProductId, inputDevice.DeviceId, _inputDeviceListener, _simController);
                    EnableWindowBlur();
                    return;
                }
            }
        }

        private void HandleShowAddInputDeviceDialogWindow(Object o)
        {
            // Needs none of the shared bindings, listeners or sim controller.
            Content = new AddInputDeviceViewModel();
            EnableWindowBlur();
        }

        /// <summary>
        /// These dialogs are opened from the input-bindings dialog and replace it, so closing them
        /// closes it too and turns profile key listening back on as its own close does.
        /// </summary>
        private void HandleCloseAddKeyboardBindingDialogWindow(Object o)
        {
            Content = null;
            DisableWindowBlur();

            _systemEvents.ListenToKeyBoardKeysForSmartControlLiveProfile.Raise(true);
        }

        private void HandleCloseAddInputDeviceDialogWindow(Object o)
        {
            Content = null;
            DisableWindowBlur();

            _systemEvents.ListenToKeyBoardKeysForSmartControlLiveProfile.Raise(true);
        }

        private void HandleShowConfirmDeleteActionDialogWindow(SmartControlLiveProfile smartControlLiveProfile)
        {
            // The confirmation view model receives the profile here; for devices, the InputDevice
            // handler below is used instead.
            Content = new ConfirmDeleteActionDialogWindowViewModel(smartControlLiveProfile);
            EnableWindowBlur();
        }

        /// <summary>
        /// Also closes the confirmation for a game controller, which replaced the input-bindings
        /// dialog.
        /// </summary>
        private void HandleCloseConfirmDeleteActionDialogWindow(Object o)
        {
            Content = null;
            DisableWindowBlur();

            _systemEvents.ListenToKeyBoardKeysForSmartControlLiveProfile.Raise(true);
        }

        private void HandleShowConfirmDeleteActionForInputDeviceDialogWindow(InputDevice inputDevice)
        {
            // The device carries its name and ids from the group's remove request.
            Content = new ConfirmDeleteActionDialogWindowViewModel(inputDevice);
            EnableWindowBlur();
        }

        private void HandleCloseConfirmDeleteActionForInputDeviceDialogWindow(Object o)
        {
            // Clears only the dialog and blur, leaving profile key listening as it is, as the
            // profile-dialog close does.
            Content = null;
            DisableWindowBlur();
        }
    }
}
