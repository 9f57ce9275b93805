/*
 * Mirrors one pedal's profile settings and live output as bindable properties for a settings page.
 * Getters read straight from the pedal and its active profile, turning whole-number percentages
 * into fractions. Setters pass the value through CheckRangeDeadZoneValue and send it to the device
 * over USB rather than storing it. UpdateGui is polled by the owning view model: it compares each
 * property with the copy cached on the previous call and raises PropertyChanged only for those
 * that moved, along with the slider maxima that depend on them. The pedal graph is redrawn only
 * when something changed, the output moved or the mouse is over the graph.
 */
using LibEvremex;
using LibEvremex.Framework;
using LibEvremex.Sim_Pedals_Ultimate;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Series;
using SmartControl.ViewModels;
using System;

namespace SmartControl.Controller_Ultimate.ViewModels
{
    public class PedalSettingsViewModel: SettingsBaseViewModel
    {
        #region Members

        /// <summary>
        /// The pedal that every getter reads from and every setter sends to, set once in the
        /// constructor and also handed to the base class.
        /// </summary>
        private Pedal _pedal = null;
        /// <summary>
        /// Values as of the previous UpdateGui call, used only to detect change; the -1 start
        /// differs from any non-negative reading, so the first call raises notifications for these
        /// properties.
        /// </summary>
        private double _oldDeadzoneTopValueInPercentage = -1;
        private double _oldInvertedDeadzoneTopValueInPercentage = -1;
        private double _oldDeadzoneBottomValueInPercentage = -1;
        private double _oldPedalOutputZeroInPercentage = -1;
        private double _oldPedalOutputTwentyInPercentage = -1;
        private double _oldPedalOutputFourtyInPercentage = -1;
        private double _oldPedalOutputSixtyInPercentage = -1;
        private double _oldPedalOutputEightyInPercentage = -1;
        private double _oldPedalOutputHundredInPercentage = -1;

        #endregion

        #region Members (new)

        private string _oldSelectedItemCombobox = string.Empty;

        /// <summary>
        /// Last ADC-scale values seen by UpdateGui; unlike the percentage caches, a change here
        /// raises only its own notification and does not cause a graph redraw.
        /// </summary>
        private int _oldPedalOutputUnprocedAdcValue = -1;
        private int _oldDeadzoneBottomValueInAdc = 1;
        private int _oldInvertedDeadzoneTopValueInAdc = -1;

        #endregion

        #region Constructor(s)

        public PedalSettingsViewModel(Pedal pedal)
            : base(pedal)
        {
            this._pedal = pedal;
        }

        #endregion

        #region Public Method(s)

