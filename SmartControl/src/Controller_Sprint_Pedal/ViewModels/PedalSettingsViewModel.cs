/*
 * Pedal settings view model that exposes a pedal's active profile as fractions for binding and
 * refreshes the view by polling rather than by device events. The deadzone properties read
 * straight from _pedal.ActiveProfile and write by sending USB messages, so they keep no copy of
 * their own. UpdateGui is meant to be called repeatedly. Each call compares the displayed values
 * with cached last values, raises property-changed only for those that moved, and redraws the
 * pedal graph when something changed, the live reading moved or the mouse is over the graph.
 */
using System;
using LibEvremex.Sim_Pedals_Sprint;

namespace SmartControl.Controller_Sprint_Pedal.ViewModels;

public class PedalSettingsViewModel : PedalSettingsBaseViewModel
{
    private Pedal _pedal;
    /// <summary>
    /// These cache the last raised values, starting at -1.0, so the first UpdateGui call treats any
    /// property not reading -1.0 as changed.
    /// </summary>
    private double _oldDeadzoneTopValueInPercentage = -1.0;
    private double _oldDeadzoneBottomValueInPercentage = -1.0;

    private double _oldPedalOutputZeroInPercentage = -1.0;
    private double _oldPedalOutputTwentyInPercentage = -1.0;
    private double _oldPedalOutputFourtyInPercentage = -1.0;
    private double _oldPedalOutputSixtyInPercentage = -1.0;
    private double _oldPedalOutputEightyInPercentage = -1.0;
    private double _oldPedalOutputHundredInPercentage = -1.0;

    private string _oldSelectedItemCombobox = string.Empty;
        
    public PedalSettingsViewModel(Pedal pedal) : base(pedal)
    {
        _pedal = pedal;
    }

    public void UpdateGui()
    {
        // Any single detected change below sets this, and nothing clears it during the call.
        var forceRedraw = false;
            
        HandleProfileChanged();
            
        if (_oldSelectedItemCombobox != SelectedItemCombobox)
        {
            _oldSelectedItemCombobox = SelectedItemCombobox;
            RaisePropertyChangedEvent(nameof(SelectedItemCombobox));
            forceRedraw = true;
        }

        if (_oldDeadzoneTopValueInPercentage != DeadzoneTopValueInPercentage)
        {
            _oldDeadzoneTopValueInPercentage = DeadzoneTopValueInPercentage;
            // The bottom maximum is 100 minus the top value, so it has to be re-announced along
            // with the top. For example, a top of 20 gives a bottom maximum of 0.8.
            RaisePropertyChangedEvent(nameof(DeadzoneTopValueInPercentage));
            RaisePropertyChangedEvent(nameof(DeadzoneBottomMaxValueInPercentage));
            forceRedraw = true;
        }
            
        if (_oldDeadzoneBottomValueInPercentage != DeadzoneBottomValueInPercentage)
        {
            _oldDeadzoneBottomValueInPercentage = DeadzoneBottomValueInPercentage;
            // This mirrors the case above: the top maximum depends on the bottom value.
            RaisePropertyChangedEvent(nameof(DeadzoneBottomValueInPercentage));
            RaisePropertyChangedEvent(nameof(DeadzoneTopMaxValueInPercentage));
            forceRedraw = true;
        }
            
        if (_oldPedalOutputZeroInPercentage != PedalOutputZeroInPercentage)
        {
            _oldPedalOutputZeroInPercentage = PedalOutputZeroInPercentage;
            RaisePropertyChangedEvent(nameof(PedalOutputZeroInPercentage));
            forceRedraw = true;
        }
            
        if (_oldPedalOutputTwentyInPercentage != PedalOutputTwentyInPercentage )
        {
            _oldPedalOutputTwentyInPercentage = PedalOutputTwentyInPercentage;
            RaisePropertyChangedEvent(nameof(PedalOutputTwentyInPercentage));
            forceRedraw = true;
        }

        if (_oldPedalOutputFourtyInPercentage != PedalOutputFourtyInPercentage)
        {
            _oldPedalOutputFourtyInPercentage = PedalOutputFourtyInPercentage;
            RaisePropertyChangedEvent(nameof(PedalOutputFourtyInPercentage));
            forceRedraw = true;
        }
            
        if (_oldPedalOutputSixtyInPercentage != PedalOutputSixtyInPercentage)
        {
            _oldPedalOutputSixtyInPercentage = PedalOutputSixtyInPercentage;
            RaisePropertyChangedEvent(nameof(PedalOutputSixtyInPercentage));
            forceRedraw = true;
        }
            
        if (_oldPedalOutputEightyInPercentage != PedalOutputEightyInPercentage)
        {
            _oldPedalOutputEightyInPercentage = PedalOutputEightyInPercentage;
            RaisePropertyChangedEvent(nameof(PedalOutputEightyInPercentage));
            forceRedraw = true;
        }
            
        if (_oldPedalOutputHundredInPercentage != PedalOutputHundredInPercentage)
        {
            _oldPedalOutputHundredInPercentage = PedalOutputHundredInPercentage;
            RaisePropertyChangedEvent(nameof(PedalOutputHundredInPercentage));
            forceRedraw = true;
        }
            
        // The ADC reading is taken once, so the change check and the redraw use the same sample.
        var rawPedalOutputRawValue = _pedal.AdcOutputValue;
        var convertedPedalOutputPercentageValue = LibEvremex.Framework.Converter.TwelveBitToPercentage(rawPedalOutputRawValue);
        // Pedal movement alone triggers a redraw, even when no setting changed.
        if (convertedPedalOutputPercentageValue != PedalOutputPercentageValue)
        {
            forceRedraw = true;
        }
            
        if (forceRedraw || IsMouseOnGraph)
        {
            // The values are stored before UpdatePedalGraph, so the graph and the displayed
            // numbers come from one reading.
            PedalOutputRawValue = rawPedalOutputRawValue;
            PedalOutputPercentageValue = LibEvremex.Framework.Converter.TwelveBitToPercentage(rawPedalOutputRawValue);
            UpdatePedalGraph(PedalOutputPercentageValue);
            RaisePropertyChangedEvent(nameof(PedalGraph));
            RaisePropertyChangedEvent(nameof(PedalOutputRawValue));
            RaisePropertyChangedEvent(nameof(PedalOutputPercentageValue));
        }
    }

