/*
 * Walks the user through pedal calibration: each public step method moves CalibrationState, and
 * CalibrationProcess then does that state's work. For the sampling steps that work is a background
 * thread polling the pedals' OutputValue every 100 ms until the state changes. The rest step keeps
 * each checked pedal's lowest reading and the max steps keep the highest. The detect steps wait
 * for a pedal to rise by DetectionThreshold and may reassign controller ports and swap the
 * recorded minimums. Done writes the collected range to each checked pedal and saves it to EEPROM,
 * Aborted has all three pedals reload from EEPROM, and both end through StopCalibration, which
 * turns calibration mode off.
 */
using System.Collections.Generic;
using System.Threading;
using LibEvremex.Framework;
using LibEvremex.Sim_Pedals_Racecenter;
using LibEvremex.Sim_Pedals_Racecenter.Enum;
using SmartControl.Controller_Racecenter.Models.Enums;

namespace SmartControl.Controller_Racecenter.Models
{
    /// <summary>
    /// Runs the guided pedal calibration as a state machine, as the Ultimate+ calibration does:
    /// each pedal's axis is detected first, and a pedal found on another port swaps the ports.
    /// StartCalibration must be called first, because it builds the step table that the step
    /// methods read.
    /// </summary>
    public class Calibration
    {
        #region Fields

        /// <summary>
        /// Rise in ADC counts, above the snapshot taken on entry, that counts as pedal motion.
        /// </summary>
        private static int DetectionThreshold = 100;

        /// <summary>
        /// Every pedal read, port message, calibration-mode switch and command goes through this
        /// controller.
        /// </summary>
        private SimPedalsRacecenterController _usbDeviceController;
        /// <summary>
        /// Calibration range per pedal, in raw 12-bit ADC counts: the minimums come from the rest
        /// step or a port swap, the maximums from the max steps or a port swap, and Done sends them
        /// only for checked pedals.
        /// </summary>
        private int _clutchMinimumValue;
        private int _brakeMinimumValue;
        private int _throttleMinimumValue;
        private int _throttleMaximumValue;
        private int _clutchMaximumValue;
        private int _brakeMaximumValue;

        /// <summary>
        /// Decide which pedals Done writes to. Initialization turns the steps of unchecked pedals
        /// off, and a port swap during detection can set a flag back to true.
        /// </summary>
        private bool _isClutchCheckedForCalibration;
        private bool _isBrakeCheckedForCalibration;
        private bool _isThrottleCheckedForCalibration;

        /// <summary>
        /// Enabled flag per state. It is null until StartCalibration reaches the selection step,
        /// and it is rebuilt every time that step is entered.
        /// </summary>
        private Dictionary<ECalibrationState, bool> _calibrationStates;
        /// <summary>
        /// Before StartCalibration this state is neither Done nor Aborted, so a StopCalibration
        /// call at that point still routes through Aborted and its EEPROM reload.
        /// </summary>
        private ECalibrationState _calibrationState = ECalibrationState.DetermineMaxValueClutch;

        #endregion

        #region Events

        /// <summary>
        /// These events can be raised on the background sampling threads, so UI subscribers must
        /// marshal.
        /// </summary>
        public EventWrapper<object> CalibrationStatusChanged;
        /// <summary>
        /// Raised by the matching property setter on every assignment, even when the value does not
        /// change.
        /// </summary>
        public EventWrapper<bool> IsClutchCheckedForCalibrationStatusChanged;
        public EventWrapper<bool> IsBrakeCheckedForCalibrationStatusChanged;
        public EventWrapper<bool> IsThrottleCheckedForCalibrationStatusChanged;

        #endregion

        #region Constructor

        public Calibration(SimPedalsRacecenterController usbDeviceController)
        {
            _usbDeviceController = usbDeviceController;

            CalibrationStatusChanged = new EventWrapper<object>();
            IsClutchCheckedForCalibrationStatusChanged = new EventWrapper<bool>();
            IsBrakeCheckedForCalibrationStatusChanged = new EventWrapper<bool>();
            IsThrottleCheckedForCalibrationStatusChanged = new EventWrapper<bool>();
        }
        #endregion

        #region Properties

        public Pedal Throttle => _usbDeviceController.Throttle;

