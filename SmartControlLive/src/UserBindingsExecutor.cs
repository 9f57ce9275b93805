/*
 * Connects the user's bindings to device actions. At construction, each keyboard binding and each
 * input-device binding has its action event hooked to a handler chosen by action type.
 * Momentary-profile button bindings go to a MomentaryProfileActivator instead, and each
 * SmartControl Live preset's event is hooked as well. Incoming shortcuts and button changes are
 * matched to a binding by id, and that binding's action event is raised, which runs the hooked
 * handler: loading a profile onto every available device, or changing a brake force. Binding and
 * preset changes unmap everything and then remap it, and disabling only unmaps.
 */
using LibEvremex;
using LibEvremex.Interface;
using LibEvremex.Database;
using LibEvremex.Database.Model;
using LibEvremex.Database.Enum;
using System;
using SmartControlLive.Model;
using SmartControlLive.Model.MomentaryProfiles;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using LibEvremex.Framework;

namespace SmartControlLive
{
    public class UserBindingsExecutor
    {
        private readonly UserBindingsExecutorInstrumentation _instrumentation;
        private readonly Setting _setting;
        private readonly UserBindings _userBindings;
        private readonly LowLevelKeyboardListener _keyboardListener;
        private readonly InputDeviceListener _inputDeviceListener;
        private readonly SimController _simController;
        private readonly MomentaryProfileActivator _momentaryProfileActivator;
        /// <summary>
        /// Gates only the preset-shortcut lookup in OnKeyboardShortcutPressed; keyboard bindings
        /// keep firing while it is false.
        /// </summary>
        private bool _isEnabled = true;

        public UserBindingsExecutor(
            Setting setting,
            UserBindings userBindings,
            LowLevelKeyboardListener lowLevelKeyboardListener,
            InputDeviceListener inputDeviceListener,
            SimController simController)
        {
            _instrumentation = new UserBindingsExecutorInstrumentation();
            _setting = setting;
            _userBindings = userBindings;
            _keyboardListener = lowLevelKeyboardListener;
            _inputDeviceListener = inputDeviceListener;
            _simController = simController;

            // The activator shares the same controller, and it holds its own input-to-profile map,
            // which the unmap step clears.
            _momentaryProfileActivator = new MomentaryProfileActivator(_simController);

            // Mapping happens before the input subscriptions below, so a shortcut arriving right
            // after subscription already finds its handlers attached.
            MapkeyboardShortcutToAction();
            MapSmartControlLiveProfileShortcutToAction();
            _keyboardListener.OnKeyboardShurtcutPressed.Subscribe(OnKeyboardShortcutPressed);
            _inputDeviceListener.ButtonStateChangedFromInputDevice.Subscribe(OnButtonPressed);
            // Several system events share this handler, which ignores its argument and always does
            // a full unmap and remap.
            SystemEvents.GetInstance.KeyboardBindingChanged.Subscribe(UpdatekeyboardShortcutToAction);
            // A controller added or removed rebuilds the device lists, and a button binding saved,
            // changed or deleted reloads its device's list; either way the new lists are mapped.
            _userBindings.InputDeviceBindingsChanged.Subscribe(UpdatekeyboardShortcutToAction);
            SystemEvents.GetInstance.InputDeviceBindingChanged.Subscribe(UpdatekeyboardShortcutToAction);
            SystemEvents.GetInstance.EnableUserEvents.Subscribe(UpdatekeyboardShortcutToAction);
            // DisableUserEvents leaves everything unmapped; the mappings return only on an event
            // that calls UpdatekeyboardShortcutToAction, such as EnableUserEvents.
            SystemEvents.GetInstance.DisableUserEvents.Subscribe(DisableUserEvents);
            SystemEvents.GetInstance.ActiveSmartControlLiveProfileChanged.Subscribe(UpdatekeyboardShortcutToAction);
            SystemEvents.GetInstance.SmartControlLiveProfileListChanged.Subscribe(UpdateSmartControlLiveProfileShortcutToAction);
            // Only stores the flag; it does not map or unmap anything.
            SystemEvents.GetInstance.ListenToKeyBoardKeysForSmartControlLiveProfile.Subscribe(HandleListenToKeyBoardKeysForSmartControlLiveProfile);
        }
        private void HandleListenToKeyBoardKeysForSmartControlLiveProfile(bool isEnabled)
        {
            _isEnabled = isEnabled;
        }

