/*
 * Runs a stepwise calibration of the sprint pedals' throttle, brake and clutch inputs. A caller
 * begins with StartCalibration, moves with NextCalibrationStep or PreviousCalibrationStep, and
 * ends with StopCalibration. Each state change runs CalibrationProcess, which starts background
 * threads that read a pedal's ADC output every 100 ms until the state moves on. Those threads keep
 * running minima and maxima in fields shared with the step methods, and the Done state writes them
 * to the pedals and saves them to EEPROM. A table of enabled states, rebuilt on each start, lets
 * the steps for unchecked pedals be skipped in both directions.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using LibEvremex.Framework;
using LibEvremex.Sim_Pedals_Sprint;
using SmartControl.Controller_Sprint_Pedal.Models.Enums;

namespace SmartControl.Controller_Sprint_Pedal.Models
{
    public class Calibration
    {
        #region Fields

        private SimPedalsSprintController _usbDeviceController;
        /// <summary>
        /// Minima stay at 0 until the Initialization step raises each checked pedal's value to the
        /// 12-bit ADC maximum, so the rest-position tracking can only lower them.
        /// </summary>
        private int _clutchMinimumValue;
        private int _brakeMinimumValue;
        private int _throttleMinimumValue;
        private int _throttleMaximumValue;
        private int _clutchMaximumValue;
        private int _brakeMaximumValue;

        private bool _isClutchCheckedForCalibration;
        private bool _isBrakeCheckedForCalibration;
        private bool _isThrottleCheckedForCalibration;

        /// <summary>
        /// Null until StartCalibration builds it, so StartCalibration must run before either step
        /// method, since both index into it.
        /// </summary>
        private Dictionary<ECalibrationState, bool> _calibrationStates;
        private ECalibrationState _calibrationState = ECalibrationState.DetermineMaxValueClutch;

        /// <summary>
        /// A rise of more than this many ADC counts over the starting reading counts as a pedal
        /// being pressed during axis detection.
        /// </summary>
        private static int DetectionThreshold = 100;

        #endregion

        #region Events

        public EventWrapper<object> CalibrationStatusChanged;
        public EventWrapper<bool> IsClutchCheckedForCalibrationStatusChanged;
        public EventWrapper<bool> IsBrakeCheckedForCalibrationStatusChanged;
        public EventWrapper<bool> IsThrottleCheckedForCalibrationStatusChanged;
        public EventWrapper<int> ThrottleMaximumValueStatusChanged;
        public EventWrapper<int> ClutchMaximumValueStatusChanged;
        public EventWrapper<int> BrakeMaximumValueStatusChanged;

        #endregion

        #region Constructor

        public Calibration(SimPedalsSprintController usbDeviceController)
		{
            _usbDeviceController = usbDeviceController;

            CalibrationStatusChanged = new EventWrapper<object>();
            IsClutchCheckedForCalibrationStatusChanged = new EventWrapper<bool>();
            IsBrakeCheckedForCalibrationStatusChanged = new EventWrapper<bool>();
            IsThrottleCheckedForCalibrationStatusChanged = new EventWrapper<bool>();
            ThrottleMaximumValueStatusChanged = new EventWrapper<int>();
            ClutchMaximumValueStatusChanged = new EventWrapper<int>();
            BrakeMaximumValueStatusChanged = new EventWrapper<int>();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Read from the controller on each access and not cached, so the current pedal objects are
        /// always used.
        /// </summary>
        public Pedal Throttle
        {
            get
            {
                return _usbDeviceController.Throttle;
            }
        }

        public Brake Brake
        {
            get
            {
                return _usbDeviceController.Brake;
            }
        }

        public Pedal Clutch
        {
            get
            {
                return _usbDeviceController.Clutch;
            }
        }

        public int ThrottleMaximumValue
        {
            get
            {
                return _throttleMaximumValue;
            }
            // Raises its event on every assignment, including resets to 0 and repeated values.
            private set
            {
                _throttleMaximumValue = value;
                ThrottleMaximumValueStatusChanged.Raise(_throttleMaximumValue);
            }
        }

        public int ClutchMaximumValue
        {
            get
            {
                return _clutchMaximumValue;
            }
            private set
            {
                _clutchMaximumValue = value;
                ClutchMaximumValueStatusChanged.Raise(_clutchMaximumValue);
            }
        }

        public int BrakeMaximumValue
        {
            get
            {
                return _brakeMaximumValue;
            }
            private set
            {
                _brakeMaximumValue = value;
                BrakeMaximumValueStatusChanged.Raise(_brakeMaximumValue);
            }
        }

        public bool IsClutchCheckedForCalibration
        {
            get
            {
                return _isClutchCheckedForCalibration;
            }

            // Public so the UI can pick pedals; the choice is only read into the state table when
            // Initialization runs.
            set
            {
                _isClutchCheckedForCalibration = value;
                IsClutchCheckedForCalibrationStatusChanged.Raise(_isClutchCheckedForCalibration);
            }
        }

        public bool IsBrakeCheckedForCalibration
        {
            get
            {
                return _isBrakeCheckedForCalibration;
            }

            set
            {
                _isBrakeCheckedForCalibration = value;
                IsBrakeCheckedForCalibrationStatusChanged.Raise(_isBrakeCheckedForCalibration);
            }
        }

        public bool IsThrottleCheckedForCalibration
        {
            get
            {
                return _isThrottleCheckedForCalibration;
            }

            set
            {
                _isThrottleCheckedForCalibration = value;
                IsThrottleCheckedForCalibrationStatusChanged.Raise(_isThrottleCheckedForCalibration);
            }
        }

        public ECalibrationState CalibrationState
        {
            get
            {
                return _calibrationState;
            }

            // The event carries an empty object, so listeners have to read CalibrationState to
            // learn the new state.
            private set
            {
                _calibrationState = value;
                CalibrationStatusChanged.Raise(new object());
            }
        }
        #endregion

        #region Methods

        public void StartCalibration()
        {
            // All pedals start checked; Initialization later disables the steps for any pedal
            // unchecked in between.
            IsClutchCheckedForCalibration = true;
            IsBrakeCheckedForCalibration = true;
            IsThrottleCheckedForCalibration = true;

            CalibrationState = ECalibrationState.SelectPedalsToCalibrate;
            CalibrationProcess();
        }

        public void StartAdcCalibration()
        {
            _usbDeviceController.SendCommand(18, 48879); // starts ADC calibration
        }

		public void StopCalibration()
		{
            // An unfinished run is first moved to Aborted. That state reloads EEPROM settings and
            // calls back in here, and the second call finds Aborted and turns calibration mode
            // off.
            if (CalibrationState != ECalibrationState.Done && CalibrationState != ECalibrationState.Aborted)
			{
				CalibrationState = ECalibrationState.Aborted;
				CalibrationProcess();
				return;
            }

            _usbDeviceController.CalibrationModeOff();

        }
        public void NextCalibrationStep()
		{
			// Steps forward in enum order past every state marked false, such as the throttle
			// states when the throttle is unchecked. The increment stops at Done, which is never
			// disabled, so the loop ends. This may run on a polling thread, which then raises the
			// state events.
			do
			{
				if (CalibrationState < ECalibrationState.Done)
					CalibrationState++;
			} while (!_calibrationStates[CalibrationState]);

			CalibrationProcess();
		}

		public void PreviousCalibrationStep()
		{
			// Goes back along a fixed map instead of enum order. If the target is disabled, the
			// loop maps again; for example, from DetermineMaxValueBrake with the throttle
			// unchecked it passes DetectThrottleAxis and lands on PedalsInRestPosition. Done and
			// Aborted are not in the map, so their state stays as it is and is processed again.
			do
			{
				if (CalibrationState > ECalibrationState.SelectPedalsToCalibrate)
				{
					switch (CalibrationState)
					{
						case ECalibrationState.Initialization:
							// Returning to SelectPedalsToCalibrate rebuilds the state table and
							// zeroes all maxima, so later measurements start over.
							CalibrationState = ECalibrationState.SelectPedalsToCalibrate;
							break;
						case ECalibrationState.PedalsInRestPosition:
							CalibrationState = ECalibrationState.SelectPedalsToCalibrate;
							break;
						case ECalibrationState.DetectThrottleAxis:
							CalibrationState = ECalibrationState.PedalsInRestPosition;
							break;
						case ECalibrationState.DetermineMaxValueThrottle:
							CalibrationState = ECalibrationState.PedalsInRestPosition;
							break;
						case ECalibrationState.DetermineMaxValueBrake:
							CalibrationState = ECalibrationState.DetectThrottleAxis;
							break;
						case ECalibrationState.DetermineMaxValueClutch:
							CalibrationState = ECalibrationState.DetermineMaxValueBrake;
							break;
						case ECalibrationState.SendCalibrationValuesToPedalController:
                            CalibrationState = ECalibrationState.DetermineMaxValueClutch;
							break;
					}
				}
			} while (!_calibrationStates[CalibrationState]);

			CalibrationProcess();
		}

		private void CreateCalibrationStates()
		{
			// Every state begins enabled; only Initialization turns pedal-specific ones off.
			_calibrationStates = new Dictionary<ECalibrationState, bool>();

			_calibrationStates.Add(ECalibrationState.SelectPedalsToCalibrate, true);
			_calibrationStates.Add(ECalibrationState.Initialization, true);
			_calibrationStates.Add(ECalibrationState.PedalsInRestPosition, true);
			_calibrationStates.Add(ECalibrationState.DetectThrottleAxis, true);
			_calibrationStates.Add(ECalibrationState.DetermineMaxValueThrottle, true);
			_calibrationStates.Add(ECalibrationState.DetermineMaxValueBrake, true);
            _calibrationStates.Add(ECalibrationState.DetermineMaxValueClutch, true);
            _calibrationStates.Add(ECalibrationState.SendCalibrationValuesToPedalController, true);
			_calibrationStates.Add(ECalibrationState.Done, true);
			_calibrationStates.Add(ECalibrationState.Aborted, true);
		}
		#endregion

		#region Private methods

		private void CalibrationProcess()
		{
			switch (CalibrationState)
			{
				case ECalibrationState.SelectPedalsToCalibrate:
                    // Entering this state with calibration mode on also clears the maxima, so
                    // going back here discards earlier readings.
                    _usbDeviceController.CalibrationModeOn();
					ClutchMaximumValue = 0;
					BrakeMaximumValue = 0;
					ThrottleMaximumValue = 0;

					CreateCalibrationStates();
					break;

				case ECalibrationState.Initialization:
					// Unchecking the throttle disables both the axis detection and its maximum
					// step, since axis detection only serves the throttle.
					if (!IsClutchCheckedForCalibration)
					{
						_calibrationStates[ECalibrationState.DetermineMaxValueClutch] = false;
					}
					if (!IsBrakeCheckedForCalibration)
					{
						_calibrationStates[ECalibrationState.DetermineMaxValueBrake] = false;
					}
					if (!IsThrottleCheckedForCalibration)
					{
						_calibrationStates[ECalibrationState.DetectThrottleAxis] = false;
						_calibrationStates[ECalibrationState.DetermineMaxValueThrottle] = false;
					}

                    // Sets the default port assignment. DetectThrottlePedalMotion may later swap
                    // the clutch and throttle ports.
                    Brake.SendUsbMessageSetControllerPort(0x00);
                    Clutch.SendUsbMessageSetControllerPort(0x02);
                    Throttle.SendUsbMessageSetControllerPort(0x01);

					// Gives the pedals 250 ms after the port change before the values are reset
					// and the next step begins.
					Thread.Sleep(250);

					if (IsClutchCheckedForCalibration)
					{
						ClutchMaximumValue = 0;
                        _clutchMinimumValue = (int)Clutch.TWELVE_BIT_ADC_MAXIMUM_VALUE;
					}

					if (IsBrakeCheckedForCalibration)
					{
						BrakeMaximumValue = 0;
                        _brakeMinimumValue = (int)Brake.TWELVE_BIT_ADC_MAXIMUM_VALUE;
                    }

					if (IsThrottleCheckedForCalibration)
					{
						ThrottleMaximumValue = 0;
                        _throttleMinimumValue = (int)Throttle.TWELVE_BIT_ADC_MAXIMUM_VALUE;
                    }

					// Advances straight away, so Initialization never waits for the user.
					NextCalibrationStep();

					break;

				case ECalibrationState.PedalsInRestPosition:
					ClutchMaximumValue = 0;
					BrakeMaximumValue = 0;
					ThrottleMaximumValue = 0;

					// Keeps the lowest reading of each checked pedal while the pedals rest. The
					// thread exits on its first poll after the state changes.
					new Thread(() =>
					{
						do
						{
							if (IsBrakeCheckedForCalibration)
							{
                                DetermineBrakeMinimumValue(Brake.AdcOutputValue);
							}

							if (IsClutchCheckedForCalibration)
							{
                                DetermineClutchMinimumValue(Clutch.AdcOutputValue);
							}

							if (IsThrottleCheckedForCalibration)
							{
                                DetermineThrottleMinimumValue(Throttle.AdcOutputValue);
							}

							Thread.Sleep(100);
						} while (CalibrationState == ECalibrationState.PedalsInRestPosition);
					})
					{ IsBackground = true }.Start();
					break;

				case ECalibrationState.DetectThrottleAxis:
					new Thread(() =>
					{
						// Snapshots the resting readings that later presses are compared against.
						int throttleLastKnownAdcValue = Throttle.AdcOutputValue;
                        int clutchLastKnownAdcValue = Clutch.AdcOutputValue;

						while (!DetectThrottlePedalMotion(throttleLastKnownAdcValue, clutchLastKnownAdcValue) && CalibrationState == ECalibrationState.DetectThrottleAxis)
						{
							Thread.Sleep(100);
						}

						// Checks motion again because the loop also ends when the user leaves the
						// state, and only a real press should advance the step.
						if (DetectThrottlePedalMotion(throttleLastKnownAdcValue, clutchLastKnownAdcValue))
						{
							NextCalibrationStep();
						}
					})
					{ IsBackground = true }.Start();
					break;

				case ECalibrationState.DetermineMaxValueThrottle:
					// Cleared before polling so only presses made during this step count toward
					// the maximum.
					ThrottleMaximumValue = 0;
					new Thread(() =>
					{
						do
						{
							DetermineThrottleMaximumValue(Throttle.AdcOutputValue);
							Thread.Sleep(100);
						} while (CalibrationState == ECalibrationState.DetermineMaxValueThrottle);
					})
					{ IsBackground = true }.Start();
					break;

				case ECalibrationState.DetermineMaxValueBrake:
					BrakeMaximumValue = 0;
					new Thread(() =>
					{
						do
						{
							DetermineBrakeMaximumValue(Brake.AdcOutputValue);
							Thread.Sleep(100);
						} while (CalibrationState == ECalibrationState.DetermineMaxValueBrake);
					})
					{ IsBackground = true }.Start();
					break;

				case ECalibrationState.DetermineMaxValueClutch:
					ClutchMaximumValue = 0;
					new Thread(() =>
					{
						do
						{
							DetermineClutchMaximumValue(Clutch.AdcOutputValue);
							Thread.Sleep(100);
						} while (CalibrationState == ECalibrationState.DetermineMaxValueClutch);
					})
					{ IsBackground = true }.Start();
					break;

                case ECalibrationState.Done:
                    if (IsClutchCheckedForCalibration)
                    {
                        // Clutch and throttle get their measured maximum and rest minimum as the
                        // calibration range, with no deadzone offset, and are then saved to
                        // EEPROM.
                        Clutch.SendUsbMessageMaxCalibrationValue(ClutchMaximumValue);
                        Clutch.SendUsbMessageMinCalibrationValue(_clutchMinimumValue);
                        Clutch.SendUsbMessageDeadzoneMinOffset(0);
                        Clutch.SendUsbMessageSaveSettingsToEeprom();

                    }
                    if (IsBrakeCheckedForCalibration)
                    {
                        // The brake keeps the full 0 to ADC-maximum range. Its rest minimum
                        // becomes the lower deadzone offset, and its measured maximum, converted
                        // to kilograms and rounded, becomes the deadzone top.
                        int rawKiloGramValue = (int)Math.Round(Converter.TwelveBitToKiloGram(BrakeMaximumValue, Brake.RAW_VALUE_IS_KILOGRAM));
                        Brake.SendUsbMessageMaxCalibrationValue((int)Brake.TWELVE_BIT_ADC_MAXIMUM_VALUE);
                        Brake.SendUsbMessageMinCalibrationValue(0);
                        Brake.SendUsbMessageDeadzoneMinOffset(_brakeMinimumValue);
                        Brake.SendUsbMessageDeadzoneTop(rawKiloGramValue);
                        Brake.SendUsbMessageSaveSettingsToEeprom();

                    }
                    if (IsThrottleCheckedForCalibration)
                    {
                        Throttle.SendUsbMessageMaxCalibrationValue(ThrottleMaximumValue);
                        Throttle.SendUsbMessageMinCalibrationValue(_throttleMinimumValue);
                        Throttle.SendUsbMessageDeadzoneMinOffset(0);
                        Throttle.SendUsbMessageSaveSettingsToEeprom();
                    }
                    // With the state at Done, StopCalibration only turns calibration mode off.
                    StopCalibration();
                    break;

                case ECalibrationState.Aborted:
                    // Reloading from EEPROM discards any values sent during the aborted run.
                    Clutch.SendUsbMessageLoadSettingsFromEeprom();
                    Brake.SendUsbMessageLoadSettingsFromEeprom();
                    Throttle.SendUsbMessageLoadSettingsFromEeprom();
					StopCalibration();
					break;

                // Nothing is sent here; the user has to step on to Done, which does the sending.
                case ECalibrationState.SendCalibrationValuesToPedalController:
                    break;

				default:
					StopCalibration();
					break;
			}
		}

		private bool DetectThrottlePedalMotion(int throttleLastKnownAdcValue, int clutchLastKnownAdcValue)
		{
			if (Throttle.AdcOutputValue > throttleLastKnownAdcValue + DetectionThreshold)
			{
				return true;
			}

			// If the clutch input moves instead of the throttle, the two pedals are treated as
			// swapped. Their ports are exchanged and the snapshot rest values are assigned the
			// other way round. For example, a clutch snapshot of 280 and a reading of 400 gives
			// 400 > 380, so the swap happens.
			if (Clutch.AdcOutputValue > clutchLastKnownAdcValue + DetectionThreshold)
			{
                Clutch.SendUsbMessageSetControllerPort(0x01);
                Throttle.SendUsbMessageSetControllerPort(0x02);

                _throttleMinimumValue = clutchLastKnownAdcValue;
                _clutchMinimumValue = throttleLastKnownAdcValue;
                return true;
			}

			return false;
		}

		private void DetermineThrottleMaximumValue(int adcValue)
		{
			if (adcValue > ThrottleMaximumValue)
			{
				ThrottleMaximumValue = adcValue;
			}
		}

		private void DetermineThrottleMinimumValue(int adcValue)
		{
			if (adcValue < _throttleMinimumValue)
			{
				_throttleMinimumValue = adcValue;
			}
		}

		private void DetermineBrakeMaximumValue(int adcValue)
		{
            // maximumForceRubberInKiloGram is a hardcoded safty value we should not exceed
            int twelveBitMaximumForceRubber = Converter.KiloGramToTwelveBit(Brake.MAXIMUM_FORCE_RUBBER_IN_KILOGRAM, (int)Brake.RAW_VALUE_IS_KILOGRAM);
            // Readings are kept between the 15 kg value and the rubber limit, both converted to
            // 12-bit ADC counts.
            int twelveBitLoadCellMinForce = Converter.KiloGramToTwelveBit(15d, (int)Brake.RAW_VALUE_IS_KILOGRAM);

            if (adcValue > twelveBitLoadCellMinForce && adcValue < twelveBitMaximumForceRubber)
			{
				if (adcValue > BrakeMaximumValue)
				{
					BrakeMaximumValue = adcValue;
				}
			}
			else
			{
				// Readings at or above the limit set the maximum to the limit, even if a higher
				// value was stored.
				if (adcValue >= twelveBitMaximumForceRubber)
				{
					BrakeMaximumValue = twelveBitMaximumForceRubber;
                }
                else
                {
                    if (adcValue < twelveBitLoadCellMinForce)
                    {
                        // A reading below 15 kg still raises the maximum to at least the 15 kg
                        // value. A reading exactly at that value changes nothing.
                        if (twelveBitLoadCellMinForce > BrakeMaximumValue)
                        {
                            BrakeMaximumValue = twelveBitLoadCellMinForce;
                        }
                    }
				}
			}
		}

		private void DetermineBrakeMinimumValue(int adcValue)
		{
			if (adcValue < _brakeMinimumValue)
			{
				_brakeMinimumValue = adcValue;
			}
		}

        private void DetermineClutchMaximumValue(int adcValue)
        {
            if (adcValue > ClutchMaximumValue)
            {
                ClutchMaximumValue = adcValue;
            }
        }

        /// <summary>
        /// Keeps the lowest value seen since Initialization, which started it at the ADC maximum.
        /// </summary>
        private void DetermineClutchMinimumValue(int adcValue)
        {
            if (adcValue < _clutchMinimumValue)
            {
                _clutchMinimumValue = adcValue;
            }
        }
        #endregion
    }
}
