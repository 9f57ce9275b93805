/*
 * Backs the handbrake profile settings, on top of SettingsBaseViewModel, which supplies the
 * curve-point, combobox and graph members used here. ProfileViewModel calls UpdateGui on a timer;
 * the method compares each bindable with a cached copy, raises PropertyChanged for those that
 * changed, and redraws the pedal graph when a curve input or the live brake reading moved. Reads
 * come from the Brake's active profile and live values. The setters send USB messages to the
 * device and keep no local copy, so the getters go on reading the active profile.
 */
using LibEvremex.Framework;
using LibEvremex.Sim_Handbrake_V2;
using SmartControl.ViewModels;
using System;

namespace SmartControl.Controller_Handbrake_V2.ViewModels
{
  public class HandBrakeSettingsViewModel : SettingsBaseViewModel
  {
    public HandBrakeSettingsViewModel(Brake brake) : base(brake)
    {
      _brake = brake;
      // Raw 12-bit reading at which the 22 kg maximum is reached. It is computed once here from
      // the brake's raw-per-kilogram factor, and MaximumAllowedForce reports it as 0 when it is
      // negative.
      _maximumAllowedForce = (MAX_TWELVE_BIT_VALUE - (MAXIMUM_FORCE_IN_KILOGRAM * _brake.RAW_VALUE_IS_KILOGRAM));
      // Draws the graph once at construction, so it isn't empty before the first UpdateGui.
      UpdatePedalGraph(PedalOutputPercentageValue);
    }