        /// <summary>
        /// Unsubscribing before subscribing keeps each preset at one subscription, so a preset
        /// shortcut does not activate the preset twice.
        /// </summary>
        private void UpdateSmartControlLiveProfileShortcutToAction(object o)
        {
            UnmapSmartControlLiveProvileShortcutFromAction();
            MapSmartControlLiveProfileShortcutToAction();
        }

        private void MapSmartControlLiveProfileShortcutToAction()
        {
            // Every preset's event gets the same handler, which receives the preset itself as its
            // argument (see OnKeyboardShortcutPressed).
            foreach (SmartControlLiveProfile profile in _userBindings.SmartControlLiveProfiles.Profiles)
            {
                profile.Event.Subscribe(SetSmartControlLiveProfileAsActiveProfile);
            }
        }
        private void UnmapSmartControlLiveProvileShortcutFromAction()
        {
            foreach (SmartControlLiveProfile profile in _userBindings.SmartControlLiveProfiles.Profiles)
            {
                profile.Event.Unsubscribe(SetSmartControlLiveProfileAsActiveProfile);
            }
        }

        private void MapkeyboardShortcutToAction()
        {
            foreach (InputDeviceBindings inputDevice in _userBindings.InputDeviceBindings)
            {
                foreach (KeyboardBinding bindning in inputDevice.Bindings)
                {
                    // Momentary bindings have the state suffix that OnButtonPressed appends
                    // removed from their stored FirstKey, so "A 🡇" becomes "A". The activator
                    // matches on the bare button name whatever the press state. This overwrites
                    // the binding's own FirstKey, and trimming a name without a suffix leaves it
                    // unchanged.
                    if (bindning.Action.Type == EActionType.ActivateProfileWhilePressingButton)
                    {
                        bindning.Shortcut.FirstKey =
                            bindning.Shortcut.FirstKey
                            .Replace(" 🡇", string.Empty)
                            .Replace(" 🡅", string.Empty)
                            .Trim();

                        // These bindings get no action-event subscription. They are served only by
                        // the activator, which OnButtonPressed consults before any id lookup.
                        AddMappingToMomentaryProfileActivator(inputDevice, bindning);
                    }
                    else
                    {
                        SubscribeToEvents(bindning);
                    }

                }
            }
            // Plain keyboard bindings are always routed through the type switch; a momentary type
            // here matches no case and gets no handler.
            foreach (KeyboardBinding keyboardBinding in _userBindings.KeyboardBindings.Bindings)
            {
                SubscribeToEvents(keyboardBinding);
            }
        }

        private void AddMappingToMomentaryProfileActivator(InputDeviceBindings device, KeyboardBinding binding)
        {
            // The input definition combines the device identity and the button name, so the same
            // button on two different devices maps separately.
            string inputDefinition = MomentaryProfileActivator.CreateInputDefinition(
                device.DevicePath,
                device.VendorId,
                device.ProductId,
                binding.Shortcut.FirstKey
                );
            // Guid.Parse throws a FormatException if the action value is not a GUID string, and
            // that stops the mapping loop of the caller.
            _momentaryProfileActivator.MapInputToProfile(inputDefinition, Guid.Parse(binding.Action.Value));
        }