        public Brake Brake => _usbDeviceController.Brake;

        public Pedal Clutch => _usbDeviceController.Clutch;

        public int ThrottleMaximumValue => _throttleMaximumValue;

        public int ClutchMaximumValue => _clutchMaximumValue;

        public int BrakeMaximumValue => _brakeMaximumValue;

        public bool IsClutchCheckedForCalibration
        {
            get => _isClutchCheckedForCalibration;
            set
            {
                _isClutchCheckedForCalibration = value;
                IsClutchCheckedForCalibrationStatusChanged.Raise(_isClutchCheckedForCalibration);
            }
        }

        public bool IsBrakeCheckedForCalibration
        {
            get => _isBrakeCheckedForCalibration;
            set
            {
                _isBrakeCheckedForCalibration = value;
                IsBrakeCheckedForCalibrationStatusChanged.Raise(_isBrakeCheckedForCalibration);
            }
        }

        public bool IsThrottleCheckedForCalibration
        {
            get => _isThrottleCheckedForCalibration;
            set
            {
                _isThrottleCheckedForCalibration = value;
                IsThrottleCheckedForCalibrationStatusChanged.Raise(_isThrottleCheckedForCalibration);
            }
        }

        public ECalibrationState CalibrationState
        {
            get => _calibrationState;
            // Each assignment raises a new object, so the loops in NextCalibrationStep and
            // PreviousCalibrationStep also raise an event for every disabled state they pass
            // through.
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
            // Each flag goes through its setter, which raises its event, so the selection step
            // opens with all three pedals checked.
            IsClutchCheckedForCalibration = true;
            IsBrakeCheckedForCalibration = true;
            IsThrottleCheckedForCalibration = true;

            // Entering this state makes CalibrationProcess turn calibration mode on, clear the
            // maxima and build the step table.
            CalibrationState = ECalibrationState.SelectPedalsToCalibrate;
            CalibrationProcess();
        }

        public void StartAdcCalibration()
        {
            // Sends the ADC-calibration command with the fixed argument shown. This is separate
            // from the state machine and does not touch CalibrationState.
            _usbDeviceController.SendCommand((int)ESimPedalsRacecenterCommand.HID_CMD_CALIB_ADC, 0xBEEF);
        }

        /// <summary>
        /// Before Done or Aborted, this routes through Aborted, whose handler calls back in here.
        /// The second call only turns calibration mode off.
        /// </summary>
        public void StopCalibration()
        {
            if (CalibrationState != ECalibrationState.Done && CalibrationState != ECalibrationState.Aborted)
            {
                CalibrationState = ECalibrationState.Aborted;
                CalibrationProcess();
                return;
            }

            // Reached only in Done or Aborted, including the second call that those states make
            // from CalibrationProcess.
            _usbDeviceController.CalibrationModeOff();
        }

        /// <summary>
        /// Advances past states disabled in the table and stops at Done.
        /// </summary>
        public void NextCalibrationStep()
        {
            do
            {
                // The guard holds the state at Done, and Done is never disabled in the table, so
                // the loop always ends there. A state with no table entry would throw
                // KeyNotFoundException.
                if (CalibrationState < ECalibrationState.Done)
                    CalibrationState++;
            } while (!_calibrationStates[CalibrationState]);

            CalibrationProcess();
        }

        /// <summary>
        /// Going back lands on the previous pedal's detection step, so that pedal's detection and
        /// maximum are redone.
        /// </summary>
        public void PreviousCalibrationStep()
        {
            do
            {
                // Some states are missing from the switch: SelectPedalsToCalibrate, Done and
                // Aborted. For those the state stays as it is, and because they are enabled the
                // loop ends at once. For a clutch-only run, going back from
                // DetermineMaxValueClutch passes DetectBrakeAxis and then DetectThrottleAxis, both
                // disabled, and stops at PedalsInRestPosition.
                switch (CalibrationState)
                {
                    case ECalibrationState.Initialization: CalibrationState = ECalibrationState.SelectPedalsToCalibrate; break;
                    case ECalibrationState.PedalsInRestPosition: CalibrationState = ECalibrationState.SelectPedalsToCalibrate; break;
                    case ECalibrationState.DetectThrottleAxis: CalibrationState = ECalibrationState.PedalsInRestPosition; break;
                    case ECalibrationState.DetermineMaxValueThrottle: CalibrationState = ECalibrationState.PedalsInRestPosition; break;
                    case ECalibrationState.DetectBrakeAxis: CalibrationState = ECalibrationState.DetectThrottleAxis; break;
                    case ECalibrationState.DetermineMaxValueBrake: CalibrationState = ECalibrationState.DetectThrottleAxis; break;
                    case ECalibrationState.DetectClutchAxis: CalibrationState = ECalibrationState.DetectBrakeAxis; break;
                    case ECalibrationState.DetermineMaxValueClutch: CalibrationState = ECalibrationState.DetectBrakeAxis; break;
                    case ECalibrationState.SendCalibrationValuesToPedalController: CalibrationState = ECalibrationState.DetectClutchAxis; break;
                }
            } while (!_calibrationStates[CalibrationState]);

            CalibrationProcess();
        }

