/*
 * Presents one pedal's active profile to the UI as fractions from 0 to 1: deadzone limits, output
 * curve points and a live output graph. The getters read the pedal's active profile, which stores
 * whole percentages. The setters round the value back to a whole percentage, range-check it
 * against the opposite deadzone, and send it to the pedal as a USB message without writing the
 * profile themselves. UpdateGui is meant to be called repeatedly. Each call compares every shown
 * value with the copy cached on the previous call and raises PropertyChanged only for values that
 * differ. It redraws the graph when any setting changed, when the live output moved, or while the
 * mouse is over the graph.
 */
using System;

using LibEvremex.Framework;
using LibEvremex.Sim_Pedals_Racecenter;

using SmartControl.Profile.Models;
using SmartControl.ViewModels;

namespace SmartControl.Controller_Racecenter.ViewModels
{
	public class PedalSettingsViewModel : SettingsBaseViewModel
	{
		private Pedal _pedal;
		/// <summary>
		/// Each _old field caches what the previous UpdateGui call saw; starting at -1 makes the
		/// first comparison normally differ, so the first call publishes every value.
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
		private string _oldSelectedItemCombobox = string.Empty;
		private int _oldPedalOutputUnprocedAdcValue = -1;
		private int _oldDeadzoneBottomValueInAdc = 1;
		private int _oldInvertedDeadzoneTopValueInAdc = -1;

		public PedalSettingsViewModel(Pedal pedal)
			: base(pedal)
		{
			_pedal = pedal;
		}

		public void UpdateGui()
		{
			// Collects whether any setting changed, so the graph below is redrawn once per call
			// rather than once per property.
			bool updateGui = false;

			HandleProfileChanged();

			// Combobox
			if (_oldSelectedItemCombobox != SelectedItemCombobox)
			{
				_oldSelectedItemCombobox = SelectedItemCombobox;
				RaisePropertyChangedEvent(nameof(SelectedItemCombobox));
				updateGui = true;
			}

			// Deadzone top
			if (_oldDeadzoneTopValueInPercentage != DeadzoneTopValueInPercentage)
			{
				// The bottom maximum and the inverted top are both computed from the stored top,
				// so they are raised with it; a top of 0.10 gives 0.90 for each.
				_oldDeadzoneTopValueInPercentage = DeadzoneTopValueInPercentage;
				RaisePropertyChangedEvent(nameof(DeadzoneTopValueInPercentage));
				RaisePropertyChangedEvent(nameof(DeadzoneBottomMaxValueInPercentage));
				RaisePropertyChangedEvent(nameof(InvertedDeadzoneTopValueInPercentage));
				updateGui = true;
			}

			if (_oldInvertedDeadzoneTopValueInPercentage != InvertedDeadzoneTopValueInPercentage)
			{
				// The inverted top mirrors the same stored value as the block above, so both
				// blocks normally fire together on one change and raise the same three names.
				_oldInvertedDeadzoneTopValueInPercentage = InvertedDeadzoneTopValueInPercentage;
				RaisePropertyChangedEvent(nameof(DeadzoneTopValueInPercentage));
				RaisePropertyChangedEvent(nameof(DeadzoneBottomMaxValueInPercentage));
				RaisePropertyChangedEvent(nameof(InvertedDeadzoneTopValueInPercentage));
				updateGui = true;
			}

			// Deadzone bottom
			if (_oldDeadzoneBottomValueInPercentage != DeadzoneBottomValueInPercentage)
			{
				// DeadzoneTopMaxValueInPercentage is one minus the bottom, so a bottom change
				// moves the upper limit offered for the top.
				_oldDeadzoneBottomValueInPercentage = DeadzoneBottomValueInPercentage;
				RaisePropertyChangedEvent(nameof(DeadzoneBottomValueInPercentage));
				RaisePropertyChangedEvent(nameof(DeadzoneTopMaxValueInPercentage));
				RaisePropertyChangedEvent(nameof(InvertedDeadzoneTopValueInPercentage));
				updateGui = true;
			}

			// Output curve
			if (_oldPedalOutputZeroInPercentage != PedalOutputZeroInPercentage)
			{
				// Each curve point is tracked on its own; a change raises only that point and
				// marks the graph for redrawing.
				_oldPedalOutputZeroInPercentage = PedalOutputZeroInPercentage;
				RaisePropertyChangedEvent(nameof(PedalOutputZeroInPercentage));
				updateGui = true;
			}

			if (_oldPedalOutputTwentyInPercentage != PedalOutputTwentyInPercentage)
			{
				_oldPedalOutputTwentyInPercentage = PedalOutputTwentyInPercentage;
				RaisePropertyChangedEvent(nameof(PedalOutputTwentyInPercentage));
				updateGui = true;
			}

			if (_oldPedalOutputFourtyInPercentage != PedalOutputFourtyInPercentage)
			{
				_oldPedalOutputFourtyInPercentage = PedalOutputFourtyInPercentage;
				RaisePropertyChangedEvent(nameof(PedalOutputFourtyInPercentage));
				updateGui = true;
			}

			if (_oldPedalOutputSixtyInPercentage != PedalOutputSixtyInPercentage)
			{
				_oldPedalOutputSixtyInPercentage = PedalOutputSixtyInPercentage;
				RaisePropertyChangedEvent(nameof(PedalOutputSixtyInPercentage));
				updateGui = true;
			}

			if (_oldPedalOutputEightyInPercentage != PedalOutputEightyInPercentage)
			{
				_oldPedalOutputEightyInPercentage = PedalOutputEightyInPercentage;
				RaisePropertyChangedEvent(nameof(PedalOutputEightyInPercentage));
				updateGui = true;
			}

			if (_oldPedalOutputHundredInPercentage != PedalOutputHundredInPercentage)
			{
				_oldPedalOutputHundredInPercentage = PedalOutputHundredInPercentage;
				RaisePropertyChangedEvent(nameof(PedalOutputHundredInPercentage));
				updateGui = true;
			}

			// Output graph
			int outputValue = _pedal.OutputValue;
			// The pedal's live 12-bit output is converted and compared with the percentage last
			// shown, so pressing the pedal alone triggers a redraw even when no setting changed.
			if (Converter.TwelveBitToPercentage(outputValue) != PedalOutputPercentageValue) { updateGui = true; }
			if (updateGui || IsMouseOnGraph)
			{
				// Raw and percentage values come from the same single read of OutputValue, so the
				// two displays always match each other.
				PedalOutputRawValue = outputValue;
				PedalOutputPercentageValue = Converter.TwelveBitToPercentage(outputValue);

				UpdatePedalGraph(PedalOutputPercentageValue);

				RaisePropertyChangedEvent(nameof(PedalGraph));
				RaisePropertyChangedEvent(nameof(PedalOutputRawValue));
				RaisePropertyChangedEvent(nameof(PedalOutputPercentageValue));
			}

			// ADC
			if (_oldPedalOutputUnprocedAdcValue != PedalOutputDeadzoneValue)
			{
				// The ADC displays raise only their own names and leave updateGui alone, so they
				// never force a graph redraw.
				_oldPedalOutputUnprocedAdcValue = PedalOutputDeadzoneValue;
				RaisePropertyChangedEvent(nameof(PedalOutputDeadzoneValue));
			}

			if (_oldDeadzoneBottomValueInAdc != DeadzoneBottomValueInAdc)
			{
				_oldDeadzoneBottomValueInAdc = DeadzoneBottomValueInAdc;
				RaisePropertyChangedEvent(nameof(DeadzoneBottomValueInAdc));
			}

			if (_oldInvertedDeadzoneTopValueInAdc != InvertedDeadzoneTopValueInAdc)
			{
				_oldInvertedDeadzoneTopValueInAdc = InvertedDeadzoneTopValueInAdc;
				RaisePropertyChangedEvent(nameof(InvertedDeadzoneTopValueInAdc));
			}
		}