        /// <summary>
        /// Called on every tick of the graph timer. Setters never notify bindings themselves, so a
        /// value written from the UI shows up only when this method sees the pedal's profile report
        /// it and the cached copy differ.
        /// </summary>
        public void UpdateGui()
        {
            bool shouldUpdateGui = false;
            this.HandleProfileChanged();

            if (this._oldSelectedItemCombobox != this.SelectedItemCombobox)
            {
                this._oldSelectedItemCombobox = this.SelectedItemCombobox;
                this.RaisePropertyChangedEvent("SelectedItemCombobox");
                shouldUpdateGui = true;
            }

            if (this._oldDeadzoneTopValueInPercentage != this.DeadzoneTopValueInPercentage)
            {
                this._oldDeadzoneTopValueInPercentage = this.DeadzoneTopValueInPercentage;
                this.RaisePropertyChangedEvent("DeadzoneTopValueInPercentage");
                // The bottom slider's maximum is 100 minus the top deadzone, so it must refresh as
                // well; for example, top 30 gives a bottom maximum of 0.70.
                this.RaisePropertyChangedEvent("DeadzoneBottomMaxValueInPercentage");
                this.RaisePropertyChangedEvent("InvertedDeadzoneTopValueInPercentage");
                shouldUpdateGui = true;
            }

            // The inverted value is derived from the same top deadzone, so this block raises the
            // same three names as the one above.
            if(this._oldInvertedDeadzoneTopValueInPercentage != this.InvertedDeadzoneTopValueInPercentage)
            {
                this._oldInvertedDeadzoneTopValueInPercentage = this.InvertedDeadzoneTopValueInPercentage;
                this.RaisePropertyChangedEvent("DeadzoneTopValueInPercentage");
                this.RaisePropertyChangedEvent("DeadzoneBottomMaxValueInPercentage");
                this.RaisePropertyChangedEvent("InvertedDeadzoneTopValueInPercentage");
                shouldUpdateGui = true;
            }

            if (this._oldDeadzoneBottomValueInPercentage != this.DeadzoneBottomValueInPercentage)
            {
                this._oldDeadzoneBottomValueInPercentage = this.DeadzoneBottomValueInPercentage;
                this.RaisePropertyChangedEvent("DeadzoneBottomValueInPercentage");
                // Moving the bottom deadzone changes the top slider's maximum, which is 100 minus
                // the bottom value.
                this.RaisePropertyChangedEvent("DeadzoneTopMaxValueInPercentage");
                this.RaisePropertyChangedEvent("InvertedDeadzoneTopValueInPercentage");
                shouldUpdateGui = true;
            }

            if (this._oldPedalOutputZeroInPercentage != this.PedalOutputZeroInPercentage)
            {
                this._oldPedalOutputZeroInPercentage = this.PedalOutputZeroInPercentage;
                this.RaisePropertyChangedEvent("PedalOutputZeroInPercentage");
                shouldUpdateGui = true;
            }

            if (this._oldPedalOutputTwentyInPercentage != this.PedalOutputTwentyInPercentage)
            {
                this._oldPedalOutputTwentyInPercentage = this.PedalOutputTwentyInPercentage;
                this.RaisePropertyChangedEvent("PedalOutputTwentyInPercentage");
                shouldUpdateGui = true;
            }

            if (this._oldPedalOutputFourtyInPercentage != this.PedalOutputFourtyInPercentage)
            {
                this._oldPedalOutputFourtyInPercentage = this.PedalOutputFourtyInPercentage;
                this.RaisePropertyChangedEvent("PedalOutputFourtyInPercentage");
                shouldUpdateGui = true;
            }

            if (this._oldPedalOutputSixtyInPercentage != this.PedalOutputSixtyInPercentage)
            {
                this._oldPedalOutputSixtyInPercentage = this.PedalOutputSixtyInPercentage;
                this.RaisePropertyChangedEvent("PedalOutputSixtyInPercentage");
                shouldUpdateGui = true;
            }

            if (this._oldPedalOutputEightyInPercentage != this.PedalOutputEightyInPercentage)
            {
                this._oldPedalOutputEightyInPercentage = this.PedalOutputEightyInPercentage;
                this.RaisePropertyChangedEvent("PedalOutputEightyInPercentage");
                shouldUpdateGui = true;
            }

            if (this._oldPedalOutputHundredInPercentage != this.PedalOutputHundredInPercentage)
            {
                this._oldPedalOutputHundredInPercentage = this.PedalOutputHundredInPercentage;
                this.RaisePropertyChangedEvent("PedalOutputHundredInPercentage");
                shouldUpdateGui = true;
            }

            // The output is sampled once, so the stored raw value, its percentage and the graph
            // all come from the same reading.
            int rawValue = this._pedal.OutputValue;
            if (Converter.TwelveBitToPercentage(rawValue) != this.PedalOutputPercentageValue)
            {
                shouldUpdateGui = true;
            }

            // While the mouse is over the graph, it is redrawn on every tick even when nothing
            // changed.
            if (shouldUpdateGui || this.IsMouseOnGraph)
            {
                // Both values are assigned before UpdatePedalGraph runs, and the graph is given
                // the new percentage.
                this.PedalOutputRawValue = rawValue;
                this.PedalOutputPercentageValue = Converter.TwelveBitToPercentage(rawValue);
                this.UpdatePedalGraph(this.PedalOutputPercentageValue);
                this.RaisePropertyChangedEvent("PedalGraph");
                this.RaisePropertyChangedEvent("PedalOutputRawValue");
                this.RaisePropertyChangedEvent("PedalOutputPercentageValue");
            }

            if (this._oldPedalOutputUnprocedAdcValue != this.PedalOutputDeadzoneValue)
            {
                this._oldPedalOutputUnprocedAdcValue = this.PedalOutputDeadzoneValue;
                this.RaisePropertyChangedEvent("PedalOutputDeadzoneValue");
            }

            if (this._oldDeadzoneBottomValueInAdc != this.DeadzoneBottomValueInAdc)
            {
                this._oldDeadzoneBottomValueInAdc = this.DeadzoneBottomValueInAdc;
                this.RaisePropertyChangedEvent("DeadzoneBottomValueInAdc");
            }
            if (this._oldInvertedDeadzoneTopValueInAdc != InvertedDeadzoneTopValueInAdc)
            {
                this._oldInvertedDeadzoneTopValueInAdc = this.InvertedDeadzoneTopValueInAdc;
                this.RaisePropertyChangedEvent("InvertedDeadzoneTopValueInAdc");
            }
        }