        /// <summary>
        /// Only the action types listed here get a handler; any other type is silently left
        /// unmapped. UnsubscribeFromEvents must list the same cases with the same methods, or
        /// remapping would stack duplicate handlers.
        /// </summary>
        private void SubscribeToEvents(KeyboardBinding keyboardBinding)
        {
            switch (keyboardBinding.Action.Type)
            {
                case EActionType.SetProfile:
                    keyboardBinding.Action.Event.Subscribe(SetProfile);
                    break;
                case EActionType.SetBrakeForceSimPedalsSprint:
                    keyboardBinding.Action.Event.Subscribe(SetBrakeForceSimPedalsSprint);
                    break;
                case EActionType.IncreaseBrakeForceSimPedalsSprint:
                    keyboardBinding.Action.Event.Subscribe(IncreaseBrakeForceSimPedalsSprint);
                    break;
                case EActionType.DecreaseBrakeForceSimPedalsSprint:
                    keyboardBinding.Action.Event.Subscribe(DecreaseBrakeForceSimPedalsSprint);
                    break;
                case EActionType.SetBrakeForceSimHandbrakeV2:
                    keyboardBinding.Action.Event.Subscribe(SetBrakeForceSimHandbrakeV2);
                    break;
                case EActionType.IncreaseBrakeForceSimHandbrakeV2:
                    keyboardBinding.Action.Event.Subscribe(IncreaseBrakeForceSimHandbrakeV2);
                    break;
                case EActionType.DecreaseBrakeForceSimHandbrakeV2:
                    keyboardBinding.Action.Event.Subscribe(DecreaseBrakeForceSimHandbrakeV2);
                    break;
                case EActionType.SetBrakeForceSimPedalsUltimate:
                    keyboardBinding.Action.Event.Subscribe(SetBrakeForceSimPedalsUltimate);
                    break;
                case EActionType.IncreaseBrakeForceSimPedalsUltimate:
                    keyboardBinding.Action.Event.Subscribe(IncreaseBrakeForceSimPedalsUltimate);
                    break;
                case EActionType.DecreaseBrakeForceSimPedalsUltimate:
                    keyboardBinding.Action.Event.Subscribe(DecreaseBrakeForceSimPedalsUltimate);
                    break;
                case EActionType.SetBrakeForceSimPedalsRacecenter:
                    keyboardBinding.Action.Event.Subscribe(SetBrakeForceSimPedalsRacecenter);
                    break;
                case EActionType.IncreaseBrakeForceSimPedalsRacecenter:
                    keyboardBinding.Action.Event.Subscribe(IncreaseBrakeForceSimPedalsRacecenter);
                    break;
                case EActionType.DecreaseBrakeForceSimPedalsRacecenter:
                    keyboardBinding.Action.Event.Subscribe(DecreaseBrakeForceSimPedalsRacecenter);
                    break;
            }
        }

        private void UnmapkeyboardShortcutToAction()
        {
            foreach (InputDeviceBindings inputDeviceBindings in _userBindings.InputDeviceBindings)
            {
                foreach (KeyboardBinding keyboardBinding in inputDeviceBindings.Bindings)
                {
                    UnsubscribeFromEvents(keyboardBinding);
                }
            }
            foreach (KeyboardBinding keyboardBinding in _userBindings.KeyboardBindings.Bindings)
            {
                UnsubscribeFromEvents(keyboardBinding);
            }
            // Clearing the activator here makes momentary mappings follow the same
            // unmap-then-remap cycle as the event subscriptions.
            _momentaryProfileActivator.ClearInputMappings();
        }