    public double DeadzoneTopValueInPercentage
    {
        // The profile holds whole percent and the view uses fractions, so 15 becomes 0.15.
        get => _pedal.ActiveProfile.DeadzoneTopPercentage / 100.0;
        set
        {
            // This converts back to whole percent with rounding: 0.154 becomes 15.4, which rounds
            // to 15. The range check is also given the bottom deadzone.
            var convertedValue = (int)Math.Round(value * 100D, 0);
            var checkedValue = CheckRangeDeadZoneValue(convertedValue, _pedal.ActiveProfile.DeadzoneBottomPercentage);
            if (checkedValue != DeadzoneTopValueInPercentage)
            {
                // Nothing is stored here. The getter keeps returning whatever ActiveProfile holds,
                // and UpdateGui picks up any change on a later poll.
                _pedal.SendUsbMessageDeadzoneTop(checkedValue);
            }
        }
    }
        
    public double DeadzoneTopMaxValueInPercentage
    {
        // The top may use at most what the bottom deadzone leaves, so a bottom of 10 gives 0.9.
        // The setter discards anything assigned.
        get => (100 - _pedal.ActiveProfile.DeadzoneBottomPercentage) / 100.0;
        set {}
    }

    public double DeadzoneBottomValueInPercentage
    {
        get => _pedal.ActiveProfile.DeadzoneBottomPercentage / 100.0;
        set
        {
            var convertedValue = (int)Math.Round(value * 100D, 0);
            // This uses the same conversion as the top setter, checked against the top deadzone.
            var checkedValue = CheckRangeDeadZoneValue(convertedValue, _pedal.ActiveProfile.DeadzoneTopPercentage);
            if (checkedValue != DeadzoneBottomValueInPercentage)
            {
                _pedal.SendUsbMessageDeadzoneBottom(checkedValue);
            }
        }
    }
        
    public double DeadzoneBottomMaxValueInPercentage
    {
        // This mirrors the top maximum: a top of 25 gives 0.75.
        get => (100 - _pedal.ActiveProfile.DeadzoneTopPercentage) / 100.0;
        set {}
    }
}
