/*
 * Connects a brake pedal's settings screen to a Brake device object. Getters read live from the
 * brake and its active profile, while setters send USB messages instead of storing values, so a
 * change appears in the UI only after the brake reports it back and a later UpdateGui call
 * compares it. UpdateGui checks each displayed value against a cached copy and raises
 * property-changed only for values that differ since the previous call. Elastomer stack names map
 * to maximum brake forces of 30, 40, 50 and 70 kg, one way when sending and the other way when
 * reading.
 */
using LibEvremex.Framework;
using LibEvremex.Sim_Pedals_Racecenter;
using System;
using SmartControl.ViewModels;

namespace SmartControl.Controller_Racecenter.ViewModels
{
    public class BrakeSettingsViewModel : SettingsBaseViewModel
    {
        /// <summary>
        /// SetElastomerStack and HandleElastomerStackChanged map these names to and from forces in
        /// kilograms. Unknown is only ever produced when reading a force that matches none of the
        /// four.
        /// </summary>
        private const string ELASTOMER_STACK_TWO_SOFT = "Two_Soft";
        private const string ELASTOMER_STACK_LONG_SOFT_SHORT_HARD = "Long_Soft_Short_Hard";
        private const string ELASTOMER_STACK_LONG_HARD_SHORT_SOFT = "Long_Hard_Short_Soft";
        private const string ELASTOMER_STACK_TWO_HARD = "Two_Hard";
        private const string ELASTOMER_STACK_UNKNOWN = "Unknown";

        private readonly Brake _brake;
        private string _selectedElastomerStack;

        /// <summary>
        /// These fields hold the value last announced for the matching property. The -1 starting
        /// values make the first UpdateGui raise events for readings that differ from -1.
        /// </summary>
        private string _oldSelectedElastomerStack;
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
        private double _oldForceAppliedOnBrakeByUser = -1;
        private double _oldTotalForceAppliedOnBrake = -1;
        private int _oldMaximumForceInKilogram = -1;
        private int _oldCalibratedMaximumKilogramValue = -1;
        private int _oldPedalOutputRawAdcValue = -1;
        private double _oldMaximumAllowedForce = -1;
        private int _oldCalibratedMaximumRawAdcValue = -1;

        public BrakeSettingsViewModel(Brake brake) : base(brake)
        {
            _brake = brake;
        }
        
