/*
 * Runs a step-by-step pedal calibration over a SimPedalsUltimateController. StartCalibration,
 * NextCalibrationStep, PreviousCalibrationStep and StopCalibration each set CalibrationState and
 * then run CalibrationProcess. CalibrationProcess either does the state's work at once or starts a
 * background thread that samples pedal readings every 100 ms until the state changes. Rest
 * sampling keeps each pedal's lowest reading and the max-value steps keep the highest. The
 * axis-detection steps watch which pedal rises past a threshold and exchange controller ports when
 * the wrong one moves. A per-state dictionary, rebuilt at the start, lets the steps of deselected
 * pedals be skipped. Done uploads the collected limits and saves them to EEPROM, Aborted reloads
 * stored settings, and both end in StopCalibration, which switches calibration mode off.
 */
using LibEvremex.Framework;
using LibEvremex.Sim_Pedals_Ultimate;
using System;
using System.Collections.Generic;
using System.Threading;

namespace SmartControl.Controller_Ultimate.Models
{
    /// <summary>
    /// This class holds all calibration parameters which are needed for a successful
    /// calibration process.
    /// </summary>
    public class Calibration
    {
        /// <summary>
        /// A pedal counts as pressed only when its reading exceeds the baseline taken at the start
        /// of a detect step plus this value. With a baseline of 800, a reading of 900 is ignored
        /// and 901 counts.
        /// </summary>
        private static int DetectionThreshold = 100;
        /// <summary>
        /// Supplies the three pedal objects, calibration mode switching and raw commands. Every
        /// pedal property of this class reads through it.
        /// </summary>
        private SimPedalsUltimateController _usbDeviceController;

        #region Confirmation checkboxes
        /// <summary>
        /// Marks which pedals take part. StartCalibration sets all three to true, Initialization
        /// reads them to disable steps, and Done reads them to choose what to upload. A detect step
        /// can set one back to true when it finds that pedal swapped.
        /// </summary>
        private bool _isClutchCheckedForCalibration;
        private bool _isBrakeCheckedForCalibration;
        private bool _isThrottleCheckedForCalibration;

        /// <summary>
        /// Maps each state to whether NextCalibrationStep and PreviousCalibrationStep may stop on
        /// it, and false entries are stepped over. It is created only when the
        /// SelectPedalsToCalibrate state is processed, so the step methods need StartCalibration to
        /// have run first.
        /// </summary>
        private Dictionary<Enums.ECalibrationState, bool> _calibrationStates;

        /// <summary>
        /// Carries a new empty object on each state change, so listeners must read CalibrationState
        /// themselves. It is raised on a worker thread when a detect step advances the state.
        /// </summary>
        public EventWrapper<object> CalibrationStatusChanged;
        public EventWrapper<bool> IsClutchCheckedForCalibrationStatusChanged;
        public EventWrapper<bool> IsBrakeCheckedForCalibrationStatusChanged;
        public EventWrapper<bool> IsThrottleCheckedForCalibrationStatusChanged;
        #endregion

        #region Minimum values
        /// <summary>
        /// These minimums raise no events and leave this class only through the Done upload.
        /// Checked pedals start at 4095, so the first lower reading replaces that value.
        /// </summary>
        private int _clutchMinimumValue;
        private int _brakeMinimumValue;
        private int _throttleMinimumValue;
        #endregion
        
        #region Maximum values
        /// <summary>
        /// Each set goes through the matching property and raises its event, even when the value is
        /// unchanged. Sets made by the sampling threads raise the event on those threads.
        /// </summary>
        private int _throttleMaximumValue;
        private int _clutchMaximumValue;
        private int _brakeMaximumValue;

        public EventWrapper<int> ThrottleMaximumValueStatusChanged;
        public EventWrapper<int> ClutchMaximumValueStatusChanged;
        public EventWrapper<int> BrakeMaximumValueStatusChanged;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="Calibration"/> class.
        /// </summary>
        /// <param name="usbDeviceController">The USB device controller.</param>
        public Calibration(SimPedalsUltimateController usbDeviceController)
        {
            _usbDeviceController = usbDeviceController;

            // The wrappers must exist before any property setter runs, because every setter calls
            // Raise on its wrapper.
            CalibrationStatusChanged = new EventWrapper<object>();
            IsClutchCheckedForCalibrationStatusChanged = new EventWrapper<bool>();
            IsBrakeCheckedForCalibrationStatusChanged = new EventWrapper<bool>();
            IsThrottleCheckedForCalibrationStatusChanged = new EventWrapper<bool>();

            ThrottleMaximumValueStatusChanged = new EventWrapper<int>();
            ClutchMaximumValueStatusChanged = new EventWrapper<int>();
            BrakeMaximumValueStatusChanged = new EventWrapper<int>();
        }