        /// <summary>
        /// Read-only view of the pedal's calibrated maximum raw ADC reading; the empty setter
        /// ignores writes.
        /// </summary>
        public int CalibratedMaximumRawAdcValue
        {
            get
            {
                return this._pedal.MaximumRawAdc;
            }
            set
            {
            }
        }

        /// <summary>
        /// The profile keeps the top deadzone as a whole percentage, and this property exposes it
        /// as a fraction, so 25 reads as 0.25.
        /// </summary>
        public double DeadzoneTopValueInPercentage
        {
            get
            {
                return this._pedal.ActiveProfile.DeadzoneTopPercentage / 100.0;
            }
            set
            {
                // Converts back to a whole percentage (0.254 rounds to 25), then checks it against
                // the current bottom deadzone before sending.
                int userInput = (int)Math.Round(value * 100.0, 0);
                int passedBoundaries = CheckRangeDeadZoneValue(userInput, this._pedal.ActiveProfile.DeadzoneBottomPercentage);
                if (passedBoundaries != this.DeadzoneTopValueInPercentage)
                {
                    // Only the device is told; the getter keeps returning the profile's value
                    // until the profile reflects the change.
                    this._pedal.SendUsbMessageDeadzoneTop(passedBoundaries);
                }
            }
        }

        /// <summary>
        /// The top deadzone measured from the other end, so a top of 20 reads as 0.80.
        /// </summary>
        public double InvertedDeadzoneTopValueInPercentage
        {
            get
            {
                return (100 - this._pedal.ActiveProfile.DeadzoneTopPercentage) / 100.0;
            }
            set
            {
                // Reverses the mapping: 0.80 gives 100 - 80 = 20, which is checked and sent as the
                // top deadzone.
                int userInput = 100 - (int)Math.Round(value * 100.0, 0);
                int passedBoundaries = CheckRangeDeadZoneValue(userInput, this._pedal.ActiveProfile.DeadzoneBottomPercentage);
                if (passedBoundaries != this.DeadzoneTopValueInPercentage)
                {
                    this._pedal.SendUsbMessageDeadzoneTop(passedBoundaries);
                }
            }
        }

        /// <summary>
        /// Upper bound for the top deadzone, so a bottom of 30 gives 0.70; writes are ignored.
        /// </summary>
        public double DeadzoneTopMaxValueInPercentage
        {
            get
            {
                return (100 - this._pedal.ActiveProfile.DeadzoneBottomPercentage) / 100.0;
            }
            set
            {
            }
        }

        public double DeadzoneBottomValueInPercentage
        {
            get
            {
                return this._pedal.ActiveProfile.DeadzoneBottomPercentage / 100.0;
            }
            set
            {
                int userInput = (int)Math.Round(value * 100.0, 0);
                // The top deadzone is turned back into a whole percentage by truncating the
                // fraction from its getter, and the bottom value is checked against it.
                int passedBoundaries = CheckRangeDeadZoneValue(userInput, (int)(this.DeadzoneTopValueInPercentage * 100.0));
                if (passedBoundaries != this.DeadzoneBottomValueInPercentage)
                {
                    this._pedal.SendUsbMessageDeadzoneBottom(passedBoundaries);
                }
            }
        }

        /// <summary>
        /// Upper bound for the bottom deadzone as a fraction, 100 minus the top value; writes are
        /// ignored.
        /// </summary>
        public double DeadzoneBottomMaxValueInPercentage
        {
            get
            {
                return (100.0 - this._pedal.ActiveProfile.DeadzoneTopPercentage) / 100.0;
            }
            set
            {
            }
        }

        public int InvertedDeadzoneTopValueInAdc
        {
            get
            {
                // The top deadzone on the twelve-bit scale, measured down from full scale as the
                // pedal takes it. For example, top 20 gives 4095 - 819 = 3276. Writes are ignored.
                return (int)Converter.TWELVE_BIT_MAXIMUM_VALUE - Converter.PercentageToTwelveBit(this._pedal.ActiveProfile.DeadzoneTopPercentage);
            }
            set
            {
            }
        }

        #endregion
    }
}