        public void UpdateGui()
        {
            // Set when the profile, the bottom deadzone, any of the six output curve points or the
            // live output changes. It decides whether the pedal graph is rebuilt.
            bool updateObserved = false;

            // The backing field is refreshed from the brake's reported rubber force before the
            // comparison below. A stack picked in the UI therefore gives way to whatever force the
            // device reports.
            HandleElastomerStackChanged();
            if (_oldSelectedElastomerStack != SelectedElastomerStack)
            {
                _oldSelectedElastomerStack = SelectedElastomerStack;
                RaisePropertyChangedEvent("SelectedElastomerStack");
            }

            HandleProfileChanged();
            if (_oldSelectedItemCombobox != SelectedItemCombobox)
            {
                _oldSelectedItemCombobox = SelectedItemCombobox;
                RaisePropertyChangedEvent("SelectedItemCombobox");
                updateObserved = true;
            }

            // The deadzone and the six output points shape the curve, so a change to any of them
            // marks the graph for a rebuild.
            if (_oldDeadzoneBottomValueInPercentage != DeadzoneBottomValueInPercentage)
            {
                _oldDeadzoneBottomValueInPercentage = DeadzoneBottomValueInPercentage;
                RaisePropertyChangedEvent("DeadzoneBottomValueInPercentage");
                updateObserved = true;
            }

            if (_oldPedalOutputZeroInPercentage != PedalOutputZeroInPercentage)
            {
                _oldPedalOutputZeroInPercentage = PedalOutputZeroInPercentage;
                RaisePropertyChangedEvent("PedalOutputZeroInPercentage");
                updateObserved = true;
            }

            if (_oldPedalOutputTwentyInPercentage != PedalOutputTwentyInPercentage)
            {
                _oldPedalOutputTwentyInPercentage = PedalOutputTwentyInPercentage;
                RaisePropertyChangedEvent("PedalOutputTwentyInPercentage");
                updateObserved = true;
            }

            if (_oldPedalOutputFourtyInPercentage != PedalOutputFourtyInPercentage)
            {
                _oldPedalOutputFourtyInPercentage = PedalOutputFourtyInPercentage;
                RaisePropertyChangedEvent("PedalOutputFourtyInPercentage");
                updateObserved = true;
            }

            if (_oldPedalOutputSixtyInPercentage != PedalOutputSixtyInPercentage)
            {
                _oldPedalOutputSixtyInPercentage = PedalOutputSixtyInPercentage;
                RaisePropertyChangedEvent("PedalOutputSixtyInPercentage");
                updateObserved = true;
            }

            if (_oldPedalOutputEightyInPercentage != PedalOutputEightyInPercentage)
            {
                _oldPedalOutputEightyInPercentage = PedalOutputEightyInPercentage;
                RaisePropertyChangedEvent("PedalOutputEightyInPercentage");
                updateObserved = true;
            }

            if (_oldPedalOutputHundredInPercentage != PedalOutputHundredInPercentage)
            {
                _oldPedalOutputHundredInPercentage = PedalOutputHundredInPercentage;
                RaisePropertyChangedEvent("PedalOutputHundredInPercentage");
                updateObserved = true;
            }

            // The raw output is read once, so the comparison and the values shown in the UI come
            // from the same sample.
            var pedalOutputRawValue = _brake.OutputValue;
            if (Converter.TwelveBitToPercentage(pedalOutputRawValue) != PedalOutputPercentageValue)
            {
                updateObserved = true;
            }

            // The graph is also rebuilt whenever the mouse is over it, even with no data change,
            // so it keeps refreshing while hovered.
            if (updateObserved || IsMouseOnGraph)
            {
                PedalOutputRawValue = pedalOutputRawValue;
                PedalOutputPercentageValue = Converter.TwelveBitToPercentage(pedalOutputRawValue);
                UpdatePedalGraph(PedalOutputPercentageValue);

                RaisePropertyChangedEvent("PedalGraph");
                RaisePropertyChangedEvent("PedalOutputRawValue");
                RaisePropertyChangedEvent("PedalOutputPercentageValue");
            }

            // Values from here on only raise their own events and never trigger a graph rebuild.
            if (_oldPedalDeadzoneValue != PedalOutputDeadzoneValue)
            {
                _oldPedalDeadzoneValue = PedalOutputDeadzoneValue;
                RaisePropertyChangedEvent("PedalOutputDeadzoneValue");
            }

            if (_oldDeadzoneBottomValueInAdc != DeadzoneBottomValueInAdc)
            {
                _oldDeadzoneBottomValueInAdc = DeadzoneBottomValueInAdc;
                RaisePropertyChangedEvent("DeadzoneBottomValueInAdc");
            }

            if (_oldForceAppliedOnBrakeByUser != ForceAppliedOnBrakeByUser)
            {
                _oldForceAppliedOnBrakeByUser = ForceAppliedOnBrakeByUser;
                RaisePropertyChangedEvent("ForceAppliedOnBrakeByUser");
            }

            if (_oldTotalForceAppliedOnBrake != TotalForceAppliedOnBrake)
            {
                _oldTotalForceAppliedOnBrake = TotalForceAppliedOnBrake;
                RaisePropertyChangedEvent("TotalForceAppliedOnBrake");
            }
            
            if (_oldCalibratedMaximumKilogramValue != CalibratedMaximumKilogramValue)
            {
                _oldCalibratedMaximumKilogramValue = CalibratedMaximumKilogramValue;
                RaisePropertyChangedEvent("CalibratedMaximumKilogramValue");
            }
            
            if (_oldMaximumForceInKilogram != MaximumForceInKilogram)
            {
                _oldMaximumForceInKilogram = MaximumForceInKilogram;
                RaisePropertyChangedEvent("MaximumForceInKilogram");
            }
        }

        public int CalibratedMaximumRawAdcValue
        {
            // Uses the same factor of 25 that ChangeMaximumBrakeForce multiplies by directly when
            // it sends a calibration value.
            get { return Converter.KiloGramToTwelveBit(_brake.ActiveProfile.MaximumCalibratedForceInKilogram, 25); }
        }

        public int MinimumForceInKilogram
        {
            // Matches the fallback used by CalibratedMaximumKilogramValue.
            get { return 15; }
        }

        public int MaximumForceInKilogram
        {
            get
            {
                // A reported force of zero or less reads as 70, the Two_Hard force.
                // HandleElastomerStackChanged still maps that same reading to Unknown.
                if (_brake.RubberMaximumForce <= 0)
                {
                    return 70;
                }
                return _brake.RubberMaximumForce;
            }
        }

