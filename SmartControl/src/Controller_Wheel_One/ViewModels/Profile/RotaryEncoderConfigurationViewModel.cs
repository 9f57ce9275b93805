/*
 * Edits one rotary encoder's settings on one layer of the active profile and writes each change to
 * the wheel. SyncFromDevice copies the encoder object's values into backing fields; it runs at
 * construction and on every ProfileChanged. Setters for the device-bound properties go through
 * ValidateState, which recomputes the dependent flags, refreshes all bindings and calls
 * SyncToDevice to copy the fields back into the encoder and apply them. The _isInitialized flag
 * blocks writes during the constructor, and the two modifier popups feed keyboard modifier changes
 * back into the increment and decrement outputs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LibEvremex.Framework;
using LibEvremex.Sim_Wheel_One;
using LibEvremex.Sim_Wheel_One.Enum;
using LibMvvm;
using SmartControl.Controller_Wheel_One.Models;
using SmartControl.Controller_Wheel_One.ViewModels.Controls;

namespace SmartControl.Controller_Wheel_One.ViewModels.Profile;

public class RotaryEncoderConfigurationViewModel : ConfigurationViewModelBase
{
    /// <summary>
    /// Used as the starting pulse duration, and sent whenever PulseDuration is null; a cleared
    /// value, for example, sends 30.
    /// </summary>
    private const int DefaultPulseDurationMs = 30;
    
    private List<object> _incrementOutputs;
    private List<object> _decrementOutputs;
    
    private readonly ELayer _layer;
    private readonly RotaryEncoder _encoder;

    private ModifierKeySelectionPopupViewModel _incrementModifierSettingPopupViewModel;
    private ModifierKeySelectionPopupViewModel _decrementModifierSettingPopupViewModel;
    
    private bool _enabled;
    private bool _rateLimitEnabled;
    private Output _incrementOutput;
    private bool _incrementOutputActive;
    private uint? _pulseDuration;
    private Output _decrementOutput;
    private bool _decrementOutputActive;
    private bool _incrementModifierSettingEnabled;
    private bool _decrementModifierSettingEnabled;
    private bool _incrementOutputActiveUnavailable;
    private bool _decrementOutputActiveUnavailable;
    
    /// <summary>
    /// Readonly, but assigned twice in the constructor: false while the defaults are applied, then
    /// true once the device values are loaded. SyncToDevice returns early while it is false.
    /// </summary>
    private readonly bool _isInitialized;
    
    public RotaryEncoderConfigurationViewModel(SimWheelOneDongleController dongleController, EEncoderId encoderId, ELayer activeLayer) : base(dongleController)
    {
        _layer = activeLayer;
        // _layer keeps the layer passed in before this call, because the method takes both ids by
        // ref.
        _encoder = dongleController.ActiveProfile.GetRotaryEncoder(ref encoderId, ref activeLayer);
        _isInitialized = false;

        // The lists hold Separator controls, which are WPF dispatcher objects, so they are created
        // on the UI thread. When there is no Application, both lists stay null.
        Application.Current?.Dispatcher.Invoke(() =>
        {
            IncrementOutputs = CreateListOfAvailableOutputs();
            DecrementOutputs = CreateListOfAvailableOutputs();
        });
        
        // These assignments run while _isInitialized is false, so ValidateState refreshes the
        // bindings but sends nothing to the device; SyncFromDevice then overwrites the values.
        Enabled = true;
        PulseDuration = DefaultPulseDurationMs;
        IncrementOutput = null;
        // The popups are created before SyncFromDevice, which writes the current modifier flags
        // into them, and before SubscribeToEvents, which attaches handlers to these same
        // instances.
        IncrementModifierSettingPopupViewModel = new ModifierKeySelectionPopupViewModel();
        DecrementOutput = null;
        DecrementModifierSettingPopupViewModel = new ModifierKeySelectionPopupViewModel();
        
        SyncFromDevice();
        SubscribeToEvents();
        
        _isInitialized = true;
    }

    public ICommand ResetToDefaultCommand => new DelegateCommand(ResetToDefault);

    public ICommand ShowIncrementModifierSettingPopupCommand => new DelegateCommand(() =>
    {
        IncrementModifierSettingPopupViewModel.IsOpen = true;
    });

    public ICommand ShowDecrementModifierSettingPopupCommand => new DelegateCommand(() =>
    {
        DecrementModifierSettingPopupViewModel.IsOpen = true;
    });
    
    public ModifierKeySelectionPopupViewModel IncrementModifierSettingPopupViewModel
    {
        get => _incrementModifierSettingPopupViewModel;
        set
        {
            if(Equals(value, _incrementModifierSettingPopupViewModel))
                return;
            _incrementModifierSettingPopupViewModel = value;
            OnPropertyChanged();
        }
    }

    public ModifierKeySelectionPopupViewModel DecrementModifierSettingPopupViewModel
    {
        get => _decrementModifierSettingPopupViewModel;
        set
        {
            if(Equals(value, _decrementModifierSettingPopupViewModel))
                return;
            _decrementModifierSettingPopupViewModel = value;
            OnPropertyChanged();
        }
    }
    
    /// <summary>
    /// Rebuilds the keyboard output by applying the popup's new modifiers to the same key code. The
    /// field is written directly, so only IncrementOutput is announced and ValidateState is
    /// skipped, and then the result is sent to the device. A non-keyboard output ignores modifier
    /// changes.
    /// </summary>
    private void IncrementModifierSettingPopupViewModel_InputSettingsChanged()
    {
        if(IncrementOutput is not KeyboardOutput keyboardOutput)
            return;
        
        _incrementOutput = IncrementModifierSettingPopupViewModel.ApplyToKey(keyboardOutput.KeyCode);
        OnPropertyChanged(nameof(IncrementOutput));
        SyncToDevice();
    }

    /// <summary>
    /// Does the same as the increment handler, for the decrement output.
    /// </summary>
    private void DecrementModifierSettingPopupViewModel_InputSettingsChanged()
    {
        if(DecrementOutput is not KeyboardOutput keyboardOutput)
            return;
        
        _decrementOutput = DecrementModifierSettingPopupViewModel.ApplyToKey(keyboardOutput.KeyCode);
        OnPropertyChanged(nameof(DecrementOutput));
        SyncToDevice();
    }

    private void SubscribeToEvents()
    {
        DongleController.ActiveProfile.ProfileChanged.Subscribe(HandleActiveProfileChanged);
        DecrementModifierSettingPopupViewModel.InputSettingsChanged += DecrementModifierSettingPopupViewModel_InputSettingsChanged;
        IncrementModifierSettingPopupViewModel.InputSettingsChanged += IncrementModifierSettingPopupViewModel_InputSettingsChanged;
    }

    /// <summary>
    /// Detaches from whichever popup instances the properties hold at this point. These are the
    /// subscribed ones as long as the properties have not been reassigned since SubscribeToEvents.
    /// </summary>
    private void UnsubscribeFromEvents()
    {
        DongleController.ActiveProfile.ProfileChanged.Unsubscribe(HandleActiveProfileChanged);
        DecrementModifierSettingPopupViewModel.InputSettingsChanged -= DecrementModifierSettingPopupViewModel_InputSettingsChanged;
        IncrementModifierSettingPopupViewModel.InputSettingsChanged -= IncrementModifierSettingPopupViewModel_InputSettingsChanged;
    }
    
    /// <summary>
    /// Any profile change reloads every setting from the encoder object and sends nothing back.
    /// </summary>
    private void HandleActiveProfileChanged(object? profile)
    {
        SyncFromDevice();
    }

    public string EncoderName => _encoder.EncoderId.GetPhysicalInputAction();
    /// <summary>
    /// Only the Fn layer shows the active setting.
    /// </summary>
    public bool IsActiveSettingVisible => _layer == ELayer.Fn;

    public bool Enabled
    {
        get => _enabled;
        set
        {
            if(_enabled == value)
                return;

            _enabled = value;
            ValidateState();
        }
    }

    /// <summary>
    /// Inverse of Enabled. It needs no notification of its own, because ValidateState announces a
    /// change for every property.
    /// </summary>
    public bool Disabled
    {
        get => !_enabled;
        set => Enabled = !value;
    }

    public bool RateLimitEnabled
    {
        get => _rateLimitEnabled;
        set
        {
            if(_rateLimitEnabled == value)
                return;
            
            _rateLimitEnabled = value;
            ValidateState();
        }
    }

    /// <summary>
    /// Normally changed by ValidateState, which writes the field directly; this setter only
    /// notifies under its own name.
    /// </summary>
    public bool IncrementModifierSettingEnabled
    {
        get => _incrementModifierSettingEnabled;
        set
        {
            if(_incrementModifierSettingEnabled == value)
                return;

            _incrementModifierSettingEnabled = value;
            OnPropertyChanged(nameof(IncrementModifierSettingEnabled));
        }
    }
    
    public bool DecrementModifierSettingEnabled
    {
        get => _decrementModifierSettingEnabled;
        set
        {
            if(_decrementModifierSettingEnabled == value)
                return;

            _decrementModifierSettingEnabled = value;
            OnPropertyChanged(nameof(DecrementModifierSettingEnabled));
        }
    }
    
    public List<object> IncrementOutputs
    {
        get => _incrementOutputs;
        set
        {
            if(Equals(value, _incrementOutputs))
                return;
            _incrementOutputs = value;
            OnPropertyChanged();
        }
    }

    public List<object> DecrementOutputs
    {
        get => _decrementOutputs;
        set
        {
            if(Equals(value, _decrementOutputs))
                return;
            _decrementOutputs = value;
            OnPropertyChanged();
        }
    }

    public Output IncrementOutput
    {
        get => _incrementOutput;
        set
        {
            if(Equals(_incrementOutput, value))
                return;
            _incrementOutput = value;
            ValidateState();
        }
    }
    
    public Output DecrementOutput
    {
        get => _decrementOutput;
        set
        {
            if (Equals(_decrementOutput, value))
                return;
            _decrementOutput = value;
            ValidateState();
        }
    }

    /// <summary>
    /// A change here only raises this property's notification and does not go through
    /// ValidateState.
    /// </summary>
    public bool IncrementOutputActive
    {
        get => _incrementOutputActive;
        set
        {
            if(value == _incrementOutputActive)
                return;

            _incrementOutputActive = value;
            OnPropertyChanged(nameof(IncrementOutputActive));
        }
    }

    public bool DecrementOutputActive
    {
        get => _decrementOutputActive;
        set
        {
            if (value == _decrementOutputActive)
                return;

            _decrementOutputActive = value;
            OnPropertyChanged(nameof(DecrementOutputActive));
        }
    }

    /// <summary>
    /// Null is allowed; SyncToDevice then sends DefaultPulseDurationMs.
    /// </summary>
    public uint? PulseDuration
    {
        get => _pulseDuration;
        set
        {
            if (value == _pulseDuration)
                return;
            _pulseDuration = value;
            ValidateState();
        }
    }
    
    public bool IncrementOutputActiveUnavailable
    {
        get => _incrementOutputActiveUnavailable;
        set
        {
            if(value == _incrementOutputActiveUnavailable)
                return;
            
            _incrementOutputActiveUnavailable = value;
            OnPropertyChanged(nameof(IncrementOutputActiveUnavailable));
        }
    }

    public bool DecrementOutputActiveUnavailable
    {
        get => _decrementOutputActiveUnavailable;
        set
        {
            if(value == _decrementOutputActiveUnavailable)
                return;
            
            _decrementOutputActiveUnavailable = value;
            OnPropertyChanged(nameof(DecrementOutputActiveUnavailable));
        }
    }
    
    /// <summary>
    /// Called once per list so the increment and decrement lists each get their own Separator
    /// instances, because a WPF element can have only one parent. The joystick buttons and hat
    /// switches come first, then each keyboard group and the media keys, each group after a
    /// Separator.
    /// </summary>
    private static List<object> CreateListOfAvailableOutputs()
    {
        var allItems = new List<object>(512); //For performance to avoid memory allocation overhead
        allItems.AddRange(AvailableOutputs.Joystick.Buttons);
        allItems.AddRange(AvailableOutputs.Joystick.HatSwitches);
        allItems.Add(new Separator());
        allItems.AddRange(AvailableOutputs.Keyboard.Alphanumeric);
        allItems.Add(new Separator());
        allItems.AddRange(AvailableOutputs.Keyboard.Numpad);
        allItems.Add(new Separator());
        allItems.AddRange(AvailableOutputs.Keyboard.FunctionKeys);
        allItems.Add(new Separator());
        allItems.AddRange(AvailableOutputs.Keyboard.Other);
        allItems.Add(new Separator());
        allItems.AddRange(AvailableOutputs.Keyboard.NavigationCluster);
        allItems.Add(new Separator());
        allItems.AddRange(AvailableOutputs.Media.Keys);
        return allItems;
    }

    /// <summary>
    /// Loads the defaults into the shared encoder object and applies them for this layer; this
    /// method does not update the backing fields here.
    /// </summary>
    private void ResetToDefault()
    {
        _encoder.LoadDefaultSettings();
        DongleController.SteerConfigurationInterface.SetEncoderConfiguration(_encoder, _layer).Apply();
    }
    
    /// <summary>
    /// Every device-bound setter calls this method. For example, a KeyboardOutput for increment
    /// enables its modifier button and, since it is not a ButtonOutput, marks its active setting
    /// unavailable; a ButtonOutput gives the opposite. The four flag fields are written directly,
    /// and the empty property name tells WPF that all properties changed, which also refreshes
    /// Disabled and the flags.
    /// </summary>
    private void ValidateState(bool sendBackToDevice = true)
    {
        _incrementModifierSettingEnabled = IncrementOutput is KeyboardOutput;
        _incrementOutputActiveUnavailable = IncrementOutput is not ButtonOutput;

        _decrementModifierSettingEnabled = DecrementOutput is KeyboardOutput;
        _decrementOutputActiveUnavailable = DecrementOutput is not ButtonOutput;
        
        OnPropertyChanged(string.Empty);

        // SyncFromDevice passes false so values it has just read are not written straight back.
        if (!sendBackToDevice)
            return;

        SyncToDevice();
    }

    private void SyncFromDevice()
    {
        // The fields are written directly so no setter triggers ValidateState or SyncToDevice
        // partway through the load.
        _enabled = _encoder.Active;
        _rateLimitEnabled = _encoder.RateLimitEnabled;
        _pulseDuration = _encoder.PulseDuration;

        try
        {
            // If the stored type and value cannot be turned into an Output, the default button is
            // shown instead; that fallback reaches the device only on the next sync.
            _incrementOutput = Output.FromTypeAndValue(_encoder.IncrementInputDeviceType, _encoder.IncrementInputDeviceValue);
        }
        catch
        {
            _incrementOutput = Output.DefaultButton;
        }

        try
        {
            _decrementOutput = Output.FromTypeAndValue(_encoder.DecrementInputDeviceType, _encoder.DecrementInputDeviceValue);
        }
        catch
        {
            _decrementOutput = Output.DefaultButton;
        }

        // Primes each popup with the modifiers already on the key, so it opens showing them.
        if (IncrementOutput is KeyboardOutput incrementKeyboardOutput)
            IncrementModifierSettingPopupViewModel.CurrentFlags = incrementKeyboardOutput.Modifiers;

        if (DecrementOutput is KeyboardOutput decrementKeyboardOutput)
            DecrementModifierSettingPopupViewModel.CurrentFlags = decrementKeyboardOutput.Modifiers;
        
        ValidateState(false);
    }

    private void SyncToDevice()
    {
        if(!_isInitialized)
            return;
        
        _encoder.RateLimitEnabled = RateLimitEnabled;
        // The uint is narrowed to ushort, which keeps only the low 16 bits of a value above 65535;
        // null sends 30.
        _encoder.PulseDuration = (ushort)(PulseDuration ?? DefaultPulseDurationMs);
        _encoder.Active = Enabled;
        // A null output sends type None and keeps the encoder's previous value.
        _encoder.IncrementInputDeviceType = IncrementOutput?.Type ?? EInputDeviceType.None;
        _encoder.IncrementInputDeviceValue = IncrementOutput?.Value ?? _encoder.IncrementInputDeviceValue;
        _encoder.DecrementInputDeviceType = DecrementOutput?.Type ?? EInputDeviceType.None;
        _encoder.DecrementInputDeviceValue = DecrementOutput?.Value ?? _encoder.DecrementInputDeviceValue;
        // Applies the same encoder object and layer given at construction in a single call.
        DongleController.SteerConfigurationInterface.SetEncoderConfiguration(_encoder, _layer).Apply();
    }
    
    /// <summary>
    /// Events are detached before the popups they point at are disposed.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if(!disposing)
            return;
        UnsubscribeFromEvents();
        IncrementModifierSettingPopupViewModel.Dispose();
        DecrementModifierSettingPopupViewModel.Dispose();
    }

    public sealed override void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
