/*
 * Drives the WPF calibration screen for the Racecenter pedals, sitting between a Calibration model
 * and the view. The model reports state changes through subscriptions, and each change becomes
 * per-pedal images, instruction text and button states; the Start, Next, Previous and ADC commands
 * are forwarded to the model. The model does not push live pedal readings. A 30 ms timer polls the
 * getters, compares each with the value it last announced, and raises PropertyChanged only for
 * values that changed. The IsCalibrating flag switches every reading between raw 12-bit values or
 * kilograms and percentages, and device status changes can end the calibration display or lay a
 * firmware warning over it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using LibEvremex;
using LibEvremex.Enum;
using LibEvremex.Framework;
using LibEvremex.Sim_Pedals_Racecenter;
using SmartControl.Controller_Racecenter.Models;
using SmartControl.Controller_Racecenter.Models.Enums;
using SmartControl.ViewModels;
using SmartControl.ViewModels.Enum;
using SmartControl.ViewModels.Framework;
using Brush = System.Windows.Media.Brush;
using Timer = System.Timers.Timer;

namespace SmartControl.Controller_Racecenter.ViewModels
{
    /// <summary>
    /// IsControlsEnabled, Content, EnableWindowBlur and DisableWindowsBlur are not declared here;
    /// they come from the warning-layer base, and HandleDeviceStatusChanged uses them to lock the
    /// screen or show a dialog over it.
    /// </summary>
    public class CalibrationViewModel : WarningDialogWindowLayerViewModel
    {
        #region private variables

        /// <summary>
        /// Model holding the calibration state and the live pedal readings; every getter below
        /// reads through it.
        /// </summary>
        private Calibration _calibration;
        private SimPedalsRacecenterController _simPedalsRacecenterController;
        /// <summary>
        /// Image paths shown beside each pedal: the pressed image, the released image and a blank
        /// one. Each pedal's status starts out blank.
        /// </summary>
        private const string IMAGE_MAX_LOCATION = "/Controller Sprint Pedal/Views/Images/Pedal Max.png";
        private const string IMAGE_MIN_LOCATION = "/Controller Sprint Pedal/Views/Images/Pedal Release.png";
        private const string IMAGE_BLANK_LOCATION = "/Controller Sprint Pedal/Views/Images/Empty.png";
        private string _clutchCalibrationImageStatus = IMAGE_BLANK_LOCATION;
        private string _brakeCalibrationImageStatus = IMAGE_BLANK_LOCATION;
        private string _throttleCalibrationImageStatus = IMAGE_BLANK_LOCATION;
        /// <summary>
        /// Instruction texts for the clutch, brake and throttle steps. Each text is shown in both
        /// the detect state and the determine-maximum state of the same pedal.
        /// </summary>
        private const string STEP1 = "Press the Clutch pedal all the way down.";
        private const string STEP3 = "Press the Brake pedal with desired maximum force.";
        private const string STEP5 = "Press the Throttle pedal all the way down.";
        private string _calibrationInstructions;
        private bool _isCalibrating;
        private string _calibrationButtonText;
        /// <summary>
        /// Labels for the single toggle button: Start while idle, Cancel once the model reports a
        /// running state.
        /// </summary>
        private const string CALIBRATION_BUTTON_START = "Start calibration";
        private const string CALIBRATION_BUTTON_CANCEL = "Cancel calibration";
        private string _nextSaveButtonText;
        private bool _isPreviousButtonEnabled;
        private bool _isNextButtonEnabled;
        /// <summary>
        /// Polling timer whose Elapsed handler, OnTimedEvent, refreshes the live readings.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// Upper bound of the scale outside calibration, when readings are shown as percentages.
        /// </summary>
        private const int MAX_PERCENTAGE_VALUE = 100;
        /// <summary>
        /// Values last announced by OnTimedEvent, one per polled property; a property is raised
        /// again only when its getter returns something different. The string and brush caches
        /// start out null, so the first tick raises them even when the reading is zero.
        /// </summary>
        private int _oldThrottle;
        private string _oldThrottleStringValue;
        private int _oldThrottleMaximumValue;
        private int _oldClutch;
        private string _oldClutchStringValue;
        private int _oldClutchMaximumValue;
        private double _oldMaximumBrakeForceInKilogram;
        private double _oldMaximumSafeBrakeForceInKilogram;
        private string _oldBrakeOutputStringValue;
        private System.Windows.Media.Brush _oldBarColor;
        /// <summary>
        /// Shared green brush that BarColor returns outside calibration. Because it is one static
        /// instance, the reference comparison in OnTimedEvent stays quiet while nothing changes.
        /// </summary>
        private static readonly Brush _defaultBarColor = CreateDefaultBarColor();
        private double _oldBrakeOutputValueInKilogram;
        private int _oldBrakeMaximumValueInKilogram;
        private bool _oldIsCalibrating;
        private int _oldMaximumValue;
        private bool _isPedalSelectable;
        /// <summary>
        /// Opacity for a pedal entry: full when the pedal is checked for calibration, 0.42 when it
        /// is not.
        /// </summary>
        private const double OPACITY_DEFAULT = 1.00;
        private const double OPACITY_REDUCED = 0.42;

        #endregion

        /// <summary>
        /// Sets the initial button text and opacities, subscribes to the model and the device,
        /// syncs once with the current device status, then starts polling. The timer is enabled
        /// last, after every field its handler reads has been set.
        /// </summary>
        public CalibrationViewModel(SimPedalsRacecenterController simPedalsRacecenterController)
        {
            _calibration = new Calibration(simPedalsRacecenterController);
            _simPedalsRacecenterController = simPedalsRacecenterController;
            // Goes through the property so that the view is notified of the starting value.
            IsCalibrating = false;
            CalibrationButtonText = CALIBRATION_BUTTON_START;
            ClutchOpacity = OPACITY_DEFAULT;
            BrakeOpacity = OPACITY_DEFAULT;
            ThrottleOpacity = OPACITY_DEFAULT;
            NextSaveButtonText = "Next step";

            //attach function to events
            _calibration.CalibrationStatusChanged.Subscribe(OnCalibrationSstatusChanged);
            // Each checked-state event runs a handler that raises the matching checkbox property
            // again and sets that pedal's opacity.
            _calibration.IsClutchCheckedForCalibrationStatusChanged.Subscribe(
                HandleIsClutchCheckedForCalibrationStatusChanged);
            _calibration.IsBrakeCheckedForCalibrationStatusChanged.Subscribe(
                HandleIsBrakeCheckedForCalibrationStatusChanged);
            _calibration.IsThrottleCheckedForCalibrationStatusChanged.Subscribe(
                HandleIsThrottleCheckedForCalibrationStatusChanged);
            // The handler reads the status from the controller itself, so the event's value is
            // ignored.
            _simPedalsRacecenterController.DeviceStatusChanged.Subscribe(
                value => { HandleDeviceStatusChanged(); });
            // Applies the status the controller has now, without waiting for a change event.
            HandleDeviceStatusChanged();

            _timer = new Timer();

            // Specify what you want to happen when the Elapsed event is raised.
            _timer.Elapsed += OnTimedEvent;
            // Polls every 30 ms, about 33 times a second; setting Enabled to true starts the
            // timer.
            _timer.Interval = 30;
            _timer.Enabled = true;
            _simPedalsRacecenterController = simPedalsRacecenterController;
        }
        
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread when no synchronizing object
        /// is set, so these notifications are raised off the UI thread. Each block compares a
        /// getter with its cache, updates the cache and raises the property by its string name,
        /// which must match the property name exactly. Toggling IsCalibrating changes several
        /// getters at once, and the next tick raises all of them.
        /// </summary>
        protected void OnTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            // Raise propertychaned for updating data
            if (Throttle != _oldThrottle)
            {
                _oldThrottle = Throttle;
                RaisePropertyChangedEvent("Throttle");
            }

            if (ThrottleStringValue != _oldThrottleStringValue)
            {
                _oldThrottleStringValue = ThrottleStringValue;
                RaisePropertyChangedEvent("ThrottleStringValue");
            }

            if (ThrottleMaximumValue != _oldThrottleMaximumValue)
            {
                _oldThrottleMaximumValue = ThrottleMaximumValue;
                RaisePropertyChangedEvent("ThrottleMaximumValue");
            }
            // While the model is in DetectThrottleAxis, the clutch reading and its text are not
            // refreshed, so they keep their last announced values. The clutch maximum below is
            // still polled.
            if (_calibration.CalibrationState != ECalibrationState.DetectThrottleAxis)
            {
                if (Clutch != _oldClutch)
                {
                    _oldClutch = Clutch;
                    RaisePropertyChangedEvent("Clutch");
                }

                if (ClutchStringValue != _oldClutchStringValue)
                {
                    _oldClutchStringValue = ClutchStringValue;
                    RaisePropertyChangedEvent("ClutchStringValue");
                }
            }

            if (ClutchMaximumValue != _oldClutchMaximumValue)
            {
                _oldClutchMaximumValue = ClutchMaximumValue;
                RaisePropertyChangedEvent("ClutchMaximumValue");
            }

            if (MaximumBrakeForceInKilogram != _oldMaximumBrakeForceInKilogram)
            {
                _oldMaximumBrakeForceInKilogram = MaximumBrakeForceInKilogram;
                RaisePropertyChangedEvent("MaximumBrakeForceInKilogram");
            }

            if (MaximumSafeBrakeForceInKilogram != _oldMaximumSafeBrakeForceInKilogram)
            {
                _oldMaximumSafeBrakeForceInKilogram = MaximumSafeBrakeForceInKilogram;
                RaisePropertyChangedEvent("MaximumSafeBrakeForceInKilogram");
            }

            if (BrakeOutputStringValue != _oldBrakeOutputStringValue)
            {
                _oldBrakeOutputStringValue = BrakeOutputStringValue;
                RaisePropertyChangedEvent("BrakeOutputStringValue");
            }

            // Reference comparison. Switching calibration on or off swaps between the purple brush
            // and the shared green one, which raises BarColor once per switch.
            if (BarColor != _oldBarColor)
            {
                _oldBarColor = BarColor;
                RaisePropertyChangedEvent("BarColor");
            }

            if (BrakeOutputValueInKilogram != _oldBrakeOutputValueInKilogram)
            {
                _oldBrakeOutputValueInKilogram = BrakeOutputValueInKilogram;
                RaisePropertyChangedEvent("BrakeOutputValueInKilogram");
            }

            if (BrakeMaximumValueInKilogram != _oldBrakeMaximumValueInKilogram)
            {
                _oldBrakeMaximumValueInKilogram = BrakeMaximumValueInKilogram;
                RaisePropertyChangedEvent("BrakeMaximumValueInKilogram");
            }

            // The IsCalibrating setter already raises this event; the block raises it once more on
            // the first tick after a change.
            if (IsCalibrating != _oldIsCalibrating)
            {
                _oldIsCalibrating = IsCalibrating;
                RaisePropertyChangedEvent("IsCalibrating");
            }

            if (MaximumValue != _oldMaximumValue)
            {
                _oldMaximumValue = MaximumValue;
                RaisePropertyChangedEvent("MaximumValue");
            }
        }


        /// <summary>
        /// Always false; nothing in this class changes it.
        /// </summary>
        public bool IsDebugEnabled => false;

        #region Properties

        /// <summary>
        /// Upper bound of the brake force scale: 163.8 while calibrating, 100 otherwise. The empty
        /// setter accepts writes and discards them, so the value depends only on IsCalibrating; the
        /// other empty setters below behave the same way.
        /// </summary>
        public double MaximumBrakeForceInKilogram
        {
            get
            {
                if (IsCalibrating)
                {
                    return 163.8;
                }

                return 100;
            }
            set { }
        }

        /// <summary>
        /// 163 minus the brake's RubberMaximumForce, read live from the model; a rubber maximum of
        /// 40 gives 123. The result is not clamped, so a rubber maximum above 163 gives a negative
        /// value.
        /// </summary>
        public double MaximumSafeBrakeForceInKilogram
        {
            get
            {
                return 163 - _calibration.Brake.RubberMaximumForce;
            }
            set { }
        }

        /// <summary>
        /// Label of the next button, which reads "Save calibration" only in the
        /// SendCalibrationValuesToPedalController state.
        /// </summary>
        public string NextSaveButtonText
        {
            get => _nextSaveButtonText;
            set
            {
                _nextSaveButtonText = value;
                RaisePropertyChangedEvent(nameof(NextSaveButtonText));
            }
        }

        public string CalibrationButtonText
        {
            get { return _calibrationButtonText; }
            private set
            {
                _calibrationButtonText = value;
                RaisePropertyChangedEvent(nameof(CalibrationButtonText));
            }
        }

        public bool IsPreviousButtonEnabled
        {
            get { return _isPreviousButtonEnabled; }
            private set
            {
                _isPreviousButtonEnabled = value;
                RaisePropertyChangedEvent(nameof(IsPreviousButtonEnabled));
            }
        }

        public bool IsNextButtonEnabled
        {
            get { return _isNextButtonEnabled; }
            private set
            {
                _isNextButtonEnabled = value;
                RaisePropertyChangedEvent(nameof(IsNextButtonEnabled));
            }
        }

        /// <summary>
        /// Switches the display mode of the whole screen: the reading getters, the bar colour and
        /// the scale maxima all branch on it. Only StartCalibration sets it to true, and
        /// StopCalibration sets it to false.
        /// </summary>
        public bool IsCalibrating
        {
            get { return _isCalibrating; }
            private set
            {
                _isCalibrating = value;
                RaisePropertyChangedEvent(nameof(IsCalibrating));
            }
        }

        /// <summary>
        /// Image path for each pedal. OnCalibrationSstatusChanged chooses it per state, and
        /// StopCalibration resets it to blank.
        /// </summary>
        public string ClutchCalibrationImageStatus
        {
            get { return _clutchCalibrationImageStatus; }
            private set
            {
                _clutchCalibrationImageStatus = value;
                RaisePropertyChangedEvent("ClutchCalibrationImageStatus");
            }
        }

        public string BrakeCalibrationImageStatus
        {
            get { return _brakeCalibrationImageStatus; }
            private set
            {
                _brakeCalibrationImageStatus = value;
                RaisePropertyChangedEvent("BrakeCalibrationImageStatus");
            }
        }

        public string ThrottleCalibrationImageStatus
        {
            get { return _throttleCalibrationImageStatus; }
            private set
            {
                _throttleCalibrationImageStatus = value;
                RaisePropertyChangedEvent("ThrottleCalibrationImageStatus");
            }
        }

        public string CalibrationInstructions
        {
            get { return _calibrationInstructions; }
            private set
            {
                _calibrationInstructions = value;
                RaisePropertyChangedEvent("CalibrationInstructions");
            }
        }


        /// <summary>
        /// Shared scale maximum: 4095, the largest unsigned 12-bit value, which matches the raw
        /// readings shown while calibrating; 100 for percentages otherwise.
        /// </summary>
        public int MaximumValue
        {
            get
            {
                if (IsCalibrating)
                {
                    return 4095;
                }

                return MAX_PERCENTAGE_VALUE;
            }
        }

        /// <summary>
        /// Raw 12-bit throttle output while calibrating, converted to a percentage otherwise.
        /// ThrottleStringValue formats the same reading.
        /// </summary>
        public int Throttle
        {
            get
            {
                if (IsCalibrating)
                {
                    return _calibration.Throttle.OutputValue;
                }

                return Converter.TwelveBitToPercentage(_calibration.Throttle.OutputValue);
            }
            set { }
        }

        /// <summary>
        /// The same reading as text: a plain number such as 2048 while calibrating, or the
        /// converted percentage followed by "%" otherwise.
        /// </summary>
        public string ThrottleStringValue
        {
            get
            {
                if (IsCalibrating)
                {
                    return _calibration.Throttle.OutputValue.ToString();
                }

                return string.Concat(Converter.TwelveBitToPercentage(_calibration.Throttle.OutputValue)
                    .ToString(), "%");
            }
            set { }
        }

        /// <summary>
        /// Passes the model's throttle maximum through unchanged; it does not depend on the mode.
        /// </summary>
        public int ThrottleMaximumValue
        {
            get { return _calibration.ThrottleMaximumValue; }
            set { }
        }

        /// <summary>
        /// Purple while calibrating, the shared green brush otherwise.
        /// </summary>
        public Brush BarColor
        {
            get
            {
                if (IsCalibrating)
                {
                    return Brushes.Purple;
                }

                return _defaultBarColor;
            }
        }

        /// <summary>
        /// Parses the hex colour once and freezes the brush. A frozen WPF brush is read-only and
        /// can be used from any thread, and the timer thread reads BarColor.
        /// </summary>
        private static Brush CreateDefaultBarColor()
        {
            var brush = (SolidColorBrush)(new BrushConverter().ConvertFrom("#06b025"));
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// Kilograms while calibrating, using the converter with 25 as its second argument; a
        /// percentage otherwise. The unit of this number therefore changes with the mode.
        /// </summary>
        public double BrakeOutputValueInKilogram
        {
            get
            {
                if (IsCalibrating)
                {
                    return Converter.TwelveBitToKiloGram(_calibration.Brake.OutputValue, 25);
                }

                return Converter.TwelveBitToPercentage(_calibration.Brake.OutputValue);
            }
            set { }
        }

        /// <summary>
        /// Kilogram text uses the N0 format, so 57.4 reads as "57 kg"; outside calibration it is
        /// the percentage with "%".
        /// </summary>
        public string BrakeOutputStringValue
        {
            get
            {
                if (IsCalibrating)
                {
                    return string.Concat(Converter.TwelveBitToKiloGram(_calibration.Brake.OutputValue, 25).ToString("N0"),
                        " kg");
                }

                return string.Concat(Converter.TwelveBitToPercentage(_calibration.Brake.OutputValue).ToString(), "%");
            }
            set { }
        }

        /// <summary>
        /// Brake scale maximum: the model's brake maximum converted to kilograms and rounded with
        /// Math.Round, which rounds halves to even, so 62.5 gives 62 and 63.5 gives 64. Outside
        /// calibration it is 100.
        /// </summary>
        public int BrakeMaximumValueInKilogram
        {
            get
            {
                if (IsCalibrating)
                {
                    return (int) Math.Round(Converter.TwelveBitToKiloGram(_calibration.BrakeMaximumValue, 25));
                }

                return MAX_PERCENTAGE_VALUE;
            }
            set { }
        }

        /// <summary>
        /// Mirrors Throttle for the clutch: raw while calibrating, a percentage otherwise.
        /// </summary>
        public int Clutch
        {
            get
            {
                if (IsCalibrating)
                {
                    return _calibration.Clutch.OutputValue;
                }

                return Converter.TwelveBitToPercentage(_calibration.Clutch.OutputValue);
            }
            set { }
        }

        /// <summary>
        /// Clutch reading as text, formatted the same way as ThrottleStringValue.
        /// </summary>
        public string ClutchStringValue
        {
            get
            {
                if (IsCalibrating)
                {
                    return _calibration.Clutch.OutputValue.ToString();
                }

                return string.Concat(Converter.TwelveBitToPercentage(_calibration.Clutch.OutputValue)
                    .ToString(), "%");
            }
            set { }
        }

        /// <summary>
        /// Passes the model's clutch maximum through unchanged.
        /// </summary>
        public int ClutchMaximumValue
        {
            get { return _calibration.ClutchMaximumValue; }
            set { }
        }

        /// <summary>
        /// Set to true only in the SelectPedalsToCalibrate state; the other handled states set it
        /// false except Done. StopCalibration leaves it as it is.
        /// </summary>
        public bool IsPedalSelectable
        {
            get { return _isPedalSelectable; }
            private set
            {
                _isPedalSelectable = value;
                RaisePropertyChangedEvent("IsPedalSelectable");
            }
        }

        /// <summary>
        /// Writes go straight to the model. The clutch opacity is updated only by the model's
        /// checked-state handler, not here; the brake and throttle properties below work the same
        /// way.
        /// </summary>
        public bool IsClutchCheckedForCalibration
        {
            get => _calibration.IsClutchCheckedForCalibration;
            set
            {
                _calibration.IsClutchCheckedForCalibration = value;
                RaisePropertyChangedEvent(nameof(IsClutchCheckedForCalibration));
            }
        }

        public bool IsBrakeCheckedForCalibration
        {
            get => _calibration.IsBrakeCheckedForCalibration;
            set
            {
                _calibration.IsBrakeCheckedForCalibration = value;
                RaisePropertyChangedEvent(nameof(IsBrakeCheckedForCalibration));
            }
        }

        public bool IsThrottleCheckedForCalibration
        {
            get => _calibration.IsThrottleCheckedForCalibration;
            set
            {
                _calibration.IsThrottleCheckedForCalibration = value;
                RaisePropertyChangedEvent(nameof(IsThrottleCheckedForCalibration));
            }
        }

        #endregion

        #region DelegateCommands

        /// <summary>
        /// Each read builds a new DelegateCommand around the method; the commands hold no state of
        /// their own.
        /// </summary>
        public ICommand HandleStartCalibrationCommand =>
            new DelegateCommand(StartCalibration);

        public ICommand HandleNextCommand =>
            new DelegateCommand(NextCalibrationStep);

        public ICommand HandlePreviousCommand =>
            new DelegateCommand(PreviousCalibrationStep);

        /// <summary>
        /// Forwards to the model's ADC calibration, independent of the IsCalibrating toggle.
        /// </summary>
        public ICommand HandleStartAdcCalibrationCommand =>
            new DelegateCommand(StartAdcCalibration);
        #endregion

        #region eventHandlers

        /// <summary>
        /// Maps the model's current state onto the screen: per-pedal images, instruction text, the
        /// toggle label, pedal selection, and whether Previous and Next can be used. The argument
        /// is ignored because the state is read from the model. States that are not listed change
        /// nothing.
        /// </summary>
        private void OnCalibrationSstatusChanged(object o)
        {
            switch (_calibration.CalibrationState)
            {
                
                case ECalibrationState.SelectPedalsToCalibrate:
                    ClutchCalibrationImageStatus = IMAGE_BLANK_LOCATION;
                    BrakeCalibrationImageStatus = IMAGE_BLANK_LOCATION;
                    ThrottleCalibrationImageStatus = IMAGE_BLANK_LOCATION;
                    CalibrationButtonText = CALIBRATION_BUTTON_CANCEL;
                    CalibrationInstructions = "Select the pedals for calibration.";
                    IsPedalSelectable = true;
                    IsPreviousButtonEnabled = false;
                    NextSaveButtonText = "Next step";
                    IsNextButtonEnabled = true;
                    break;

                // Initialization shows no instruction and disables Next. The Detect states below
                // also disable Next, and their determine-maximum states enable it again.
                case ECalibrationState.Initialization:
                    ClutchCalibrationImageStatus = IMAGE_BLANK_LOCATION;
                    BrakeCalibrationImageStatus = IMAGE_BLANK_LOCATION;
                    ThrottleCalibrationImageStatus = IMAGE_BLANK_LOCATION;
                    CalibrationButtonText = CALIBRATION_BUTTON_CANCEL;
                    CalibrationInstructions = string.Empty;
                    IsPedalSelectable = false;
                    IsPreviousButtonEnabled = true;
                    NextSaveButtonText = "Next step";
                    IsNextButtonEnabled = false;
                    break;

                case ECalibrationState.PedalsInRestPosition:
                    ClutchCalibrationImageStatus = IMAGE_MIN_LOCATION;
                    BrakeCalibrationImageStatus = IMAGE_MIN_LOCATION;
                    ThrottleCalibrationImageStatus = IMAGE_MIN_LOCATION;
                    CalibrationButtonText = CALIBRATION_BUTTON_CANCEL;
                    CalibrationInstructions = "Make sure that all pedals are in their rest position.";
                    IsPedalSelectable = false;
                    IsPreviousButtonEnabled = true;
                    NextSaveButtonText = "Next step";
                    IsNextButtonEnabled = true;
                    break;

                // The Detect and determine-maximum states do not set the toggle label, so it keeps
                // the text set by an earlier state.
                case ECalibrationState.DetectThrottleAxis:
                    ClutchCalibrationImageStatus = IMAGE_BLANK_LOCATION;
                    BrakeCalibrationImageStatus = IMAGE_BLANK_LOCATION;
                    ThrottleCalibrationImageStatus = IMAGE_MAX_LOCATION;
                    CalibrationInstructions = STEP5;
                    IsPedalSelectable = false;
                    IsPreviousButtonEnabled = true;
                    NextSaveButtonText = "Next step";
                    IsNextButtonEnabled = false;
                    break;

                case ECalibrationState.DetermineMaxValueThrottle:
                    ClutchCalibrationImageStatus = IMAGE_BLANK_LOCATION;
                    BrakeCalibrationImageStatus = IMAGE_BLANK_LOCATION;
                    ThrottleCalibrationImageStatus = IMAGE_MAX_LOCATION;
                    CalibrationInstructions = STEP5;
                    IsPedalSelectable = false;
                    IsPreviousButtonEnabled = true;
                    NextSaveButtonText = "Next step";
                    IsNextButtonEnabled = true;
                    break;

                case ECalibrationState.DetectBrakeAxis:
                    ClutchCalibrationImageStatus = IMAGE_BLANK_LOCATION;
                    BrakeCalibrationImageStatus = IMAGE_MAX_LOCATION;
                    ThrottleCalibrationImageStatus = IMAGE_BLANK_LOCATION;
                    CalibrationInstructions = STEP3;
                    IsPedalSelectable = false;
                    IsPreviousButtonEnabled = true;
                    NextSaveButtonText = "Next step";
                    IsNextButtonEnabled = false;
                    break;

                // This state, DetermineMaxValueClutch and SendCalibrationValuesToPedalController
                // leave IsPreviousButtonEnabled alone, so Previous keeps whatever the step before
                // set.
                case ECalibrationState.DetermineMaxValueBrake:
                    ClutchCalibrationImageStatus = IMAGE_BLANK_LOCATION;
                    BrakeCalibrationImageStatus = IMAGE_MAX_LOCATION;
                    ThrottleCalibrationImageStatus = IMAGE_BLANK_LOCATION;
                    CalibrationInstructions = STEP3;
                    IsPedalSelectable = false;
                    NextSaveButtonText = "Next step";
                    IsNextButtonEnabled = true;
                    break;

                case ECalibrationState.DetectClutchAxis:
                    ClutchCalibrationImageStatus = IMAGE_MAX_LOCATION;
                    BrakeCalibrationImageStatus = IMAGE_BLANK_LOCATION;
                    ThrottleCalibrationImageStatus = IMAGE_BLANK_LOCATION;
                    CalibrationInstructions = STEP1;
                    IsPedalSelectable = false;
                    IsPreviousButtonEnabled = true;
                    NextSaveButtonText = "Next step";
                    IsNextButtonEnabled = false;
                    break;

                case ECalibrationState.DetermineMaxValueClutch:
                    ClutchCalibrationImageStatus = IMAGE_MAX_LOCATION;
                    BrakeCalibrationImageStatus = IMAGE_BLANK_LOCATION;
                    ThrottleCalibrationImageStatus = IMAGE_BLANK_LOCATION;
                    CalibrationInstructions = STEP1;
                    IsPedalSelectable = false;
                    NextSaveButtonText = "Next step";
                    IsNextButtonEnabled = true;
                    break;

                // Last step before Done; the next button becomes "Save calibration".
                case ECalibrationState.SendCalibrationValuesToPedalController:
                    ClutchCalibrationImageStatus = IMAGE_BLANK_LOCATION;
                    BrakeCalibrationImageStatus = IMAGE_BLANK_LOCATION;
                    ThrottleCalibrationImageStatus = IMAGE_BLANK_LOCATION;
                    CalibrationInstructions = "Press save to store the new calibration settings on the pedal controller.";
                    IsPedalSelectable = false;
                    NextSaveButtonText = "Save calibration";
                    IsNextButtonEnabled = true;
                    break;

                // Restores the next label and runs the view reset, which sees Done and shows
                // "Calibration completed." The model is not told to stop here.
                case ECalibrationState.Done:
                    NextSaveButtonText = "Next step";
                    StopCalibration();
                    break;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Start calibration
        /// </summary>
        private void StartCalibration()
        {
            // Acts as a toggle: the first press starts calibration and the next press cancels it.
            // IsCalibrating is set before the model starts, so the readings switch to raw and
            // kilogram units from the beginning.
            if (!IsCalibrating)
            {
                IsCalibrating = true;
                _calibration.StartCalibration();
            }
            else
            {
                // The view reset runs before the model is stopped. Its Done check therefore sees
                // the state as it was when Cancel was pressed, and reports "Calibration aborted."
                // unless the model had already reached Done.
                StopCalibration();
                _calibration.StopCalibration();
            }
        }

        /// <summary>
        /// Stop calibration
        /// </summary>
        private void StopCalibration()
        {
            // Resets only this view model. A caller that also needs the model stopped calls
            // _calibration.StopCalibration itself, as StartCalibration does. Opacities and pedal
            // selection are left unchanged.
            IsCalibrating = false;
            CalibrationButtonText = CALIBRATION_BUTTON_START;
            ClutchCalibrationImageStatus = IMAGE_BLANK_LOCATION;
            BrakeCalibrationImageStatus = IMAGE_BLANK_LOCATION;
            ThrottleCalibrationImageStatus = IMAGE_BLANK_LOCATION;
            // The message depends on the model state at the moment of the call.
            if (_calibration.CalibrationState == ECalibrationState.Done)
            {
                CalibrationInstructions = "Calibration completed.";
            }
            else
            {
                CalibrationInstructions = "Calibration aborted.";
            }

            IsPreviousButtonEnabled = false;
            IsNextButtonEnabled = false;
        }

        /// <summary>
        /// Go to the next calibration step
        /// </summary>
        private void NextCalibrationStep()
        {
            // Moving forward is up to the model; the screen updates when the model raises its
            // state event.
            _calibration.NextCalibrationStep();
        }

        /// <summary>
        /// Go to the previous calibration step
        /// </summary>
        private void PreviousCalibrationStep()
        {
            // Like the next step, the screen changes only through the model's state event.
            _calibration.PreviousCalibrationStep();
        }

        private void StartAdcCalibration()
        {
            _calibration.StartAdcCalibration();
        }

        /// <summary>
        /// Applies the controller's status to the screen. Normal enables the controls. Disconnected
        /// and Detected disable them, and an unsupported firmware also shows a warning dialog over
        /// a blurred window. In those three cases a running calibration display is ended, but the
        /// model is not stopped here. Any other status changes nothing.
        /// </summary>
        private void HandleDeviceStatusChanged()
        {
            switch (_simPedalsRacecenterController.DeviceStatus)
            {
                case ESimDeviceStatus.Normal:
                    IsControlsEnabled = true;
                    DisableWindowsBlur();
                    // Clearing Content removes any warning overlay shown earlier.
                    Content = null;
                    break;

                case ESimDeviceStatus.Disconnected:
                case ESimDeviceStatus.Detected:
                    IsControlsEnabled = false;
                    DisableWindowsBlur();
                    Content = null;
                    if (IsCalibrating) { StopCalibration(); }
                    break;

                case ESimDeviceStatus.UnsupportedFirmwareDetected:
                    IsControlsEnabled = false;
                    // The dialog is set as Content before the blur is turned on.
                    Content = new WarningDialogViewModel(EWarningDialogType.UnsupportedFirmware,
                        SimPedalsRacecenterController.DEVICE_NAME);
                    EnableWindowBlur();
                    if (IsCalibrating) { StopCalibration(); }
                    break;
            }
        }
        #endregion

        #region

        /// <summary>
        /// Plain auto-properties without notification; the checked-state handlers set them and
        /// raise the change themselves.
        /// </summary>
        public double ClutchOpacity { get; set; }
        public double BrakeOpacity { get; set; }
        public double ThrottleOpacity { get; set; }
        #endregion

        #region EventHandlers

        /// <summary>
        /// Runs when the model's clutch checked state changes. It refreshes the checkbox binding,
        /// then dims the clutch entry to 0.42 when unchecked or restores 1.0 when checked.
        /// </summary>
        private void HandleIsClutchCheckedForCalibrationStatusChanged(bool isChecked)
        {
            RaisePropertyChangedEvent(nameof(IsClutchCheckedForCalibration));
            ClutchOpacity = isChecked ? OPACITY_DEFAULT : OPACITY_REDUCED;
            RaisePropertyChangedEvent(nameof(ClutchOpacity));
        }

        /// <summary>
        /// Same as the clutch handler, for the brake.
        /// </summary>
        private void HandleIsBrakeCheckedForCalibrationStatusChanged(bool isChecked)
        {
            RaisePropertyChangedEvent(nameof(IsBrakeCheckedForCalibration));
            BrakeOpacity = isChecked ? OPACITY_DEFAULT : OPACITY_REDUCED;
            RaisePropertyChangedEvent(nameof(BrakeOpacity));
        }

        /// <summary>
        /// Same as the clutch handler, for the throttle.
        /// </summary>
        private void HandleIsThrottleCheckedForCalibrationStatusChanged(bool isChecked)
        {
            RaisePropertyChangedEvent(nameof(IsThrottleCheckedForCalibration));
            ThrottleOpacity = isChecked ? OPACITY_DEFAULT : OPACITY_REDUCED;
            RaisePropertyChangedEvent(nameof(ThrottleOpacity));
        }
      
        #endregion
    }
}