        /// <summary>
        /// Gets the throttle pedal object.
        /// </summary>
        /// <value>
        /// The throttle.
        /// </value>
        public Pedal Throttle
        {
            // Reads the controller's Throttle on every access, and nothing is cached here.
            get { return _usbDeviceController.Throttle; }
        }

        /// <summary>
        /// Gets the brake pedal object.
        /// </summary>
        /// <value>
        /// The brake.
        /// </value>
        public Brake Brake
        {
            get { return _usbDeviceController.Brake; }
        }

        /// <summary>
        /// Gets the clutch pedal object.
        /// </summary>
        /// <value>
        /// The clutch.
        /// </value>
        public Pedal Clutch
        {
            get { return _usbDeviceController.Clutch; }
        }

        /// <summary>
        /// Gets or sets the throttle maximum ADC value.
        /// </summary>
        /// <value>
        /// The throttle maximum ADC value.
        /// </value>
        public int ThrottleMaximumValue
        {
            get { return _throttleMaximumValue; }
            private set
            {
                _throttleMaximumValue = value;
                // Raised on every set, including the zero resets, and on whichever thread made the
                // set.
                ThrottleMaximumValueStatusChanged.Raise(_throttleMaximumValue);
            }
        }

        /// <summary>
        /// Gets or sets the clutch maximum adc value.
        /// </summary>
        /// <value>
        /// The clutch maximum adc value.
        /// </value>
        public int ClutchMaximumValue
        {
            get { return _clutchMaximumValue; }
            private set
            {
                _clutchMaximumValue = value;
                ClutchMaximumValueStatusChanged.Raise(_clutchMaximumValue);
            }
        }