        /// <summary>
        /// Unsubscribe is given the same method group as Subscribe; delegates for the same instance
        /// method on the same target compare equal, which is what allows the removal.
        /// </summary>
        private void UnsubscribeFromEvents(KeyboardBinding keyboardBinding)
        {
            switch (keyboardBinding.Action.Type)
            {
                case EActionType.SetProfile:
                    keyboardBinding.Action.Event.Unsubscribe(SetProfile);
                    break;
                case EActionType.SetBrakeForceSimPedalsSprint:
                    keyboardBinding.Action.Event.Unsubscribe(SetBrakeForceSimPedalsSprint);
                    break;
                case EActionType.IncreaseBrakeForceSimPedalsSprint:
                    keyboardBinding.Action.Event.Unsubscribe(IncreaseBrakeForceSimPedalsSprint);
                    break;
                case EActionType.DecreaseBrakeForceSimPedalsSprint:
                    keyboardBinding.Action.Event.Unsubscribe(DecreaseBrakeForceSimPedalsSprint);
                    break;
                case EActionType.SetBrakeForceSimHandbrakeV2:
                    keyboardBinding.Action.Event.Unsubscribe(SetBrakeForceSimHandbrakeV2);
                    break;
                case EActionType.IncreaseBrakeForceSimHandbrakeV2:
                    keyboardBinding.Action.Event.Unsubscribe(IncreaseBrakeForceSimHandbrakeV2);
                    break;
                case EActionType.DecreaseBrakeForceSimHandbrakeV2:
                    keyboardBinding.Action.Event.Unsubscribe(DecreaseBrakeForceSimHandbrakeV2);
                    break;
                case EActionType.SetBrakeForceSimPedalsUltimate:
                    keyboardBinding.Action.Event.Unsubscribe(SetBrakeForceSimPedalsUltimate);
                    break;
                case EActionType.IncreaseBrakeForceSimPedalsUltimate:
                    keyboardBinding.Action.Event.Unsubscribe(IncreaseBrakeForceSimPedalsUltimate);
                    break;
                case EActionType.DecreaseBrakeForceSimPedalsUltimate:
                    keyboardBinding.Action.Event.Unsubscribe(DecreaseBrakeForceSimPedalsUltimate);
                    break;
                case EActionType.SetBrakeForceSimPedalsRacecenter:
                    keyboardBinding.Action.Event.Unsubscribe(SetBrakeForceSimPedalsRacecenter);
                    break;
                case EActionType.IncreaseBrakeForceSimPedalsRacecenter:
                    keyboardBinding.Action.Event.Unsubscribe(IncreaseBrakeForceSimPedalsRacecenter);
                    break;
                case EActionType.DecreaseBrakeForceSimPedalsRacecenter:
                    keyboardBinding.Action.Event.Unsubscribe(DecreaseBrakeForceSimPedalsRacecenter);
                    break;
            }
        }

        /// <summary>
        /// The argument is ignored. Both unmaps always run first, so the remap below cannot add a
        /// second subscription to an action that is already mapped.
        /// </summary>
        private void UpdatekeyboardShortcutToAction(object o)
        {
            UnmapkeyboardShortcutToAction();
            UnmapSmartControlLiveProvileShortcutFromAction();
            // While SmartControl Live is paused from the tray the bindings stay unmapped, also
            // after a preset or binding change.
            if (_setting.SmartControlLive.IsSmartControlDisabled)
            {
                return;
            }
            MapkeyboardShortcutToAction();
            MapSmartControlLiveProfileShortcutToAction();
        }

        /// <summary>
        /// This is the same unmap as in UpdatekeyboardShortcutToAction, but it never remaps.
        /// </summary>
        private void DisableUserEvents(object o)
        {
            UnmapkeyboardShortcutToAction();
            UnmapSmartControlLiveProvileShortcutFromAction();
        }

        /// <summary>
        /// Keyboard bindings are searched first and the first id match wins, so a preset shortcut
        /// with the same id as a keyboard binding never fires. The _isEnabled check comes after
        /// this loop and so blocks only preset shortcuts.
        /// </summary>
        private void OnKeyboardShortcutPressed(KeyboardShortcut keyboardShortcut)
        {
            foreach (KeyboardBinding keyboardBinding in _userBindings.KeyboardBindings.Bindings)
            {
                if (keyboardShortcut.Id == keyboardBinding.Id)
                {
                    // Raising the action event with the binding's stored value calls the handler
                    // hooked in SubscribeToEvents. For example, a SetProfile binding passes its
                    // profile id string to SetProfile. If the binding is currently unmapped,
                    // nothing happens.
                    keyboardBinding.Action.Event.Raise(keyboardBinding.Action.Value);
                    return;
                }
            }

            if (!_isEnabled)
            {
                return;
            }

            foreach (SmartControlLiveProfile smartControlLiveProfile in _userBindings.SmartControlLiveProfiles.Profiles)
            {
                if (keyboardShortcut.Id == smartControlLiveProfile.ShortcutId)
                {
                    // The preset passes itself as the argument, and this reaches
                    // SetSmartControlLiveProfileAsActiveProfile only while the presets are mapped.
                    smartControlLiveProfile.Event.Raise(smartControlLiveProfile);
                    return;
                }
            }
        }