		public int CalibratedMaximumRawAdcValue
		{
			get => _pedal.MaximumRawAdc;
			// The setter discards whatever is assigned; the value always comes from the pedal's
			// calibrated maximum.
			set { }
		}

		public double DeadzoneTopValueInPercentage
		{
			// A stored 15 becomes 0.15.
			get => _pedal.ActiveProfile.DeadzoneTopPercentage / 100.0;

			set
			{
				// For example 0.153 becomes 15.3, rounds to 15, and is checked against the stored
				// bottom. The getter keeps returning the old value until the profile itself holds
				// the new one.
				int topInPercentage = (int)(Math.Round(value * 100.0, 0));
				int topInPercentageChecked = CheckRangeDeadZoneValue(topInPercentage, _pedal.ActiveProfile.DeadzoneBottomPercentage);

				if (topInPercentageChecked != DeadzoneTopValueInPercentage)
				{
					_pedal.SendUsbMessageDeadzoneTop(topInPercentageChecked);
				}
			}
		}

		public double InvertedDeadzoneTopValueInPercentage
		{
			// Mirrors the top from the other end of the travel: a stored top of 10 reads as 0.90.
			get => (100 - _pedal.ActiveProfile.DeadzoneTopPercentage) / 100.0;

			set
			{
				// The mirrored value is turned back before checking, e.g. 0.90 gives 90 and
				// checks and sends 10.
				int topInPercentage = 100 - (int)(Math.Round(value * 100.0, 0));
				int topInPercentageChecked = CheckRangeDeadZoneValue(topInPercentage, _pedal.ActiveProfile.DeadzoneBottomPercentage);

				if (topInPercentageChecked != DeadzoneTopValueInPercentage)
				{
					_pedal.SendUsbMessageDeadzoneTop(topInPercentageChecked);
				}
			}
		}

		public double DeadzoneTopMaxValueInPercentage
		{
			// The top may use only what the bottom leaves: a bottom of 20 allows at most 0.80.
			get => (100 - _pedal.ActiveProfile.DeadzoneBottomPercentage) / 100.0;
			set { }
		}

		public double DeadzoneBottomValueInPercentage
		{
			get => _pedal.ActiveProfile.DeadzoneBottomPercentage / 100.0;

			set
			{
				int bottomInPercentage = (int)(Math.Round(value * 100.0, 0));
				// The current top is turned back into whole percent for the check, so a top of
				// 0.25 is passed as 25.
				int bottomInPercentageChecked = CheckRangeDeadZoneValue(bottomInPercentage, (int)(DeadzoneTopValueInPercentage * 100.0));

				if (bottomInPercentageChecked != DeadzoneBottomValueInPercentage)
				{
					// No need to check, it's already checked above
					_pedal.SendUsbMessageDeadzoneBottom(bottomInPercentageChecked);
				}
			}
		}

		public double DeadzoneBottomMaxValueInPercentage
		{
			// The bottom may use only what the top leaves: a top of 10 allows at most 0.90.
			get => (100.0 - _pedal.ActiveProfile.DeadzoneTopPercentage) / 100.0;
			set { }
		}

		public int InvertedDeadzoneTopValueInAdc
		{
			// This puts the stored top percentage on the 12-bit scale used for the ADC displays,
			// measured down from full scale as the pedal takes it.
			get => (int)Converter.TWELVE_BIT_MAXIMUM_VALUE - Converter.PercentageToTwelveBit(_pedal.ActiveProfile.DeadzoneTopPercentage);

			// Assignments are ignored; the value is derived only from the profile's top
			// percentage.
			set
			{
			}
		}
	}
}
