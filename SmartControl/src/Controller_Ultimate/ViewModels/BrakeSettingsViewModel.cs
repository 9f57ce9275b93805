/*
 * Shows a brake pedal's settings to a data-bound view by polling a Brake device object. UpdateGui
 * is meant to be called repeatedly: each call compares the current property values with cached
 * "_old" copies, raises a property-changed event only for those that differ, and redraws the pedal
 * graph when the curve, profile, bottom deadzone or live output changed. Setters do not keep
 * values locally but send USB messages through the Brake, and getters read back from it, so an
 * edit shows only once the Brake reports it. Rubber color links the strings Soft, Hard and Unknown
 * to a rubber maximum force of 100 or 140 kg.
 */
using System;
using System.Windows.Controls;
using LibEvremex;
using LibEvremex.Framework;
using LibEvremex.Sim_Pedals_Ultimate;
using OxyPlot;
using OxyPlot.Series;
using SmartControl.ViewModels;

namespace SmartControl.Controller_Ultimate.ViewModels
{
	public class BrakeSettingsViewModel : SettingsBaseViewModel
	{
		/// <summary>
		/// The same device object handed to the base class; every setter here sends its changes
		/// through it.
		/// </summary>
		private Brake _brake;

		#region Constructor

		public BrakeSettingsViewModel(Brake brake) 
			: base(brake) //base contains gas and brake graph on the brake page..
		{
			_brake = brake;
		}

		#endregion

		#region AnotherClutchMethods