    /// <summary>
    /// Each change only sets shouldUpdateGraph, so the graph is redrawn at most once per call even
    /// when several curve inputs changed at the same time.
    /// </summary>
    public void UpdateGui()
    {
      bool shouldUpdateGraph = false;

      // Runs first, so the comparisons below see whatever it updates.
      HandleProfileChanged();
      if (_oldSelectedItemCombobox != SelectedItemCombobox)
      {
        _oldSelectedItemCombobox = SelectedItemCombobox;
        RaisePropertyChangedEvent(nameof(SelectedItemCombobox));
        shouldUpdateGraph = true;
      }
      if (_oldDeadzoneBottomValueInPercentage != DeadzoneBottomValueInPercentage)
      {
        _oldDeadzoneBottomValueInPercentage = DeadzoneBottomValueInPercentage;
        RaisePropertyChangedEvent(nameof(DeadzoneBottomValueInPercentage));
        // The deadzone maximum is re-announced together with the bottom deadzone, though its
        // getter always returns 100.
        RaisePropertyChangedEvent(nameof(DeadzoneBottomMaxValueInPercentage));
        shouldUpdateGraph = true;
      }
      if (_oldPedalOutputZeroInPercentage != PedalOutputZeroInPercentage)
      {
        _oldPedalOutputZeroInPercentage = PedalOutputZeroInPercentage;
        RaisePropertyChangedEvent(nameof(PedalOutputZeroInPercentage));
        shouldUpdateGraph = true;
      }
      if (_oldPedalOutputTwentyInPercentage != PedalOutputTwentyInPercentage)
      {
        _oldPedalOutputTwentyInPercentage = PedalOutputTwentyInPercentage;
        RaisePropertyChangedEvent(nameof(PedalOutputTwentyInPercentage));
        shouldUpdateGraph = true;
      }
      if (_oldPedalOutputFourtyInPercentage != PedalOutputFourtyInPercentage)
      {
        _oldPedalOutputFourtyInPercentage = PedalOutputFourtyInPercentage;
        RaisePropertyChangedEvent(nameof(PedalOutputFourtyInPercentage));
        shouldUpdateGraph = true;
      }
      if (_oldPedalOutputSixtyInPercentage != PedalOutputSixtyInPercentage)
      {
        _oldPedalOutputSixtyInPercentage = PedalOutputSixtyInPercentage;
        RaisePropertyChangedEvent(nameof(PedalOutputSixtyInPercentage));
        shouldUpdateGraph = true;
      }
      if (_oldPedalOutputEightyInPercentage != PedalOutputEightyInPercentage)
      {
        _oldPedalOutputEightyInPercentage = PedalOutputEightyInPercentage;
        RaisePropertyChangedEvent(nameof(PedalOutputEightyInPercentage));
        shouldUpdateGraph = true;
      }
      if (_oldPedalOutputHundredInPercentage != PedalOutputHundredInPercentage)
      {
        _oldPedalOutputHundredInPercentage = PedalOutputHundredInPercentage;
        RaisePropertyChangedEvent(nameof(PedalOutputHundredInPercentage));
        shouldUpdateGraph = true;
      }

      // The live reading also counts as a change: the graph is redrawn whenever the raw ADC value,
      // as a percentage, differs from the percentage last stored.
      if (Converter.TwelveBitToPercentage(_brake.RawAdcOutputValue) != PedalOutputPercentageValue)
      {
        shouldUpdateGraph = true;
      }
      // While the mouse is over the graph, it is redrawn on every call whether or not anything
      // changed.
      if (shouldUpdateGraph || IsMouseOnGraph)
      {
        // The stored percentage is refreshed from OutputValue before drawing, so the graph, raw
        // value and percentage are announced together from the same reading.
        PedalOutputPercentageValue = Converter.TwelveBitToPercentage(_brake.OutputValue);
        UpdatePedalGraph(PedalOutputPercentageValue);
        RaisePropertyChangedEvent(nameof(PedalGraph));
        RaisePropertyChangedEvent(nameof(PedalOutputRawValue));
        RaisePropertyChangedEvent(nameof(PedalOutputPercentageValue));
      }

      // These values don't feed the graph and are only re-announced when they change.
      if (_oldPedalDeadzoneValue != PedalOutputDeadzoneValue)
      {
        _oldPedalDeadzoneValue = PedalOutputDeadzoneValue;
        RaisePropertyChangedEvent(nameof(PedalOutputDeadzoneValue));
      }
      if (_oldDeadzoneBottomValueInAdc != DeadzoneBottomValueInAdc)
      {
        _oldDeadzoneBottomValueInAdc = DeadzoneBottomValueInAdc;
        RaisePropertyChangedEvent(nameof(DeadzoneBottomValueInAdc));
      }
      if (_oldForceAppliedOnBrakeByUser != ForceAppliedOnBrakeByUser)
      {
        _oldForceAppliedOnBrakeByUser = ForceAppliedOnBrakeByUser;
        RaisePropertyChangedEvent(nameof(ForceAppliedOnBrakeByUser));
      }
      if (_oldTotalForceAppliedOnBrake != TotalForceAppliedOnBrake)
      {
        _oldTotalForceAppliedOnBrake = TotalForceAppliedOnBrake;
        RaisePropertyChangedEvent(nameof(TotalForceAppliedOnBrake));
      }
      if (_oldCalibratedMaximumKilogramValue != CalibratedMaximumKilogramValue)
      {
        _oldCalibratedMaximumKilogramValue = CalibratedMaximumKilogramValue;
        RaisePropertyChangedEvent(nameof(CalibratedMaximumKilogramValue));
      }
    }

    #region public bindables
    public int CalibratedMaximumKilogramValue
    {
      get
      {
        // A profile whose calibrated maximum isn't positive shows the 5 kg minimum instead.
        if (_brake.ActiveProfile.MaximumCalibratedForceInKilogram > 0)
        {
          return (int)_brake.ActiveProfile.MaximumCalibratedForceInKilogram;
        }
        return MinimumForceInKilogram;
      }
      set
      {
        // Converts the chosen kilograms to 12 bits with the brake's factor truncated to int and
        // sends the result to the device. Nothing is stored here, so the getter changes only when
        // the active profile reports a new maximum.
        _brake.SendUsbMessageMaxCalibrationValue(Converter.KiloGramToTwelveBit(value, (int)_brake.RAW_VALUE_IS_KILOGRAM));
      }
    }