        private void OnButtonPressed(Tuple<InputDevice, ButtonShortcut> tuple)
        {
            (InputDevice inputDevice, ButtonShortcut button) = tuple;
            // The activator gets the first claim on every button change; only unhandled changes go
            // on to the id lookup.
            if (_momentaryProfileActivator.HandleButtonStateChange(inputDevice, button) == EHandlingResult.Handled)
            {
                return;
            }
            // The suffix marks the button state, " 🡇" when IsFirstKeyUp is Up (released) and " 🡅"
            // otherwise, so "A 🡇" and "A 🡅" are distinct binding ids and each can trigger its own
            // action.
            string buttonAsString = button.FirstKey + (button.IsFirstKeyUp == ButtonState.Up ? " 🡇" : " 🡅");
            // The search stops at the first binding whose id matches on a matching device, so at
            // most one action runs per button change.
            foreach (InputDeviceBindings inputDeviceBindings in _userBindings.InputDeviceBindings)
            {
                if (InputDeviceMatchesBindingsDevice(inputDevice, inputDeviceBindings))
                {
                    foreach (KeyboardBinding bindning in inputDeviceBindings.Bindings)
                    {
                        if (buttonAsString == bindning.Id)
                        {
                            bindning.Action.Event.Raise(bindning.Action.Value);
                            return;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// A device matches only when vendor id, product id, and device id all equal the bound
        /// values; the live DeviceId is compared with the stored DevicePath.
        /// </summary>
        private bool InputDeviceMatchesBindingsDevice(InputDevice inputDevice, InputDeviceBindings inputDeviceBindings)
        {
            return inputDevice.VendorId == inputDeviceBindings.VendorId
                && inputDevice.ProductId == inputDeviceBindings.ProductId
                && inputDevice.DeviceId == inputDeviceBindings.DevicePath;
        }

        /// <summary>
        /// This check also blocks profile changes that arrive through bindings still mapped while
        /// SmartControl Live is disabled.
        /// </summary>
        private void SetProfile(string profileId)
        {
            if (_setting.SmartControlLive.IsSmartControlDisabled)
            {
                _instrumentation.NotChangingProfileOnDevicesBecauseSmartControlLiveIsDisabled();
                return;
            }

            // new Guid throws a FormatException on a malformed id string, before any device is
            // touched.
            Guid profileGuid = new Guid(profileId);
            // The profile is loaded once into the controller's loaded profile, and each device
            // then applies that shared loaded profile. Devices that are not available are skipped
            // inside their own task. Task.WaitAll blocks the caller until all six tasks finish,
            // and it rethrows any task failure as an AggregateException.
            _simController.SimProfileController.LoadProfileFromDatabaseToLoadedProfile(profileGuid);

            Task.WaitAll(
                Task.Run(() => { if (_simController.SimMagShift.IsNormallyAvailable) { _simController.SimMagShift.SetLoadedProfile(); } }),
                Task.Run(() => { if (_simController.SimPedalsSprint.IsNormallyAvailable) { _simController.SimPedalsSprint.SetLoadedProfile(); } }),
                Task.Run(() => { if (_simController.SimPedalsUltimate.IsNormallyAvailable) { _simController.SimPedalsUltimate.SetLoadedProfile(); } }),
                Task.Run(() => { if (_simController.SimPedalsRacecenter.IsNormallyAvailable) { _simController.SimPedalsRacecenter.SetLoadedProfile(); } }),
                Task.Run(() => { if (_simController.SimHandbrakeV2.IsNormallyAvailable) { _simController.SimHandbrakeV2.SetLoadedProfile(); } }),
                Task.Run(() => { if (_simController.SimMagShiftMini.IsNormallyAvailable) { _simController.SimMagShiftMini.SetLoadedProfile(); } })
                );

            // The name lookup and the notification happen only after every device has finished
            // applying the profile.
            string profileName = DatabaseAccess.GetSmartControlProfileNameFromId(profileGuid);
            SystemEvents.GetInstance.SendNotification.Raise("Profile " + profileName + " set.");
            _instrumentation.ProfileOnDevicesChangedTo(profileName);
        }

        /// <summary>
        /// This does not change the preset itself; it raises the event that asks the rest of the
        /// application to make this preset active, then notifies the user.
        /// </summary>
        private void SetSmartControlLiveProfileAsActiveProfile(SmartControlLiveProfile smartControlLiveProfile)
        {
            SystemEvents.GetInstance.SetActiveSmartControlLiveProfile.Raise(smartControlLiveProfile);
            SystemEvents.GetInstance.SendNotification.Raise("SmartControl Live preset set to " + smartControlLiveProfile.Name + ".");
            _instrumentation.SmartControlLivePresetChangedTo(smartControlLiveProfile.Name);
        }

        /// <summary>
        /// The Set variants pass the parsed amount straight through as an absolute force in
        /// kilograms.
        /// </summary>
        private void SetBrakeForceSimPedalsSprint(string value)
        {
            ChangeBrakeforce(_simController.SimPedalsSprint, value, amount => _simController.SimPedalsSprint.Brake.SetBrakeForce(amount));
        }

        /// <summary>
        /// The Increase variants add the amount to the active profile's calibrated maximum. For
        /// example, 40 kg with an amount of 5 requests 45 kg. The reported value is what
        /// SetBrakeForce returns, not the requested number.
        /// </summary>
        private void IncreaseBrakeForceSimPedalsSprint(string value)
        {
            ChangeBrakeforce(_simController.SimPedalsSprint, value, amount =>
            {
                double brakeforceInKilograms = _simController.SimProfileController.ActiveProfile.SimPedalsSprint.BrakeProfile.MaximumCalibratedForceInKilogram + amount;
                return _simController.SimPedalsSprint.Brake.SetBrakeForce(brakeforceInKilograms);
            });
        }

        /// <summary>
        /// The Decrease variants subtract from the same base: 40 kg with an amount of 5 requests 35
        /// kg.
        /// </summary>
        private void DecreaseBrakeForceSimPedalsSprint(string value)
        {
            ChangeBrakeforce(_simController.SimPedalsSprint, value, amount =>
            {
                double brakeforceInKilograms = _simController.SimProfileController.ActiveProfile.SimPedalsSprint.BrakeProfile.MaximumCalibratedForceInKilogram - amount;
                return _simController.SimPedalsSprint.Brake.SetBrakeForce(brakeforceInKilograms);
            });
        }

        private void SetBrakeForceSimHandbrakeV2(string value)
        {
            ChangeBrakeforce(_simController.SimHandbrakeV2, value, amount => _simController.SimHandbrakeV2.Brake.SetBrakeForce(amount));
        }

        /// <summary>
        /// The handbrake variants take their base from HandbrakeProfile instead of BrakeProfile.
        /// </summary>
        private void IncreaseBrakeForceSimHandbrakeV2(string value)
        {
            ChangeBrakeforce(_simController.SimHandbrakeV2, value, amount =>
            {
                double brakeforceInKilograms = _simController.SimProfileController.ActiveProfile.SimHandbrakeV2.HandbrakeProfile.MaximumCalibratedForceInKilogram + amount;
                return _simController.SimHandbrakeV2.Brake.SetBrakeForce(brakeforceInKilograms);
            });
        }

        private void DecreaseBrakeForceSimHandbrakeV2(string value)
        {
            ChangeBrakeforce(_simController.SimHandbrakeV2, value, amount =>
            {
                double brakeforceInKilograms = _simController.SimProfileController.ActiveProfile.SimHandbrakeV2.HandbrakeProfile.MaximumCalibratedForceInKilogram - amount;
                return _simController.SimHandbrakeV2.Brake.SetBrakeForce(brakeforceInKilograms);
            });
        }

        private void SetBrakeForceSimPedalsUltimate(string value)
        {
            ChangeBrakeforce(_simController.SimPedalsUltimate, value, amount => _simController.SimPedalsUltimate.Brake.SetBrakeForce(amount));
        }

        private void IncreaseBrakeForceSimPedalsUltimate(string value)
        {
            ChangeBrakeforce(_simController.SimPedalsUltimate, value, amount =>
            {
                double brakeforceInKilograms = _simController.SimProfileController.ActiveProfile.SimPedalsUltimate.BrakeProfile.MaximumCalibratedForceInKilogram + amount;
                return _simController.SimPedalsUltimate.Brake.SetBrakeForce(brakeforceInKilograms);
            });
        }

        private void DecreaseBrakeForceSimPedalsUltimate(string value)
        {
            ChangeBrakeforce(_simController.SimPedalsUltimate, value, amount =>
            {
                double brakeforceInKilograms = _simController.SimProfileController.ActiveProfile.SimPedalsUltimate.BrakeProfile.MaximumCalibratedForceInKilogram - amount;
                return _simController.SimPedalsUltimate.Brake.SetBrakeForce(brakeforceInKilograms);
            });
        }

        private void SetBrakeForceSimPedalsRacecenter(string value)
        {
            ChangeBrakeforce(_simController.SimPedalsRacecenter, value, amount => _simController.SimPedalsRacecenter.Brake.SetBrakeForce(amount));
        }

        private void IncreaseBrakeForceSimPedalsRacecenter(string value)
        {
            ChangeBrakeforce(_simController.SimPedalsRacecenter, value, amount =>
            {
                double brakeforceInKilograms = _simController.SimProfileController.ActiveProfile.SimPedalsRacecenter.BrakeProfile.MaximumCalibratedForceInKilogram + amount;
                return _simController.SimPedalsRacecenter.Brake.SetBrakeForce(brakeforceInKilograms);
            });
        }

        private void DecreaseBrakeForceSimPedalsRacecenter(string value)
        {
            ChangeBrakeforce(_simController.SimPedalsRacecenter, value, amount =>
            {
                double brakeforceInKilograms = _simController.SimProfileController.ActiveProfile.SimPedalsRacecenter.BrakeProfile.MaximumCalibratedForceInKilogram - amount;
                return _simController.SimPedalsRacecenter.Brake.SetBrakeForce(brakeforceInKilograms);
            });
        }

        /// <summary>
        /// CallerMemberName fills originalCallerName with the calling method's name, such as
        /// IncreaseBrakeForceSimPedalsSprint, so log entries say which action ran.
        /// </summary>
        private void ChangeBrakeforce(IEvremexDevice controller, string parameterAsString, Func<int, double> changeAndReturnActualBrakeforce, [CallerMemberName]string originalCallerName = "")
        {
            // Availability is checked before parsing, so an unavailable device is reported even
            // when the value is also malformed.
            if (!controller.IsNormallyAvailable)
            {
                _instrumentation.NotChangingBrakeforceBecauseControllerNotAvailable(controller);
                return;
            }

            // The value must be a whole number: "5.5" or an empty string fails and changes
            // nothing. A signed value such as "-5" does parse, so a Decrease binding with -5
            // raises the force.
            if (!int.TryParse(parameterAsString, out int amount))
            {
                _instrumentation.ParsingUserBindingParameterFailed(parameterAsString, originalCallerName);
                return;
            }

            // The delegate both applies the change and returns the force that was actually set;
            // only that returned value is logged and shown.
            double actualBrakeForceInKg = changeAndReturnActualBrakeforce(amount);
            _instrumentation.BrakeforceSet(controller, actualBrakeForceInKg, originalCallerName);

            // The notification uses the returned force, so the user sees the applied value even
            // when it differs from the one requested.
            SystemEvents.GetInstance.SendNotification.Raise($"Brakeforce set to {actualBrakeForceInKg} kg.");
        }
    }
}