		/// <summary>
		/// Change detection against cached copies; those caches start at sentinels such as -1 or an
		/// empty string, so on the first call any property not equal to its sentinel raises its
		/// event.
		/// </summary>
		public void UpdateGui()
		{
			bool updateGraph = false;
			// Rewrites the backing field straight from the device's rubber force, bypassing the
			// SelectedBrakeRubberColor setter so that polling never sends a USB message.
			HandleRubberChanged();
			if (_oldSelectedBrakeRubberColor != SelectedBrakeRubberColor)
			{
				_oldSelectedBrakeRubberColor = SelectedBrakeRubberColor;
				RaisePropertyChangedEvent("SelectedBrakeRubberColor");
			}

			HandleProfileChanged();
			if (this._oldSelectedItemCombobox != base.SelectedItemCombobox)
			{
				this._oldSelectedItemCombobox = base.SelectedItemCombobox;
				base.RaisePropertyChangedEvent("SelectedItemCombobox");
				updateGraph = true;
			}

			if (this._oldDeadzoneBottomValueInPercentage != this.DeadzoneBottomValueInPercentage)
			{
				this._oldDeadzoneBottomValueInPercentage = this.DeadzoneBottomValueInPercentage;
				base.RaisePropertyChangedEvent("DeadzoneBottomValueInPercentage");
				updateGraph = true;
			}

			if (this._oldPedalOutputZeroInPercentage != base.PedalOutputZeroInPercentage)
			{
				this._oldPedalOutputZeroInPercentage = base.PedalOutputZeroInPercentage;
				base.RaisePropertyChangedEvent("PedalOutputZeroInPercentage");
				updateGraph = true;
			}

			if (this._oldPedalOutputTwentyInPercentage != base.PedalOutputTwentyInPercentage)
			{
				this._oldPedalOutputTwentyInPercentage = base.PedalOutputTwentyInPercentage;
				base.RaisePropertyChangedEvent("PedalOutputTwentyInPercentage");
				updateGraph = true;
			}

			if (this._oldPedalOutputFourtyInPercentage != base.PedalOutputFourtyInPercentage)
			{
				this._oldPedalOutputFourtyInPercentage = base.PedalOutputFourtyInPercentage;
				base.RaisePropertyChangedEvent("PedalOutputFourtyInPercentage");
				updateGraph = true;
			}

			if (this._oldPedalOutputSixtyInPercentage != base.PedalOutputSixtyInPercentage)
			{
				this._oldPedalOutputSixtyInPercentage = base.PedalOutputSixtyInPercentage;
				base.RaisePropertyChangedEvent("PedalOutputSixtyInPercentage");
				updateGraph = true;
			}

			if (this._oldPedalOutputEightyInPercentage != base.PedalOutputEightyInPercentage)
			{
				this._oldPedalOutputEightyInPercentage = base.PedalOutputEightyInPercentage;
				base.RaisePropertyChangedEvent("PedalOutputEightyInPercentage");
				updateGraph = true;
			}

			if (this._oldPedalOutputHundredInPercentage != base.PedalOutputHundredInPercentage)
			{
				this._oldPedalOutputHundredInPercentage = base.PedalOutputHundredInPercentage;
				base.RaisePropertyChangedEvent("PedalOutputHundredInPercentage");
				updateGraph = true;
			}
			
			// Reads the output once so the change test and the graph update below use the same
			// sample.
			int CurrentOutput = _brake.OutputValue;
			// Any movement of the pedal output away from the last shown percentage forces a graph
			// redraw.
			if (Converter.TwelveBitToPercentage(CurrentOutput) != PedalOutputPercentageValue)
			{
				updateGraph = true;
			}

			// While IsMouseOnGraph is set, the graph and raw and percentage values are refreshed
			// on every call even when nothing changed.
			if(updateGraph || IsMouseOnGraph)
			{
				base.PedalOutputRawValue = CurrentOutput;
				base.PedalOutputPercentageValue = Converter.TwelveBitToPercentage(CurrentOutput);
				UpdatePedalGraph(base.PedalOutputPercentageValue);
				base.RaisePropertyChangedEvent("PedalGraph");
				base.RaisePropertyChangedEvent("PedalOutputRawValue");
				base.RaisePropertyChangedEvent("PedalOutputPercentageValue");
			}

			// Deadzone value, ADC deadzone and force changes below only raise their own events and
			// do not redraw the graph.
			if (this._oldPedalDeadzoneValue != base.PedalOutputDeadzoneValue)
			{
				this._oldPedalDeadzoneValue = base.PedalOutputDeadzoneValue;
				base.RaisePropertyChangedEvent("PedalOutputDeadzoneValue");
			}

			if (this._oldDeadzoneBottomValueInAdc != base.DeadzoneBottomValueInAdc)
			{
				this._oldDeadzoneBottomValueInAdc = base.DeadzoneBottomValueInAdc;
				base.RaisePropertyChangedEvent("DeadzoneBottomValueInAdc");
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

		#endregion

		#region BrakeMethods

		/// <summary>
		/// Soft rubber limits the force to 100 kg and hard to 140 kg; if the calibrated maximum
		/// already exceeds that limit, it first sends a lower raw calibration of 2500 (100 × 25) or
		/// 3500 (140 × 25). Any other string sends nothing.
		/// </summary>
		private void SetBrakeRubberColorName(string brakeRubberColor)
		{
			if (brakeRubberColor == BRAKE_RUBBER_SOFT)
			{
				if (CalibratedMaximumKilogramValue > 100)
				{
					_brake.SendUsbMessageMaxCalibrationValue(2500);
				}
				_brake.SendUsbMessageRubberMaxForce(100);
			}
			else if (brakeRubberColor == BRAKE_RUBBER_HARD)
			{
				if (CalibratedMaximumKilogramValue > 140)
				{
					_brake.SendUsbMessageMaxCalibrationValue(3500);
				}
				_brake.SendUsbMessageRubberMaxForce(140);
			}

		}
		#endregion // PedalMethods

		#region Properties

		/// <summary>
		/// Converts the profile's calibrated kilograms to a twelve-bit value with the factor 25
		/// used elsewhere here; the setter ignores assignments.
		/// </summary>
		public int CalibratedMaximumRawAdcValue
		{
			get { return Converter.KiloGramToTwelveBit(_brake.ActiveProfile.MaximumCalibratedForceInKilogram, 25); }
			set { }
		}

		public int MinimumForceInKilogram
		{
			get
			{
				return 15;
			}
		}

		/// <summary>
		/// Falls back to 140, the hard-rubber limit, when the device reports zero or a negative
		/// rubber force.
		/// </summary>
		public int MaximumForceInKilogram
		{
			get
			{
				if(_brake.RubberMaximumForce <= 0)
				{
					return 140;
				}
				return _brake.RubberMaximumForce;
			}
		}

		/// <summary>
		/// Falls back to 15, the same as MinimumForceInKilogram, when the profile holds no positive
		/// calibration. The setter converts kilograms to twelve-bit with factor 25 and sends it, so
		/// the getter changes only after the device updates the profile.
		/// </summary>
		public int CalibratedMaximumKilogramValue
		{
			get
			{
				if(_brake.ActiveProfile.MaximumCalibratedForceInKilogram > 0)
				{
					return (int)_brake.ActiveProfile.MaximumCalibratedForceInKilogram;
				}
				return 15;
			}
			set { _brake.SendUsbMessageMaxCalibrationValue(Converter.KiloGramToTwelveBit(value, 25)); }
		}

		/// <summary>
		/// The profile stores whole percent, exposed as a fraction: 25 becomes 0.25. The setter
		/// reverses this, 0.25 → Math.Round(25.0) = 25, then passes it through the base range check
		/// before sending.
		/// </summary>
		public double DeadzoneBottomValueInPercentage
		{
			get { return (_brake.ActiveProfile.DeadzoneBottomPercentage)/100.0; }
			set
			{
				int percent = (int)Math.Round(value*100);
				int newValue = CheckRangeDeadZoneValue(percent, 0);
				if (newValue != DeadzoneBottomValueInPercentage)
				{
					_brake.SendUsbMessageDeadzoneBottom(newValue);
				}
			}
		}

		public double DeadzoneBottomMaxValueInPercentage
		{
			get { return 100.0; }
			set { }
		}

		public double TotalForceAppliedOnBrake
		{
			get { return _brake.TotalForceAppliedOnBrake; }
			set { }
		}

		public double ForceAppliedOnBrakeByUser
		{
			get { return _brake.ForceAppliedOnBrakeByUser; }
			set { }
		}

        /// <summary>
        /// Twelve-bit headroom left above the rubber's limit: 4095 − 140 × 25 = 595 for hard
        /// rubber, 4095 − 100 × 25 = 1595 for soft. It clamps to 0 once the rubber force exceeds
        /// 163.
        /// </summary>
        public double MaximumAllowedForce
        {
            get 
			{
				double value = (4095 - _brake.RubberMaximumForce * 25);
				
				if (value < 0)
				{
					return 0;
				}
				return value;
			}
            set { }
        }

		/// <summary>
		/// Stores the choice and sends the matching limits; the next UpdateGui overwrites the field
		/// from the device's reported rubber force.
		/// </summary>
		public string SelectedBrakeRubberColor
		{
			get { return _selectedBrakeRubberColor; }
			set
			{
				_selectedBrakeRubberColor = value;
				SetBrakeRubberColorName(SelectedBrakeRubberColor);
			}
		}
		#endregion // Properties

		/// <summary>
		/// This function is used to handle rubber changed and sets the brake rubber color accordingly.
		/// </summary>	
		private void HandleRubberChanged()
		{
			// Only exactly 100 or 140 are recognised; any other reported force, including 0, shows
			// as Unknown.
			switch(_brake.RubberMaximumForce)
			{
				case 100:
					_selectedBrakeRubberColor = BRAKE_RUBBER_SOFT;
					break;
				case 140:
					_selectedBrakeRubberColor = BRAKE_RUBBER_HARD;
					break;
				default:
					_selectedBrakeRubberColor = BRAKE_RUBBER_UNKNOWN;
					break;
			}

		}

		#region PrivateMembers

		/// <summary>
		/// Backing field for SelectedBrakeRubberColor, written both by the setter and by
		/// HandleRubberChanged.
		/// </summary>
		private string _selectedBrakeRubberColor;
		private string _oldSelectedBrakeRubberColor;
		private const string BRAKE_RUBBER_SOFT = "Soft";
		private const string BRAKE_RUBBER_HARD = "Hard";
		private const string BRAKE_RUBBER_UNKNOWN = "Unknown";

		/// <summary>
		/// Last values announced by UpdateGui; each is compared with the current value on every
		/// poll.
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
		private double _oldForceAppliedOnBrakeByUser = -1;
        private double _oldTotalForceAppliedOnBrake = -1;
		private int _oldMaximumForceInKilogram = -1;
		private int _oldCalibratedMaximumKilogramValue = -1;
		private int _oldPedalOutputRawAdcValue = -1;
        private double _oldMaximumAllowedForce = -1;
		private int _oldCalibratedMaximumRawAdcValue = -1;

		#endregion // PrivateMembers
	}
}