    public int CalibratedMaximumRawAdcValue
    {
      get
      {
        // Same conversion as the setter above, applied to the maximum stored in the profile.
        return Converter.KiloGramToTwelveBit(_brake.ActiveProfile.MaximumCalibratedForceInKilogram, (int)_brake.RAW_VALUE_IS_KILOGRAM);
      }
      set
      {
      }
    }

    public int MinimumForceInKilogram
    {
      get { return MINIMUM_FORCE_IN_KILOGRAM; }
    }

    public int MaximumForceInKilogram
    {
      get { return MAXIMUM_FORCE_IN_KILOGRAM; }
    }

    public double DeadzoneBottomValueInPercentage
    {
      get
      {
        // The profile stores whole percent, and the binding gets a fraction: 15 becomes 0.15.
        return (double)_brake.ActiveProfile.DeadzoneBottomPercentage / MAX_PERCENTAGE_VALUE;
      }
      set
      {
        // Turns the fraction back into whole percent with rounding (0.154 becomes 15), then passes
        // it to CheckRangeDeadZoneValue with MINIMUM_DEADZONE_BOTTOM_VALUE before anything is
        // sent.
        int value1 = (int)Math.Round(value * 100.0);
        int deadzoneBottomValueInPercentage = CheckRangeDeadZoneValue(value1, MINIMUM_DEADZONE_BOTTOM_VALUE);
        if (deadzoneBottomValueInPercentage != this.DeadzoneBottomValueInPercentage)
        {
          _brake.SendUsbMessageDeadzoneBottom(deadzoneBottomValueInPercentage);
        }
      }
    }

    public double DeadzoneBottomMaxValueInPercentage
    {
      get
      {
        return MAX_PERCENTAGE_VALUE;
      }
      set
      {
      }
    }

    public double TotalForceAppliedOnBrake
    {
      get
      {
        return _brake.TotalForceAppliedOnBrake;
      }
      set
      {
      }
    }

    public double ForceAppliedOnBrakeByUser
    {
      get
      {
        return _brake.ForceAppliedOnBrakeByUser;
      }
      set
      {
      }
    }

    public double MaximumAllowedForce
    {
      get
      {
        // A negative raw position is reported as 0.
        if (_maximumAllowedForce < 0)
        {
          return 0;
        }
        return _maximumAllowedForce;
      }
      set
      {
      }
    }

    #endregion public bindables

    #region private fields
    private const int MAX_TWELVE_BIT_VALUE = 4095;
    private const int MINIMUM_FORCE_IN_KILOGRAM = 5;
    private const int MAXIMUM_FORCE_IN_KILOGRAM = 22;
    private const double MAX_PERCENTAGE_VALUE = 100.0;
    private const int MINIMUM_DEADZONE_BOTTOM_VALUE = 0;
    /// <summary>
    /// Most cached copies start at -1 or an empty string, so the first UpdateGui announces each
    /// value unless it happens to equal its seed.
    /// </summary>
    private double _oldDeadzoneBottomValueInPercentage = -1;
    private double _oldPedalOutputZeroInPercentage = -1;
    private double _oldPedalOutputTwentyInPercentage = -1;
    private double _oldPedalOutputFourtyInPercentage = -1;
    private double _oldPedalOutputSixtyInPercentage = -1;
    private double _oldPedalOutputEightyInPercentage = -1;
    private double _oldPedalOutputHundredInPercentage = -1;
    private string _oldSelectedItemCombobox = string.Empty;
    private int _oldPedalDeadzoneValue = -1;
    private int _oldDeadzoneBottomValueInAdc = 1;
    private LibEvremex.Sim_Handbrake_V2.Brake _brake;
    private double _maximumAllowedForce;
    private double _oldForceAppliedOnBrakeByUser = -1;
    private double _oldTotalForceAppliedOnBrake = -1;
    private int _oldPedalOutputRawAdcValue = -1;
    private double _oldMaximumAllowedForce = -1;
    private int _oldCalibratedMaximumKilogramValue = -1;
    private int _oldCalibratedMaximumRawAdcValue = -1;
    #endregion private fields
  }
}