        /// <summary>
        /// Gets or sets the brake maximum ADC value.
        /// </summary>
        /// <value>
        /// The brake maximum ADC value.
        /// </value>
        public int BrakeMaximumValue
        {
            get { return _brakeMaximumValue; }
            private set
            {
                _brakeMaximumValue = value;
                BrakeMaximumValueStatusChanged.Raise(_brakeMaximumValue);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the clutch pedal is part of the current calibration.
        /// </summary>
        /// <value>
        /// <c>true</c> if the clutch pedal is part of the current calibration; otherwise, <c>false</c>.
        /// </value>
        public bool IsClutchCheckedForCalibration
        {
            get { return _isClutchCheckedForCalibration; }
            // Raises the event even when the value does not change. StartCalibration sets all
            // three flags to true through these setters.
            set
            {
                _isClutchCheckedForCalibration = value;
                IsClutchCheckedForCalibrationStatusChanged.Raise(_isClutchCheckedForCalibration);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the brake pedal is part of the current calibration.
        /// </summary>
        /// <value>
        /// <c>true</c> if the brake pedal is part of the current calibration; otherwise, <c>false</c>.
        /// </value>
        public bool IsBrakeCheckedForCalibration
        {
            get { return _isBrakeCheckedForCalibration; }
            set
            {
                _isBrakeCheckedForCalibration = value;
                IsBrakeCheckedForCalibrationStatusChanged.Raise(_isBrakeCheckedForCalibration);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the throttle pedal is part of the current calibration.
        /// </summary>
        /// <value>
        /// <c>true</c> if the throttle pedal is part of the current calibration; otherwise, <c>false</c>.
        /// </value>
        public bool IsThrottleCheckedForCalibration
        {
            get { return _isThrottleCheckedForCalibration; }
            set
            {
                _isThrottleCheckedForCalibration = value;
                IsThrottleCheckedForCalibrationStatusChanged.Raise(_isThrottleCheckedForCalibration);
            }
        }

        /// <summary>
        /// Gets the current calibration step.
        /// </summary>
        /// <value>
        /// The state of the calibration.
        /// </value>
        public Enums.ECalibrationState CalibrationState
        {
            // The background loops poll this getter to know when to stop, so changing the state is
            // what ends their threads.
            get { return _calibrationState; }
            private set
            {
                _calibrationState = value;
                CalibrationStatusChanged.Raise(new object());
            }
        }

        #region Public interface

        /// <summary>
        /// Holds DetermineMaxValueClutch until StartCalibration moves it to
        /// SelectPedalsToCalibrate.
        /// </summary>
        private Enums.ECalibrationState _calibrationState = Enums.ECalibrationState.DetermineMaxValueClutch;

        /// <summary>
        /// Starts the calibration of the pedals.
        /// </summary>
        public void StartCalibration()
        {
            // All pedals start selected. The user can clear some while the state is
            // SelectPedalsToCalibrate, and Initialization acts on that choice.
            IsClutchCheckedForCalibration = true;
            IsBrakeCheckedForCalibration = true;
            IsThrottleCheckedForCalibration = true;

            // Processing this state turns calibration mode on, zeroes the maxima and rebuilds the
            // skip dictionary with every state enabled.
            CalibrationState = Enums.ECalibrationState.SelectPedalsToCalibrate;
            CalibrationProcess();
        }

        /// <summary>
        /// Calibrate ADC via the microcontroller.
        /// ADC calibration controlled by the microcontroller.
        /// </summary>
        public void StartAdcCalibration()
        { 
            // Sends a fixed command to the device without touching CalibrationState or any
            // calibration values.
            _usbDeviceController.SendCommand(0x12, 0xBEEF); 
        }

        /// <summary>
        /// Stops the calibration.
        /// </summary>
        public void StopCalibration()
        {
            // Reached once the run has finished, including the second call made by the Done and
            // Aborted cases. This is the only place calibration mode is switched off.
            if (CalibrationState == Enums.ECalibrationState.Done ||
                CalibrationState == Enums.ECalibrationState.Aborted)
            {
                _usbDeviceController.CalibrationModeOff();
                // Only the brake limits are reset here; the clutch and throttle limits keep their
                // values.
                BrakeMaximumValue = 0;
                _brakeMinimumValue = 4095;
                return;
            }

            // From any other state, stopping goes through the abort path, which reloads stored
            // settings and then calls back here, landing in the branch above. The state change
            // also ends any running sampling thread.
            CalibrationState = Enums.ECalibrationState.Aborted;
            CalibrationProcess();
        }

        /// <summary>
        /// Set the next calibration state.
        /// False records are skipped.
        /// </summary>
        public void NextCalibrationStep()
        {
            // Adds one to the state's enum value on each pass until it lands on an enabled entry,
            // so disabled steps are stepped over. The increment stops at Done, whose entry is
            // never set to false, so the loop ends there.
            do
            {
                if (CalibrationState < Enums.ECalibrationState.Done)
                {
                    CalibrationState += 1;
                }
            }

            while (_calibrationStates[CalibrationState] == false);

            // Runs the new state's work. When called from a worker thread, that work runs on the
            // same thread, including a new thread start or the Done upload. When called from
            // Initialization, it re-enters CalibrationProcess before the outer call returns.
            CalibrationProcess();
        }

        /// <summary>
        /// Set the previous calibration state.
        /// False records are skipped.
        /// </summary>
        public void PreviousCalibrationStep()
        {
            // Moves back by a fixed map, not by one. For example, DetermineMaxValueBrake goes to
            // DetectThrottleAxis, and if that entry is disabled the next pass maps it on to
            // PedalsInRestPosition. Initialization and PedalsInRestPosition both go back to
            // SelectPedalsToCalibrate, whose processing rebuilds the dictionary and zeroes the
            // maxima.
            do
            {
                // At SelectPedalsToCalibrate nothing changes and its entry is true, so the loop
                // ends and that state is processed again. Done and Aborted are not in the map and
                // stay as they are.
                if (CalibrationState > Enums.ECalibrationState.SelectPedalsToCalibrate)
                {
                    switch (CalibrationState)
                    {
                        case Enums.ECalibrationState.Initialization: CalibrationState = Enums.ECalibrationState.SelectPedalsToCalibrate; break;
                        case Enums.ECalibrationState.PedalsInRestPosition: CalibrationState = Enums.ECalibrationState.SelectPedalsToCalibrate; break;
                        case Enums.ECalibrationState.DetectThrottleAxis: CalibrationState = Enums.ECalibrationState.PedalsInRestPosition; break;
                        case Enums.ECalibrationState.DetermineMaxValueThrottle: CalibrationState = Enums.ECalibrationState.PedalsInRestPosition; break;
                        case Enums.ECalibrationState.DetectBrakeAxis: CalibrationState = Enums.ECalibrationState.DetectThrottleAxis; break;
                        case Enums.ECalibrationState.DetermineMaxValueBrake: CalibrationState = Enums.ECalibrationState.DetectThrottleAxis; break;
                        case Enums.ECalibrationState.DetectClutchAxis: CalibrationState = Enums.ECalibrationState.DetectBrakeAxis; break;
                        case Enums.ECalibrationState.DetermineMaxValueClutch: CalibrationState = Enums.ECalibrationState.DetectBrakeAxis; break;
                        case Enums.ECalibrationState.SendCalibrationValuesToPedalController: CalibrationState = Enums.ECalibrationState.DetectClutchAxis; break;
                    }
                }
            }

            while (_calibrationStates[CalibrationState] == false);

            // The thread of the state being left stops on its own, because its loop condition sees
            // the new state.
            CalibrationProcess();
        }

        /// <summary>
        /// Creates the calibration states. All calibration points are initially
        /// recorded as true.
        /// </summary>
        private void CreateCalibrationStates()
        {
            // Replaces the whole dictionary, so choices applied by an earlier Initialization are
            // discarded each time SelectPedalsToCalibrate is processed.
            _calibrationStates = new Dictionary<Enums.ECalibrationState, bool>();

            _calibrationStates.Add(Enums.ECalibrationState.SelectPedalsToCalibrate, true);
            _calibrationStates.Add(Enums.ECalibrationState.Initialization, true);
            _calibrationStates.Add(Enums.ECalibrationState.PedalsInRestPosition, true);
            _calibrationStates.Add(Enums.ECalibrationState.DetectThrottleAxis, true);
            _calibrationStates.Add(Enums.ECalibrationState.DetermineMaxValueThrottle, true);
            _calibrationStates.Add(Enums.ECalibrationState.DetectBrakeAxis, true);
            _calibrationStates.Add(Enums.ECalibrationState.DetermineMaxValueBrake, true);
            _calibrationStates.Add(Enums.ECalibrationState.DetectClutchAxis, true);
            _calibrationStates.Add(Enums.ECalibrationState.DetermineMaxValueClutch, true);
            _calibrationStates.Add(Enums.ECalibrationState.SendCalibrationValuesToPedalController, true);
            _calibrationStates.Add(Enums.ECalibrationState.Done, true);
            _calibrationStates.Add(Enums.ECalibrationState.Aborted, true);
        }

        #endregion

        #region Main calibration logic loop
        /// <summary>
        /// The calibration logic state-machine.
        /// </summary>
        private void CalibrationProcess()
        {
            // Each case either finishes its work at once or starts a thread and returns. The
            // threads are background threads, so they do not keep the process alive.
            switch (CalibrationState)
            {
                case Enums.ECalibrationState.SelectPedalsToCalibrate:
                    _usbDeviceController.CalibrationModeOn();

                    ClutchMaximumValue = 0;
                    BrakeMaximumValue = 0;
                    ThrottleMaximumValue = 0;

                    // Re-enables every step, so the pedal selection is applied fresh when
                    // Initialization runs.
                    CreateCalibrationStates();
                    break;

                case Enums.ECalibrationState.Initialization:
                    // Each unchecked pedal disables both its detect step and its max-value step,
                    // so NextCalibrationStep skips them.
                    if (IsClutchCheckedForCalibration == false)
                    {
                        _calibrationStates[Enums.ECalibrationState.DetectClutchAxis] = false;
                        _calibrationStates[Enums.ECalibrationState.DetermineMaxValueClutch] = false;
                    }

                    if (IsBrakeCheckedForCalibration == false)
                    {
                        _calibrationStates[Enums.ECalibrationState.DetectBrakeAxis] = false;
                        _calibrationStates[Enums.ECalibrationState.DetermineMaxValueBrake] = false;
                    }

                    if (IsThrottleCheckedForCalibration == false)
                    {
                        _calibrationStates[Enums.ECalibrationState.DetectThrottleAxis] = false;
                        _calibrationStates[Enums.ECalibrationState.DetermineMaxValueThrottle] = false;
                    }

                    // Sets the port layout to brake 0, clutch 1, throttle 2. The swaps in the
                    // detect methods give one pedal the port this layout assigned to another.
                    Brake.SendUsbMessageSetControllerPort(0);
                    Clutch.SendUsbMessageSetControllerPort(1);
                    Throttle.SendUsbMessageSetControllerPort(2);

                    // This case runs on the caller's thread, so the caller blocks for the 250 ms
                    // pause.
                    Thread.Sleep(250);

                    // The maximum starts at 0 and the minimum at 4095, so the first real readings
                    // replace both in the trackers.
                    if (IsClutchCheckedForCalibration == true)
                    {
                        ClutchMaximumValue = 0;
                        _clutchMinimumValue = 4095;
                    }

                    if (IsBrakeCheckedForCalibration == true)
                    {
                        BrakeMaximumValue = 0;
                        _brakeMinimumValue = 4095;
                    }

                    if (IsThrottleCheckedForCalibration == true)
                    {
                        ThrottleMaximumValue = 0;
                        _throttleMinimumValue = 4095;
                    }

                    // Initialization does not wait for the user. It advances at once, processing
                    // the next enabled state before this call returns.
                    NextCalibrationStep();

                    break;

                case Enums.ECalibrationState.PedalsInRestPosition:

                    // Any sampled maximum is cleared each time this state is entered, including on
                    // a step back from DetectThrottleAxis or DetermineMaxValueThrottle.
                    ClutchMaximumValue = 0;
                    BrakeMaximumValue = 0;
                    ThrottleMaximumValue = 0;

                    // Polls every 100 ms, keeping the lowest reading of each checked pedal until
                    // the state changes. Minimums are not reset on entry, so lows from an earlier
                    // pass through this state are kept. Nothing here advances, so the user must
                    // call NextCalibrationStep.
                    Thread t1 = new Thread(

                        () =>
                        {
                            do
                            {
                                if (IsBrakeCheckedForCalibration == true)
                                {
                                    DetermineBrakeMinimumValue(Brake.OutputValue);
                                }

                                if (IsClutchCheckedForCalibration == true)
                                {
                                    DetermineClutchMinimumValue(Clutch.OutputValue);
                                }

                                if (IsThrottleCheckedForCalibration == true)
                                {
                                    DetermineThrottleMinimumValue(Throttle.OutputValue);
                                }
                                Thread.Sleep(100);
                            }
                            while (CalibrationState == Enums.ECalibrationState.PedalsInRestPosition);
                        })
                    { IsBackground = true };

                    t1.Start();

                    break;

                case Enums.ECalibrationState.DetectThrottleAxis:

                    Thread t2 = new Thread(

                        () =>
                        {
                            // Baselines are read once when the thread starts, and motion is judged
                            // against them, not against the previous sample.
                            var throttleLastKnownAdcValue = this.Throttle.OutputValue;
                            var brakeLastKnownAdcValue = this.Brake.OutputValue;
                            var clutchLastKnownAdcValue = this.Clutch.OutputValue;

                            // Ends when a pedal rises past the threshold, or when another call
                            // such as StopCalibration or a step method changes the state.
                            while (DetectThrottlePedalMotion(throttleLastKnownAdcValue,
                                brakeLastKnownAdcValue,
                                clutchLastKnownAdcValue) == false &&
                                CalibrationState == Enums.ECalibrationState.DetectThrottleAxis)
                            {
                                Thread.Sleep(100);
                            }

                            // Checked again so that leaving the state without motion does not
                            // advance. The detect method runs anew here, so when it reports a
                            // swap, its port messages and minimum writes are repeated.
                            if (DetectThrottlePedalMotion(throttleLastKnownAdcValue,
                                brakeLastKnownAdcValue,
                                clutchLastKnownAdcValue) == true)
                            {
                                NextCalibrationStep();
                            }
                        })
                    { IsBackground = true };

                    t2.Start();

                    break;

                case Enums.ECalibrationState.DetermineMaxValueThrottle:

                    // The peak restarts from 0 each time this step is entered, so a pass after
                    // stepping back does not keep the earlier peak.
                    ThrottleMaximumValue = 0;

                    // Keeps the throttle's highest reading every 100 ms until the state changes,
                    // and the user advances manually.
                    Thread t3 = new Thread(
                        () =>
                        {
                            do
                            {
                                DetermineThrottleMaximumValue(Throttle.OutputValue);
                                Thread.Sleep(100);
                            }

                            while (CalibrationState == Enums.ECalibrationState.DetermineMaxValueThrottle);
                        })
                    { IsBackground = true };

                    t3.Start();
                    break;

                case Enums.ECalibrationState.DetectBrakeAxis:

                    Thread t4 = new Thread(
                        () =>
                        {
                            // Follows the same pattern as the throttle detect step, with
                            // DetectBrakePedalMotion deciding which pedal moved.
                            var throttleLastKnownAdcValue = this.Throttle.OutputValue;
                            var brakeLastKnownAdcValue = this.Brake.OutputValue;
                            var clutchLastKnownAdcValue = this.Clutch.OutputValue;

                            while (DetectBrakePedalMotion(throttleLastKnownAdcValue,
                                brakeLastKnownAdcValue,
                                clutchLastKnownAdcValue) == false &&
                                CalibrationState == Enums.ECalibrationState.DetectBrakeAxis)
                            {
                                Thread.Sleep(100);
                            }
                            if (DetectBrakePedalMotion(throttleLastKnownAdcValue,
                                    brakeLastKnownAdcValue,
                                    clutchLastKnownAdcValue) == true)
                            {
                                NextCalibrationStep();
                            }
                        })
                    { IsBackground = true };

                    t4.Start();

                    break;

                case Enums.ECalibrationState.DetermineMaxValueBrake:

                    // Starts from 0, but every sample passes through the clamp in
                    // DetermineBrakeMaximumValue.
                    BrakeMaximumValue = 0;
                    Thread t5 = new Thread(
                        () =>
                        {
                            do
                            {
                                DetermineBrakeMaximumValue(Brake.OutputValue);
                                Thread.Sleep(100);
                            }

                            while (CalibrationState == Enums.ECalibrationState.DetermineMaxValueBrake);
                        })
                    { IsBackground = true };

                    t5.Start();

                    break;

                case Enums.ECalibrationState.DetectClutchAxis:

                    Thread t6 = new Thread(
                        () =>
                        {
                            // Follows the same pattern again, with DetectClutchPedalMotion
                            // deciding, and the state advances only when motion was found.
                            var throttleLastKnownAdcValue = this.Throttle.OutputValue;
                            var brakeLastKnownAdcValue = this.Brake.OutputValue;
                            var clutchLastKnownAdcValue = this.Clutch.OutputValue;

                            while (DetectClutchPedalMotion(throttleLastKnownAdcValue,
                                brakeLastKnownAdcValue,
                                clutchLastKnownAdcValue) == false &&
                                CalibrationState == Enums.ECalibrationState.DetectClutchAxis)
                            {
                                Thread.Sleep(100);
                            }

                            if (DetectClutchPedalMotion(throttleLastKnownAdcValue,
                                brakeLastKnownAdcValue,
                                clutchLastKnownAdcValue) == true)
                            {
                                NextCalibrationStep();
                            }
                        })
                    { IsBackground = true };

                    t6.Start();

                    break;

                case Enums.ECalibrationState.DetermineMaxValueClutch:

                    // The clutch peak restarts from 0 on each entry and is sampled every 100 ms
                    // until the user moves on.
                    ClutchMaximumValue = 0;

                    Thread t7 = new Thread(
                        () =>
                        {
                            do
                            {
                                DetermineClutchMaximumValue(Clutch.OutputValue);
                                Thread.Sleep(100);
                            }

                            while (CalibrationState == Enums.ECalibrationState.DetermineMaxValueClutch);
                        })
                    { IsBackground = true };

                    t7.Start();

                    break;

                // Has no work of its own, so the state simply waits here until the next step is
                // requested.
                case Enums.ECalibrationState.SendCalibrationValuesToPedalController:
                    break;

                case Enums.ECalibrationState.Done:
                    // Only checked pedals are sent, each as max, min, a zero dead-zone minimum
                    // offset and then a save to EEPROM. A pedal switched on by a detect swap is
                    // included.
                    if (IsClutchCheckedForCalibration == true)
                    {
                        Clutch.SendUsbMessageMaxCalibrationValue(ClutchMaximumValue);
                        Clutch.SendUsbMessageMinCalibrationValue(_clutchMinimumValue);
                        Clutch.SendUsbMessageDeadzoneMinOffset(0);
                        Clutch.SendUsbMessageSaveSettingsToEeprom();
                    }

                    if (IsBrakeCheckedForCalibration == true)
                    {
                        Brake.SendUsbMessageMaxCalibrationValue(BrakeMaximumValue);
                        Brake.SendUsbMessageMinCalibrationValue(_brakeMinimumValue);
                        Brake.SendUsbMessageDeadzoneMinOffset(0);
                        Brake.SendUsbMessageSaveSettingsToEeprom();
                    }

                    if (IsThrottleCheckedForCalibration == true)
                    {
                        Throttle.SendUsbMessageMaxCalibrationValue(ThrottleMaximumValue);
                        Throttle.SendUsbMessageMinCalibrationValue(_throttleMinimumValue);
                        Throttle.SendUsbMessageDeadzoneMinOffset(0);
                        Throttle.SendUsbMessageSaveSettingsToEeprom();
                    }

                    // Stopping from Done takes the finishing branch: calibration mode goes off and
                    // the brake limits reset, after the values above have been sent.
                    StopCalibration();
                    break;

                case Enums.ECalibrationState.Aborted:
                    // Sends a fixed command, then has every pedal load its settings from EEPROM,
                    // whether or not it was selected.
                    this._usbDeviceController.SendCommand(0x11, 0);

                    Clutch.SendUsbMessageLoadSettingsFromEeprom();
                    Brake.SendUsbMessageLoadSettingsFromEeprom();
                    Throttle.SendUsbMessageLoadSettingsFromEeprom();

                    // The state is now Aborted, so StopCalibration switches calibration mode off
                    // and returns without coming back here.
                    StopCalibration();
                    break;

                default:
                    // A state value not handled above goes through StopCalibration, which sets
                    // Aborted and runs the abort path.
                    StopCalibration();
                    break;
            }
        }
        #endregion

        #region Throttle port detection

        /// <summary>
        /// Detects if the throttle pedal is attached to the right USB port.
        /// </summary>
        /// <param name="throttleLastKnownAdcValue">The throttle last known adc value.</param>
        /// <param name="brakeLastKnownAdcValue">The brake last known adc value.</param>
        /// <param name="clutchLastKnownAdcValue">The clutch last known adc value.</param>
        /// <returns>True, if the user is using the throttle. The check continues</returns>
        private bool DetectThrottlePedalMotion(int throttleLastKnownAdcValue, int brakeLastKnownAdcValue, int clutchLastKnownAdcValue)
        {
            // The throttle rising past the threshold means the layout is right and nothing is
            // changed. For example, a baseline of 1000 and a reading of 1150, which is above 1100,
            // returns true.
            if (this.Throttle.OutputValue > throttleLastKnownAdcValue + DetectionThreshold)
            {
                return true;
            }

            // If the brake moves while the throttle is asked for, the two pedals sit on each
            // other's ports. The objects exchange ports (brake 2, throttle 0), and each takes the
            // other's rest baseline as its minimum.
            if (this.Brake.OutputValue > brakeLastKnownAdcValue + DetectionThreshold)
            {
                Brake.SendUsbMessageSetControllerPort(2);
                Throttle.SendUsbMessageSetControllerPort(0);

                _throttleMinimumValue = brakeLastKnownAdcValue;
                _brakeMinimumValue = throttleLastKnownAdcValue;

                // Setting the flag does not re-enable this pedal's entries in _calibrationStates,
                // so its own detect and max steps stay skipped. Done still uploads it, using the
                // baseline written here as its maximum.
                if (IsBrakeCheckedForCalibration == false)
                {
                    BrakeMaximumValue = brakeLastKnownAdcValue;
                    IsBrakeCheckedForCalibration = true;
                }

                return true;
            }

            // The same exchange for the clutch: clutch takes port 2, throttle takes port 1, and
            // the rest baselines cross over as minimums.
            if (this.Clutch.OutputValue > clutchLastKnownAdcValue + DetectionThreshold)
            {
                Clutch.SendUsbMessageSetControllerPort(2);
                Throttle.SendUsbMessageSetControllerPort(1);

                _throttleMinimumValue = clutchLastKnownAdcValue;
                _clutchMinimumValue = throttleLastKnownAdcValue;

                if (IsClutchCheckedForCalibration == false)
                {
                    ClutchMaximumValue = clutchLastKnownAdcValue;
                    IsClutchCheckedForCalibration = true;
                }

                return true;
            }

            // No pedal has yet risen more than the threshold above its baseline.
            return false;
        }

        /// <summary>
        /// Determines the maximum adc value of the throttle pedal and saves it.
        /// </summary>
        /// <param name="adcValue">The throttle adc value.</param>
        private void DetermineThrottleMaximumValue(int adcValue)
        {
            // Running maximum. ThrottleMaximumValue is zeroed on entry to the max step, so the
            // first positive reading replaces it.
            if (adcValue > ThrottleMaximumValue)
            {
                ThrottleMaximumValue = adcValue;
            }
        }

        /// <summary>
        /// Determines the minimum adc value of the throttle pedal and saves it.
        /// </summary>
        /// <param name="adcValue">The throttle adc value.</param>
        private void DetermineThrottleMinimumValue(int adcValue)
        {
            // Running minimum, starting from the 4095 set by Initialization or from the lowest
            // value kept so far.
            if (adcValue < _throttleMinimumValue)
            {
                _throttleMinimumValue = adcValue;
            }
        }
        #endregion

        #region Brake port detection

        /// <summary>
        /// Detects if the brake pedal is attached to the right USB port.
        /// </summary>
        /// <param name="throttleLastKnownAdcValue">The throttle last known adc value.</param>
        /// <param name="brakeLastKnownAdcValue">The brake last known adc value.</param>
        /// <param name="clutchLastKnownAdcValue">The clutch last known adc value.</param>
        /// <returns>True, if the user is using the brake. The check continues</returns>
        private bool DetectBrakePedalMotion(int throttleLastKnownAdcValue, int brakeLastKnownAdcValue, int clutchLastKnownAdcValue)
        {
            // The throttle moving during the brake step means the two are swapped: throttle takes
            // port 0, brake takes port 2, and the minimums exchange baselines.
            if (Throttle.OutputValue > throttleLastKnownAdcValue + DetectionThreshold)
            {
                Throttle.SendUsbMessageSetControllerPort(0);
                Brake.SendUsbMessageSetControllerPort(2);

                _brakeMinimumValue = throttleLastKnownAdcValue;
                _throttleMinimumValue = brakeLastKnownAdcValue;

                if (IsThrottleCheckedForCalibration == false)
                {
                    ThrottleMaximumValue = throttleLastKnownAdcValue;
                    IsThrottleCheckedForCalibration = true;
                }

                return true;
            }

            if (Brake.OutputValue > brakeLastKnownAdcValue + DetectionThreshold)
            {
                return true;
            }

            // The clutch moving during the brake step: clutch takes port 0, brake takes port 1,
            // and their minimums exchange baselines.
            if (Clutch.OutputValue > clutchLastKnownAdcValue + DetectionThreshold)
            {
                Clutch.SendUsbMessageSetControllerPort(0);
                Brake.SendUsbMessageSetControllerPort(1);

                _brakeMinimumValue = clutchLastKnownAdcValue;
                _clutchMinimumValue = brakeLastKnownAdcValue;

                // As in the throttle step, the flag alone does not re-enable this pedal's skipped
                // steps, but Done will upload it.
                if (IsClutchCheckedForCalibration == false)
                {
                    ClutchMaximumValue = clutchLastKnownAdcValue;
                    IsClutchCheckedForCalibration = true;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines the maximum adc value of the brake pedal and saves it.
        /// </summary>
        /// <param name="adcValue">The brake adc value.</param>
        private void DetermineBrakeMaximumValue(int adcValue)
        {
            // The upper cap is the brake's RubberMaximumForce passed through
            // Converter.KiloGramToTwelveBit. The lower floor is 15 kg converted the same way.
            var rubberMaxForce = Converter.KiloGramToTwelveBit((double)this.Brake.RubberMaximumForce, 25);
            var minimumForceRelativeEightPercentBiteActionPoint = Converter.KiloGramToTwelveBit(15d, 25);

            // Suppose the conversions gave a floor of 600 and a cap of 3000. With the maximum at
            // 0, a reading of 400 sets it to 600, then 1500 raises it to 1500, 3200 sets it to
            // 3000, and a later 2000 leaves it at 3000. A reading exactly equal to the floor
            // matches no branch and changes nothing.
            if ((adcValue > minimumForceRelativeEightPercentBiteActionPoint) && (adcValue < rubberMaxForce))
            {
                if (adcValue > BrakeMaximumValue)
                {
                    BrakeMaximumValue = adcValue;
                }
            }
            else if (adcValue >= rubberMaxForce)
            {
                // At or above the cap, the maximum is set to the cap outright, without comparing
                // it to the current value.
                BrakeMaximumValue = (int)rubberMaxForce;
            }
            else if ((adcValue < minimumForceRelativeEightPercentBiteActionPoint) && (minimumForceRelativeEightPercentBiteActionPoint > BrakeMaximumValue))
            {
                BrakeMaximumValue = minimumForceRelativeEightPercentBiteActionPoint;
            }
        }

        /// <summary>
        /// Determines the minimum adc value of the brake pedal and saves it.
        /// </summary>
        /// <param name="adcValue">The brake adc value.</param>
        private void DetermineBrakeMinimumValue(int adcValue)
        {
            // Running minimum, fed only while the state is PedalsInRestPosition.
            if (adcValue < _brakeMinimumValue)
            {
                _brakeMinimumValue = adcValue;
            }
        }

        #endregion

        #region Clutch port detection

        /// <summary>
        /// Detects if the clutch pedal is attached to the right USB port.
        /// </summary>
        /// <param name="throttleLastKnownAdcValue">The throttle last known adc value.</param>
        /// <param name="brakeLastKnownAdcValue">The brake last known adc value.</param>
        /// <param name="clutchLastKnownAdcValue">The clutch last known adc value.</param>
        /// <returns>True, if the user is using the clutch. The check continues</returns>
        private bool DetectClutchPedalMotion(int throttleLastKnownAdcValue, int brakeLastKnownAdcValue, int clutchLastKnownAdcValue)
        {
            // The throttle moving during the clutch step: clutch takes port 2, throttle takes port
            // 1, and the rest baselines cross over as minimums.
            if (Throttle.OutputValue > throttleLastKnownAdcValue + DetectionThreshold)
            {
                Clutch.SendUsbMessageSetControllerPort(2);
                Throttle.SendUsbMessageSetControllerPort(1);

                _throttleMinimumValue = clutchLastKnownAdcValue;
                _clutchMinimumValue = throttleLastKnownAdcValue;

                if (IsThrottleCheckedForCalibration == false)
                {
                    ThrottleMaximumValue = throttleLastKnownAdcValue;
                    IsThrottleCheckedForCalibration = true;
                }

                return true;
            }

            // The brake moving during the clutch step: brake takes port 1, clutch takes port 0,
            // and their minimums exchange baselines.
            if (Brake.OutputValue > brakeLastKnownAdcValue + DetectionThreshold)
            {
                Brake.SendUsbMessageSetControllerPort(1);
                Clutch.SendUsbMessageSetControllerPort(0);

                _clutchMinimumValue = brakeLastKnownAdcValue;
                _brakeMinimumValue = clutchLastKnownAdcValue;

                if (IsBrakeCheckedForCalibration == false)
                {
                    BrakeMaximumValue = brakeLastKnownAdcValue;
                    IsBrakeCheckedForCalibration = true;
                }

                return true;
            }

            // The clutch itself moved, so the layout is right and nothing is changed.
            if (Clutch.OutputValue > clutchLastKnownAdcValue + DetectionThreshold)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines the maximum adc value of the clutch pedal and saves it.
        /// </summary>
        /// <param name="adcValue">The clutch adc value.</param>
        private void DetermineClutchMaximumValue(int adcValue)
        {
            // Running maximum. ClutchMaximumValue is zeroed on entry to the max step.
            if (adcValue > ClutchMaximumValue)
            {
                ClutchMaximumValue = adcValue;
            }
        }

        /// <summary>
        /// Determines the minimum adc value of the clutch pedal and saves it.
        /// </summary>
        /// <param name="adcValue">The clutch adc value.</param>
        private void DetermineClutchMinimumValue(int adcValue)
        {
            // Running minimum, fed only while the state is PedalsInRestPosition.
            if (adcValue < _clutchMinimumValue)
            {
                _clutchMinimumValue = adcValue;
            }
        }

        #endregion
    }
}