        /// <summary>
        /// Every step starts enabled, and Initialization disables the steps of unchecked pedals.
        /// </summary>
        private void CreateCalibrationStates()
        {
            _calibrationStates = new Dictionary<ECalibrationState, bool>();
            // The loop assumes the enum values from SelectPedalsToCalibrate to Aborted are
            // contiguous. Any state outside that range gets no entry.
            for (var state = ECalibrationState.SelectPedalsToCalibrate; state <= ECalibrationState.Aborted; state++)
            {
                _calibrationStates.Add(state, true);
            }
        }
        #endregion

        #region Private methods

        private void CalibrationProcess()
        {
            switch (CalibrationState)
            {
                case ECalibrationState.SelectPedalsToCalibrate:
                    // Because the table is rebuilt here, going back to this step re-enables every
                    // step, and Initialization then reapplies the checkboxes as they are at that
                    // moment.
                    _usbDeviceController.CalibrationModeOn();
                    _clutchMaximumValue = 0;
                    _brakeMaximumValue = 0;
                    _throttleMaximumValue = 0;

                    CreateCalibrationStates();
                    break;

                case ECalibrationState.Initialization:
                    if (!IsClutchCheckedForCalibration)
                    {
                        _calibrationStates[ECalibrationState.DetectClutchAxis] = false;
                        _calibrationStates[ECalibrationState.DetermineMaxValueClutch] = false;
                    }
                    if (!IsBrakeCheckedForCalibration)
                    {
                        _calibrationStates[ECalibrationState.DetectBrakeAxis] = false;
                        _calibrationStates[ECalibrationState.DetermineMaxValueBrake] = false;
                    }
                    if (!IsThrottleCheckedForCalibration)
                    {
                        _calibrationStates[ECalibrationState.DetectThrottleAxis] = false;
                        _calibrationStates[ECalibrationState.DetermineMaxValueThrottle] = false;
                    }

                    // Default port layout; the Detect*PedalMotion methods swap ports when another
                    // pedal than the one asked for moves.
                    Brake.SendUsbMessageSetControllerPort((int)EControllerPorts.Brake);
                    Clutch.SendUsbMessageSetControllerPort((int)EControllerPorts.Clutch);
                    Throttle.SendUsbMessageSetControllerPort((int)EControllerPorts.Throttle);

                    Thread.Sleep(250);

                    // Minimums start at 4095, the highest 12-bit reading, so the first rest sample
                    // replaces them; rest readings of 130, 120 and 125 leave 120. Unchecked pedals
                    // keep their previous minimum.
                    if (IsClutchCheckedForCalibration)
                    {
                        _clutchMaximumValue = 0;
                        _clutchMinimumValue = 4095;
                    }
                    if (IsBrakeCheckedForCalibration)
                    {
                        _brakeMaximumValue = 0;
                        _brakeMinimumValue = 4095;
                    }
                    if (IsThrottleCheckedForCalibration)
                    {
                        _throttleMaximumValue = 0;
                        _throttleMinimumValue = 4095;
                    }

                    // Initialization has no user step of its own, so it moves straight on.
                    NextCalibrationStep();
                    break;

                // Maxima are cleared again so that peaks from an earlier pass through the steps do
                // not carry over.
                case ECalibrationState.PedalsInRestPosition:
                    _clutchMaximumValue = 0;
                    _brakeMaximumValue = 0;
                    _throttleMaximumValue = 0;

                    // Keeps the lowest reading per pedal while the pedals rest.
                    RunWhileInState(ECalibrationState.PedalsInRestPosition, () =>
                    {
                        if (IsBrakeCheckedForCalibration && Brake.OutputValue < _brakeMinimumValue) _brakeMinimumValue = Brake.OutputValue;
                        if (IsClutchCheckedForCalibration && Clutch.OutputValue < _clutchMinimumValue) _clutchMinimumValue = Clutch.OutputValue;
                        if (IsThrottleCheckedForCalibration && Throttle.OutputValue < _throttleMinimumValue) _throttleMinimumValue = Throttle.OutputValue;
                    });
                    break;

                case ECalibrationState.DetectThrottleAxis:
                    DetectAxis(ECalibrationState.DetectThrottleAxis, DetectThrottlePedalMotion);
                    break;

                // Zeroed on every entry, so going back and redoing this step starts a new peak.
                case ECalibrationState.DetermineMaxValueThrottle:
                    _throttleMaximumValue = 0;
                    RunWhileInState(ECalibrationState.DetermineMaxValueThrottle, () =>
                    {
                        if (Throttle.OutputValue > _throttleMaximumValue) _throttleMaximumValue = Throttle.OutputValue;
                    });
                    break;

                case ECalibrationState.DetectBrakeAxis:
                    DetectAxis(ECalibrationState.DetectBrakeAxis, DetectBrakePedalMotion);
                    break;

                case ECalibrationState.DetermineMaxValueBrake:
                    _brakeMaximumValue = 0;
                    // Unlike throttle and clutch, the brake peak is not a plain maximum:
                    // DetermineBrakeMaximumValue clamps it to the force range.
                    RunWhileInState(ECalibrationState.DetermineMaxValueBrake, () => DetermineBrakeMaximumValue(Brake.OutputValue));
                    break;

                case ECalibrationState.DetectClutchAxis:
                    DetectAxis(ECalibrationState.DetectClutchAxis, DetectClutchPedalMotion);
                    break;

                case ECalibrationState.DetermineMaxValueClutch:
                    _clutchMaximumValue = 0;
                    RunWhileInState(ECalibrationState.DetermineMaxValueClutch, () =>
                    {
                        if (Clutch.OutputValue > _clutchMaximumValue) _clutchMaximumValue = Clutch.OutputValue;
                    });
                    break;

                // No work happens in this step. The values are sent when the state machine moves
                // on to Done.
                case ECalibrationState.SendCalibrationValuesToPedalController:
                    break;

                case ECalibrationState.Done:
                    if (IsClutchCheckedForCalibration)
                    {
                        // The sequence is maximum, minimum, and a zero deadzone offset, and only
                        // then the save request, so all three values are sent before the EEPROM
                        // write is asked for.
                        Clutch.SendUsbMessageMaxCalibrationValue(ClutchMaximumValue);
                        Clutch.SendUsbMessageMinCalibrationValue(_clutchMinimumValue);
                        Clutch.SendUsbMessageDeadzoneMinOffset(0);
                        Clutch.SendUsbMessageSaveSettingsToEeprom();
                    }
                    if (IsBrakeCheckedForCalibration)
                    {
                        Brake.SendUsbMessageMaxCalibrationValue(BrakeMaximumValue);
                        Brake.SendUsbMessageMinCalibrationValue(_brakeMinimumValue);
                        Brake.SendUsbMessageDeadzoneMinOffset(0);
                        Brake.SendUsbMessageSaveSettingsToEeprom();
                    }
                    if (IsThrottleCheckedForCalibration)
                    {
                        Throttle.SendUsbMessageMaxCalibrationValue(ThrottleMaximumValue);
                        Throttle.SendUsbMessageMinCalibrationValue(_throttleMinimumValue);
                        Throttle.SendUsbMessageDeadzoneMinOffset(0);
                        Throttle.SendUsbMessageSaveSettingsToEeprom();
                    }
                    // In Done, StopCalibration goes straight to turning calibration mode off.
                    StopCalibration();
                    break;

                case ECalibrationState.Aborted:
                    // All three pedals reload, checked or not, because detection can send port
                    // messages to any of them.
                    Clutch.SendUsbMessageLoadSettingsFromEeprom();
                    Brake.SendUsbMessageLoadSettingsFromEeprom();
                    Throttle.SendUsbMessageLoadSettingsFromEeprom();
                    StopCalibration();
                    break;
            }
        }