        public int CalibratedMaximumKilogramValue
        {
            get
            {
                // A calibrated value of zero or less reads as 15. Any fractional part is dropped
                // by the cast.
                if (_brake.ActiveProfile.MaximumCalibratedForceInKilogram > 0)
                {
                    return (int)(_brake.ActiveProfile.MaximumCalibratedForceInKilogram);
                }
                
                return 15;
            }

            set
            {
                // Nothing is stored here. The getter shows the new value only once the profile
                // reflects what the brake accepted.
                _brake.SendUsbMessageMaxCalibrationValue(
                    Converter.KiloGramToTwelveBit(value, 25));
            }
        }

        public double DeadzoneBottomValueInPercentage
        {
            get
            {
                // The profile's number is divided by 100, so a stored 5 reads as 0.05. The setter
                // reverses this: 0.049 times 100 is 4.9, which rounds to 5.
                return _brake.ActiveProfile.DeadzoneBottomPercentage / 100.0;
            }
            set
            {
                var deadZoneInput = (int) Math.Round(value * 100, 0);
                // The rounded value passes through CheckRangeDeadZoneValue from the base class
                // before it is compared or sent.
                var deadzone = CheckRangeDeadZoneValue(deadZoneInput, 0);
                if (deadzone != DeadzoneBottomValueInPercentage)
                {
                    _brake.SendUsbMessageDeadzoneBottom(deadzone);
                }
            }
        }

        public double DeadzoneBottomMaxValueInPercentage
        {
            get { return 100; }
            set { }
        }

        public double TotalForceAppliedOnBrake
        {
            // Read straight from the brake. Writes are ignored, and UpdateGui raises the change
            // event.
            get { return _brake.TotalForceAppliedOnBrake; } 
            set { }
        }

        public double ForceAppliedOnBrakeByUser
        {
            get { return _brake.ForceAppliedOnBrakeByUser; } 
            set { }
        }

        public double MaximumAllowedForce
        {
            // Maximum possible force is 12 bit minus Elastomer stack value times 25.
            get
            {
                // With a rubber force of 70, the result is 4095 - 1750 = 2345. A force of 164 or
                // more gives a negative number (164 × 25 = 4100), which is returned as 0.
                var result = 4095 - _brake.RubberMaximumForce * 25;
                return result < 0 ? 0 : result;
            }
            set { }
        }

        // Elastomer stack
        public string SelectedElastomerStack
        {
            get { return _selectedElastomerStack; }
            set
            {
                // A name not handled by SetElastomerStack sends nothing. The next UpdateGui then
                // overwrites the field from the brake's reported force.
                _selectedElastomerStack = value;
                SetElastomerStack(SelectedElastomerStack);
            }
        }

        public void SetSelectedElastomerStackToDefaultValue()
        {
            // Two_Hard leads to a rubber force of 70 being sent.
            SelectedElastomerStack = ELASTOMER_STACK_TWO_HARD;
        }

        private void SetElastomerStack(string elastomerStack)
        {
            // Names outside these four cases, including Unknown, send no message.
            switch (elastomerStack)
            {
                case ELASTOMER_STACK_TWO_SOFT:
                    ChangeMaximumBrakeForce(30);
                    break;
                case ELASTOMER_STACK_LONG_SOFT_SHORT_HARD:
                    ChangeMaximumBrakeForce(40);
                    break;
                case ELASTOMER_STACK_LONG_HARD_SHORT_SOFT:
                    ChangeMaximumBrakeForce(50);
                    break;
                case ELASTOMER_STACK_TWO_HARD:
                    ChangeMaximumBrakeForce(70);
                    break;
            }
        }

        private void ChangeMaximumBrakeForce(int kilos)
        {
            // First change calibration value if it is higher than the new force.
            if (CalibratedMaximumKilogramValue > kilos)
            {
                _brake.SendUsbMessageMaxCalibrationValue((int)(kilos * 25d));
            }

            _brake.SendUsbMessageRubberMaxForce(kilos);
        }
        
        private void HandleElastomerStackChanged()
        {
            // This is the reverse of SetElastomerStack. Any other reported force, including 0 or a
            // value between the four listed, shows as Unknown.
            switch (_brake.RubberMaximumForce)
            {
                case 30:
                    _selectedElastomerStack = ELASTOMER_STACK_TWO_SOFT;
                    break;
                case 40:
                    _selectedElastomerStack = ELASTOMER_STACK_LONG_SOFT_SHORT_HARD;
                    break;
                case 50:
                    _selectedElastomerStack = ELASTOMER_STACK_LONG_HARD_SHORT_SOFT;
                    break;
                case 70:
                    _selectedElastomerStack = ELASTOMER_STACK_TWO_HARD;
                    break;
                default:
                    _selectedElastomerStack = ELASTOMER_STACK_UNKNOWN;
                    break;
            }
        }
    }
}
