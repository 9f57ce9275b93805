/*
 * Builds the settings panel for an encoder that can be both turned and pressed by pairing two
 * child views for the same layer. One is bound to a rotary encoder view model for the turn, and
 * the other to a digital input view model for the press. Each child view model reads and writes
 * its own input, and disposing this object disposes both of them.
 */
using System;
using System.Windows.Controls;
using LibEvremex.Sim_Wheel_One;
using LibEvremex.Sim_Wheel_One.Enum;
using SmartControl.Controller_Wheel_One.Views.Profile;

namespace SmartControl.Controller_Wheel_One.ViewModels.Profile;

public class LargeRotaryEncoderConfigurationViewModel : ConfigurationViewModelBase
{
    private readonly ELayer _layer;
    private readonly EDigitalInputId _pressId;
    private readonly EEncoderId _encoderId;

    public LargeRotaryEncoderConfigurationViewModel(SimWheelOneDongleController dongleController, ELayer layer, EDigitalInputId pressId, EEncoderId encoderId) : base(dongleController)
    {
        _layer = layer;
        _pressId = pressId;
        _encoderId = encoderId;
        // Each child view gets its own view model built from the shared controller, so the turn
        // and press settings are edited independently.
        RotationConfigurationView = new RotaryEncoderConfigurationView { DataContext = new RotaryEncoderConfigurationViewModel(DongleController, _encoderId, _layer) };
        PressConfigurationView = new DigitalInputConfigurationView { DataContext = new DigitalInputConfigurationViewModel(DongleController, _pressId, _layer) };
    }

    public UserControl PressConfigurationView { get; }
    public UserControl RotationConfigurationView { get; }

    /// <summary>
    /// Only the child views' data contexts are released here, each one only if it implements
    /// IDisposable.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposing)
            return;
        
        if (PressConfigurationView.DataContext is IDisposable disposablePress)
            disposablePress.Dispose();
        
        if (RotationConfigurationView.DataContext is IDisposable disposableRotation)
            disposableRotation.Dispose();
    }

    public sealed override void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
