/*
 * Drives the Sprint brake settings page by polling: each UpdateGui call compares every bound
 * property with its last seen value. Only the properties that changed get a change notification.
 * The pedal graph and the raw and percentage readings are redrawn when anything changed, when the
 * live reading's percentage differs from the one shown, or on every call while the mouse is on the
 * graph. The bottom deadzone is read from the active profile and written to the brake over USB.
 */
using System;
using LibEvremex.Sim_Pedals_Sprint;

namespace SmartControl.Controller_Sprint_Pedal.ViewModels;

/// <summary>
/// The brake page of the Sprint pedals: the curve and the bottom deadzone. The brake's top setting
/// holds its force in kilograms, which the calibration sets, so it has no top deadzone here.
/// </summary>
public class BrakeSettingsViewModel : PedalSettingsBaseViewModel
{
    /// <summary>
    /// Kept as Brake, in addition to the base class, for the brake-only members AdcOutputValue and
    /// SendUsbMessageDeadzoneBottom.
    /// </summary>
    private Brake _brake;
    /// <summary>
    /// The -1.0 starting values make the first UpdateGui pass raise each notification.
    /// </summary>
    private double _oldDeadzoneBottomValueInPercentage = -1.0;

    private double _oldPedalOutputZeroInPercentage = -1.0;
    private double _oldPedalOutputTwentyInPercentage = -1.0;
    private double _oldPedalOutputFourtyInPercentage = -1.0;
    private double _oldPedalOutputSixtyInPercentage = -1.0;
    private double _oldPedalOutputEightyInPercentage = -1.0;
    private double _oldPedalOutputHundredInPercentage = -1.0;

    private string _oldSelectedItemCombobox = string.Empty;

    public BrakeSettingsViewModel(Brake brake) : base(brake)
    {
        _brake = brake;
    }

    /// <summary>
    /// Polls the profile and the brake once per call, as PedalSettingsViewModel.UpdateGui does.
    /// </summary>
    public void UpdateGui()
    {
        // Set by any change found below; when it is set, the graph and live readings are refreshed
        // at the end of the call.
        var forceRedraw = false;

        HandleProfileChanged();

        if (_oldSelectedItemCombobox != SelectedItemCombobox)
        {
            _oldSelectedItemCombobox = SelectedItemCombobox;
            RaisePropertyChangedEvent(nameof(SelectedItemCombobox));
            forceRedraw = true;
        }

        if (_oldDeadzoneBottomValueInPercentage != DeadzoneBottomValueInPercentage)
        {
            _oldDeadzoneBottomValueInPercentage = DeadzoneBottomValueInPercentage;
            RaisePropertyChangedEvent(nameof(DeadzoneBottomValueInPercentage));
            forceRedraw = true;
        }

        if (_oldPedalOutputZeroInPercentage != PedalOutputZeroInPercentage)
        {
            _oldPedalOutputZeroInPercentage = PedalOutputZeroInPercentage;
            RaisePropertyChangedEvent(nameof(PedalOutputZeroInPercentage));
            forceRedraw = true;
        }

        if (_oldPedalOutputTwentyInPercentage != PedalOutputTwentyInPercentage)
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

        // The raw reading is taken once, so the comparison and the displayed values use the same
        // sample.
        var rawPedalOutputRawValue = _brake.AdcOutputValue;
        if (LibEvremex.Framework.Converter.TwelveBitToPercentage(rawPedalOutputRawValue) != PedalOutputPercentageValue)
        {
            forceRedraw = true;
        }

        // While the mouse is on the graph, the graph is redrawn on every call even if nothing has
        // changed.
        if (forceRedraw || IsMouseOnGraph)
        {
            PedalOutputRawValue = rawPedalOutputRawValue;
            PedalOutputPercentageValue = LibEvremex.Framework.Converter.TwelveBitToPercentage(rawPedalOutputRawValue);
            UpdatePedalGraph(PedalOutputPercentageValue);
            RaisePropertyChangedEvent(nameof(PedalGraph));
            RaisePropertyChangedEvent(nameof(PedalOutputRawValue));
            RaisePropertyChangedEvent(nameof(PedalOutputPercentageValue));
        }
    }

    public double DeadzoneBottomValueInPercentage
    {
        // The profile stores whole percent, and the property exposes a fraction: a stored 15 reads
        // as 0.15.
        get => _brake.ActiveProfile.DeadzoneBottomPercentage / 100.0;
        set
        {
            // The fraction is scaled back to whole percent. Math.Round rounds halves to even by
            // default, so 0.125 gives 12.5, which becomes 12.
            var convertedValue = (int)Math.Round(value * 100D, 0);
            var checkedValue = CheckRangeDeadZoneValue(convertedValue, 0);
            if (checkedValue != DeadzoneBottomValueInPercentage)
            {
                _brake.SendUsbMessageDeadzoneBottom(checkedValue);
            }
        }
    }
}