        /// <summary>
        /// Samples every 100 ms on a background thread until the state changes.
        /// </summary>
        private void RunWhileInState(ECalibrationState state, System.Action sample)
        {
            // Because this is a do-while, the sample runs once even if the state has already moved
            // on. Background threads do not keep the process alive.
            new Thread(() =>
            {
                do
                {
                    sample();
                    Thread.Sleep(100);
                } while (CalibrationState == state);
            })
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// Snapshots the three pedals and waits until one moves, then advances. Leaving the step by
        /// hand ends the thread without advancing.
        /// </summary>
        private void DetectAxis(ECalibrationState state, System.Func<int, int, int, bool> detectMotion)
        {
            new Thread(() =>
            {
                int throttleLastKnownAdcValue = Throttle.OutputValue;
                int brakeLastKnownAdcValue = Brake.OutputValue;
                int clutchLastKnownAdcValue = Clutch.OutputValue;

                // The snapshots are taken once, when the thread starts. A pedal that is already
                // pressed at entry must rise a further DetectionThreshold above its pressed
                // reading.
                while (!detectMotion(throttleLastKnownAdcValue, brakeLastKnownAdcValue, clutchLastKnownAdcValue) && CalibrationState == state)
                {
                    Thread.Sleep(100);
                }

                if (detectMotion(throttleLastKnownAdcValue, brakeLastKnownAdcValue, clutchLastKnownAdcValue))
                {
                    NextCalibrationStep();
                }
            })
            { IsBackground = true }.Start();
        }

        /// <summary>
        /// The expected pedal is checked first. If another pedal moved, it is wired to the
        /// throttle's port: the ports and the rest snapshots are swapped, and an unselected pedal
        /// is pulled in with its snapshot as its maximum.
        /// </summary>
        private bool DetectThrottlePedalMotion(int throttleLastKnownAdcValue, int brakeLastKnownAdcValue, int clutchLastKnownAdcValue)
        {
            // The comparison is strict: with a snapshot of 300 the reading must reach 401.
            if (Throttle.OutputValue > throttleLastKnownAdcValue + DetectionThreshold)
            {
                return true;
            }

            // Example: with snapshots throttle 200 and brake 150, a brake reading of 260 exceeds
            // 250. The throttle minimum becomes 150 and the brake minimum becomes 200.
            if (Brake.OutputValue > brakeLastKnownAdcValue + DetectionThreshold)
            {
                Brake.SendUsbMessageSetControllerPort(2);
                Throttle.SendUsbMessageSetControllerPort(0);
                _throttleMinimumValue = brakeLastKnownAdcValue;
                _brakeMinimumValue = throttleLastKnownAdcValue;
                // Setting the flag does not re-enable the pedal's steps in the table, so its
                // maximum stays at this snapshot unless that pedal was checked at Initialization.
                if (!IsBrakeCheckedForCalibration)
                {
                    _brakeMaximumValue = brakeLastKnownAdcValue;
                    IsBrakeCheckedForCalibration = true;
                }
                return true;
            }

            if (Clutch.OutputValue > clutchLastKnownAdcValue + DetectionThreshold)
            {
                Clutch.SendUsbMessageSetControllerPort(2);
                Throttle.SendUsbMessageSetControllerPort(1);
                _throttleMinimumValue = clutchLastKnownAdcValue;
                _clutchMinimumValue = throttleLastKnownAdcValue;
                if (!IsClutchCheckedForCalibration)
                {
                    _clutchMaximumValue = clutchLastKnownAdcValue;
                    IsClutchCheckedForCalibration = true;
                }
                return true;
            }

            return false;
        }

        private bool DetectBrakePedalMotion(int throttleLastKnownAdcValue, int brakeLastKnownAdcValue, int clutchLastKnownAdcValue)
        {
            // The throttle is checked before the brake itself, so if both rise in the same poll,
            // the throttle branch wins and the ports are swapped.
            if (Throttle.OutputValue > throttleLastKnownAdcValue + DetectionThreshold)
            {
                Throttle.SendUsbMessageSetControllerPort(0);
                Brake.SendUsbMessageSetControllerPort(2);
                _brakeMinimumValue = throttleLastKnownAdcValue;
                _throttleMinimumValue = brakeLastKnownAdcValue;
                if (!IsThrottleCheckedForCalibration)
                {
                    _throttleMaximumValue = throttleLastKnownAdcValue;
                    IsThrottleCheckedForCalibration = true;
                }
                return true;
            }

            if (Brake.OutputValue > brakeLastKnownAdcValue + DetectionThreshold)
            {
                return true;
            }

            if (Clutch.OutputValue > clutchLastKnownAdcValue + DetectionThreshold)
            {
                Clutch.SendUsbMessageSetControllerPort(0);
                Brake.SendUsbMessageSetControllerPort(1);
                _brakeMinimumValue = clutchLastKnownAdcValue;
                _clutchMinimumValue = brakeLastKnownAdcValue;
                if (!IsClutchCheckedForCalibration)
                {
                    _clutchMaximumValue = clutchLastKnownAdcValue;
                    IsClutchCheckedForCalibration = true;
                }
                return true;
            }

            return false;
        }

        private bool DetectClutchPedalMotion(int throttleLastKnownAdcValue, int brakeLastKnownAdcValue, int clutchLastKnownAdcValue)
        {
            if (Throttle.OutputValue > throttleLastKnownAdcValue + DetectionThreshold)
            {
                Clutch.SendUsbMessageSetControllerPort(2);
                Throttle.SendUsbMessageSetControllerPort(1);
                _throttleMinimumValue = clutchLastKnownAdcValue;
                _clutchMinimumValue = throttleLastKnownAdcValue;
                if (!IsThrottleCheckedForCalibration)
                {
                    _throttleMaximumValue = throttleLastKnownAdcValue;
                    IsThrottleCheckedForCalibration = true;
                }
                return true;
            }

            if (Brake.OutputValue > brakeLastKnownAdcValue + DetectionThreshold)
            {
                Brake.SendUsbMessageSetControllerPort(1);
                Clutch.SendUsbMessageSetControllerPort(0);
                _clutchMinimumValue = brakeLastKnownAdcValue;
                _brakeMinimumValue = clutchLastKnownAdcValue;
                if (!IsBrakeCheckedForCalibration)
                {
                    _brakeMaximumValue = brakeLastKnownAdcValue;
                    IsBrakeCheckedForCalibration = true;
                }
                return true;
            }

            // The clutch is tested last. When nothing has moved, the result is false and no port
            // message is sent.
            return Clutch.OutputValue > clutchLastKnownAdcValue + DetectionThreshold;
        }

        /// <summary>
        /// Keeps the brake peak between the 15 kg floor and the rubber force limit: a reading at
        /// or above the limit sets the limit, one below the floor lifts the peak to the floor.
        /// </summary>
        private void DetermineBrakeMaximumValue(int adcValue)
        {
            // Both limits are recomputed on each 100 ms sample from the brake's current settings,
            // so a change to RubberMaximumForce during the step applies on the next sample.
            int rubberMaxForce = Converter.KiloGramToTwelveBit(Brake.RubberMaximumForce, (int)Brake.RAW_VALUE_IS_KILOGRAM);
            int minimumForce = Converter.KiloGramToTwelveBit(Brake.MINIMUM_FORCE_IN_KILOGRAM, (int)Brake.RAW_VALUE_IS_KILOGRAM);

            // Say the floor converts to 600 and the limit to 3000. With a peak of 2000, a reading
            // of 2500 sets 2500, 3100 sets 3000, and 400 lifts a zero peak to 600. A reading
            // exactly at the floor matches no branch and changes nothing.
            if (adcValue > minimumForce && adcValue < rubberMaxForce)
            {
                if (adcValue > _brakeMaximumValue)
                {
                    _brakeMaximumValue = adcValue;
                }
            }
            else if (adcValue >= rubberMaxForce)
            {
                _brakeMaximumValue = rubberMaxForce;
            }
            else if (adcValue < minimumForce && minimumForce > _brakeMaximumValue)
            {
                _brakeMaximumValue = minimumForce;
            }
        }
        #endregion
    }
}
