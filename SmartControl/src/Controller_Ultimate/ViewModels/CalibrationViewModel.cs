/*
 * Runs the pedal calibration screen for three pedals (clutch, brake and throttle) on top of a
 * Calibration object built from the controller, and turns its state into bindable text, images,
 * button states and bar values. Each calibration state-change event goes through one switch that
 * sets the instructions, the pedal images and the Previous and Next buttons for that state. A 30
 * ms timer polls the computed pedal properties and raises property-changed only for those that
 * differ from a cached copy, because those values are read from the calibration and have no change
 * events here. While IsCalibrating is true, the values are raw readings on a 0–4095 scale, with
 * brake values in kilograms. Otherwise they are percentages. Device status events turn the
 * controls on or off, can show a firmware warning dialog, and end a running calibration in the
 * view.
 */
using LibEvremex;
using LibEvremex.Enum;
using LibEvremex.Framework;
using LibEvremex.Properties;
using LibEvremex.Sim_Pedals_Ultimate;
using SmartControl.Controller_Ultimate.Models;
using SmartControl.Controller_Ultimate.Models.Enums;
using SmartControl.ViewModels;
using SmartControl.ViewModels.Enum;
using SmartControl.ViewModels.Framework;
using System;
using System.Windows.Input;
using System.Windows.Media;

namespace SmartControl.Controller_Ultimate.ViewModels
{
    /// <summary>
    /// ViewModel for the calibration screen.
    /// </summary>
    public class CalibrationViewModel : WarningDialogWindowLayerViewModel
    {
        /// <summary>
        /// Holds the step state machine and the live pedal readings. Every pedal value, maximum and
        /// checkbox property below reads from it, and every command forwards to it.
        /// </summary>
        private Calibration _calibration;

        /// <summary>
        /// Read in HandleDeviceStatusChanged to pick the overlay and control state. It is assigned
        /// in the constructor before the first status check, which depends on it.
        /// </summary>
        private SimPedalsUltimateController _simPedalsUltimateController;

        #region private constants

        /// <summary>
        /// Image paths assigned to the three *CalibrationImageStatus properties. MAX marks the
        /// pedal to press, MIN marks pedals at rest, and BLANK is the starting value and the value
        /// after a reset.
        /// </summary>
        private const string IMAGE_MAX_LOCATION = "/Controller Sprint Pedal/Views/Images/Pedal Max.png";
        private const string IMAGE_MIN_LOCATION = "/Controller Sprint Pedal/Views/Images/Pedal Release.png";
        private const string IMAGE_BLANK_LOCATION = "/Controller Sprint Pedal/Views/Images/Empty.png";

        /// <summary>
        /// One instruction per pedal. Each is shown both in that pedal's Detect*Axis state and in
        /// its DetermineMaxValue* state.
        /// </summary>
        const string STEP1 = "Press the Clutch pedal all the way down.";
        const string STEP3 = "Press the Brake pedal with desired maximum force.";
        const string STEP5 = "Press the Throttle pedal all the way down.";

        #endregion
        #region private member variables.

        private string _calibrationInstructions;
        private string _clutchCalibrationImageStatus = IMAGE_BLANK_LOCATION;
        private string _brakeCalibrationImageStatus = IMAGE_BLANK_LOCATION;
        private string _throttleCalibrationImageStatus = IMAGE_BLANK_LOCATION;
        /// <summary>
        /// The mode switch for every computed value below: raw and kilogram values when true,
        /// percentages when false.
        /// </summary>
        private bool _isCalibrating;
        private string _calibrationButtonText;
        private const string CALIBRATION_BUTTON_START = "Start calibration";
        private const string CALIBRATION_BUTTON_CANCEL = "Cancel calibration";
        /// <summary>
        /// Shown on the Next button. It becomes "Save calibration" only in
        /// SendCalibrationValuesToPedalController and is "Next step" in every other state.
        /// </summary>
        private string _nextSaveButtonText;

        private bool _isPreviousButtonEnabled;
        private bool _isNextButtonEnabled;
        /// <summary>
        /// A System.Timers.Timer without a synchronizing object, so OnTimedEvent runs on a
        /// thread-pool thread and not on the UI thread.
        /// </summary>
        private System.Timers.Timer _timer;
        /// <summary>
        /// Percentage scale for the bars outside calibration. MaximumValue and
        /// BrakeMaximumValueInKilogram return it.
        /// </summary>
        private const int MAX_PERCENTAGE_VALUE = 100;

        /// <summary>
        /// The _old* fields hold the last value published by OnTimedEvent. They start at default
        /// values, so the first tick raises an event for every property whose current value differs
        /// from 0, 0.0, null or false.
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
        private Brush _oldBarColor;
        /// <summary>
        /// Built once and frozen, so every instance shares one default brush. A frozen WPF brush
        /// can also be read from the timer thread.
        /// </summary>
        private static readonly Brush _defaultBarColor = CreateDefaultBarColor();
        private double _oldBrakeOutputValueInKilogram;
        private int _oldBrakeMaximumValueInKilogram;
        private bool _oldIsCalibrating;
        private int _oldMaximumValue;
        /// <summary>
        /// Backing field for IsPedalSelectable. Only the SelectPedalsToCalibrate state sets it to
        /// true.
        /// </summary>
        private bool _isPedalSelectable;
        private const double OPACITY_DEFAULT = 1.0;
        /// <summary>
        /// Opacity for a pedal that is unchecked for calibration. Checked pedals use
        /// OPACITY_DEFAULT.
        /// </summary>
        private const double OPACITY_REDUCED = 0.42;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="CalibrationViewModel"/> class.
        /// </summary>
        /// <param name="simPedalsUltimateController">SimPedals Ultimate controller.</param>
        public CalibrationViewModel(SimPedalsUltimateController simPedalsUltimateController)
        {
            // Created before any subscription, because the handlers below and the property getters
            // all go through _calibration.
            _calibration = new Calibration(simPedalsUltimateController);
            _simPedalsUltimateController = simPedalsUltimateController;

            // Starting view state: not calibrating, start text on the toggle button, and all three
            // pedals fully opaque.
            IsCalibrating = false;
            CalibrationButtonText = CALIBRATION_BUTTON_START;
            ClutchOpacity = OPACITY_DEFAULT;
            BrakeOpacity = OPACITY_DEFAULT;
            ThrottleOpacity = OPACITY_DEFAULT;
            NextSaveButtonText = "Next step";
            // The state-change handler drives the step UI. The three checkbox handlers keep the
            // checkbox bindings and opacities in line with changes made inside the calibration.
            _calibration.CalibrationStatusChanged.Subscribe(new EventWrapper<object>.EventHandler(OnCalibrationSstatusChanged));
            _calibration.IsClutchCheckedForCalibrationStatusChanged.Subscribe(new EventWrapper<bool>.EventHandler(HandleIsClutchCheckedForCalibrationStatusChanged));
            _calibration.IsBrakeCheckedForCalibrationStatusChanged.Subscribe(new EventWrapper<bool>.EventHandler(HandleIsBrakeCheckedForCalibrationStatusChanged));
            _calibration.IsThrottleCheckedForCalibrationStatusChanged.Subscribe(new EventWrapper<bool>.EventHandler(HandleIsThrottleCheckedForCalibrationStatusChanged));

            // Re-applies the overlay and control state on every device status event. The call
            // right after it applies the status that already holds at construction, so the screen
            // never waits for the first event.
            simPedalsUltimateController.DeviceStatusChanged.Subscribe(value => {
                HandleDeviceStatusChanged();
            });
            HandleDeviceStatusChanged();

            // Starts polling at 30 ms intervals. This is the only way bound pedal values get
            // refreshed, because their getters compute straight from _calibration.
            _timer = new System.Timers.Timer();
            _timer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimedEvent);
            _timer.Interval = 30;
            _timer.Enabled = true;

            _simPedalsUltimateController = simPedalsUltimateController;
        }

        /// <summary>
        /// Polling diff for every computed property. A property's event is raised only when its
        /// getter differs from the cached _old* value, and the cache is updated first. For example,
        /// if Throttle reads 37 and _oldThrottle is 37, nothing is raised. If it then reads 38, the
        /// cache becomes 38 and "Throttle" is raised once.
        /// </summary>
        protected void OnTimedEvent(object source, System.Timers.ElapsedEventArgs e)
        {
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

            // While the state is DetectThrottleAxis, Clutch and ClutchStringValue are not compared
            // or cached. Their bindings keep the last published values until the state leaves
            // DetectThrottleAxis.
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

            // Brush comparison here is by reference. While not calibrating, BarColor always
            // returns the same static _defaultBarColor instance, so this fires when IsCalibrating
            // changes.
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

            // The IsCalibrating setter already raises this event. The cached copy only catches up
            // here, so the timer raises it once more after each change.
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
        /// Constant false. Nothing in this class changes it.
        /// </summary>
        public bool IsDebugEnabled
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the maximum brake force in Kilogram.
        /// </summary>
        /// <value>
        /// The maximum brake force in Kilogram.
        /// </value>
        public double MaximumBrakeForceInKilogram
        {
            // The brake scale depends only on IsCalibrating: 163.8 while calibrating and 100
            // otherwise. The setter ignores whatever is assigned.
            get
            {
                if (IsCalibrating)
                    return 163.8;
                else
                    return 100;
            }
            set { }
        }

        /// <summary>
        /// Gets the maximum safe brake force in Kilogram.
        /// </summary>
        /// <value>
        /// The maximum safe brake force in Kilogram.
        /// </value>
        public double MaximumSafeBrakeForceInKilogram
        {
            get {
                // Computed from the brake's RubberMaximumForce on every read. For example, a
                // RubberMaximumForce of 20 gives 163 − 20 = 143. The setter is a no-op, and
                // changes reach the view through the timer diff.
                return 163 - _calibration.Brake.RubberMaximumForce;
            }       
            set { }
        }

        /// <summary>
        /// Public setter that raises an event only when the text actually changes. The private
        /// setters below follow the same compare-then-notify pattern.
        /// </summary>
        public string NextSaveButtonText { 
            get {
               return _nextSaveButtonText;
            }
            set {
                if (value != _nextSaveButtonText)
                {
                    _nextSaveButtonText = value;
                    RaisePropertyChangedEvent("NextSaveButtonText");
                }
            }
        }

        /// <summary>
        /// Gets the text content of the start/cancel button.
        /// </summary>
        /// <value>
        /// The text content.
        /// </value>
        public string CalibrationButtonText
        {
            get
            {
                return _calibrationButtonText;
            }
            private set
            {
                if (value != _calibrationButtonText)
                {
                    _calibrationButtonText = value;
                    RaisePropertyChangedEvent("CalibrationButtonText");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the previous button is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the previous button is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsPreviousButtonEnabled
        {
            get
            {
                return _isPreviousButtonEnabled;
            }
            private set
            {
                if (value != _isPreviousButtonEnabled)
                {
                    _isPreviousButtonEnabled = value;
                    RaisePropertyChangedEvent("IsPreviousButtonEnabled");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the next button is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the next button is enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsNextButtonEnabled
        {
            get
            {
                return _isNextButtonEnabled;
            }
            private set
            {
                if (value != _isNextButtonEnabled)
                {
                    _isNextButtonEnabled = value;
                    RaisePropertyChangedEvent("IsNextButtonEnabled");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the pedals are being calibrated.
        /// </summary>
        /// <value>
        ///   <c>true</c> if pedale are being calibrated; otherwise, <c>false</c>.
        /// </value>
        public bool IsCalibrating
        {
            get
            {
                return _isCalibrating;
            }
            private set
            {
                if (value != _isCalibrating)
                {
                    _isCalibrating = value;
                    RaisePropertyChangedEvent("IsCalibrating");
                }
            }
        }

        /// <summary>
        /// Gets the clutch pedal calibration image status.
        /// </summary>
        /// <value>
        /// The clutch pedal calibration image status.
        /// </value>
        public string ClutchCalibrationImageStatus
        {
            get
            {
                return _clutchCalibrationImageStatus;
            }
            private set
            {
                if (value != _clutchCalibrationImageStatus)
                {
                    _clutchCalibrationImageStatus = value;
                    RaisePropertyChangedEvent("ClutchCalibrationImageStatus");
                }
            }
        }

        /// <summary>
        /// Gets the brake pedal calibration image status.
        /// </summary>
        /// <value>
        /// The brake pedal calibration image status.
        /// </value>
        public string BrakeCalibrationImageStatus
        {
            get
            {
                return _brakeCalibrationImageStatus;
            }
            private set
            {
                if (value != _brakeCalibrationImageStatus)
                {
                    _brakeCalibrationImageStatus = value;
                    RaisePropertyChangedEvent("BrakeCalibrationImageStatus");
                }
            }
        }

        /// <summary>
        /// Gets the throttle pedal calibration image status.
        /// </summary>
        /// <value>
        /// The throttle pedal calibration image status.
        /// </value>
        public string ThrottleCalibrationImageStatus
        {
            get
            {
                return _throttleCalibrationImageStatus;
            }
            private set
            {
                if (value != _throttleCalibrationImageStatus)
                {
                    _throttleCalibrationImageStatus = value;
                    RaisePropertyChangedEvent("ThrottleCalibrationImageStatus");
                }
            }
        }

        /// <summary>
        /// Gets the calibration step instructions.
        /// </summary>
        /// <value>
        /// The calibration step instructions.
        /// </value>
        public string CalibrationInstructions
        {
            get
            {
                return _calibrationInstructions;
            }
            private set
            {
                if (value != _calibrationInstructions)
                {
                    _calibrationInstructions = value;
                    RaisePropertyChangedEvent("CalibrationInstructions");
                }
            }
        }

        /// <summary>
        /// Gets the maximum value, indicating the maximum pedals output value or percentage
        /// based on the selected screen.
        /// </summary>
        /// <value>
        /// The maximum pedals value.
        /// </value>
        public int MaximumValue
        {
            // Bar scale for throttle and clutch: 4095 (the top of the raw range) while
            // calibrating, and 100 otherwise. A change in IsCalibrating shows up through the timer
            // diff.
            get
            {
                if (IsCalibrating)
                    return 4095;
                else
                    return MAX_PERCENTAGE_VALUE;
            }
        }

        /// <summary>
        /// Gets the throttle output pedal value.
        /// - 12 bit value for advanced calibration or configuration screen.
        /// - Percentage value for all other areas.
        /// </summary>
        /// <value>
        /// The throttle output pedal value.
        /// </value>
        public int Throttle
        {
            // Raw output value while calibrating, otherwise that value converted by
            // Converter.TwelveBitToPercentage. The setter does nothing.
            get
            {
                if (IsCalibrating)
                    return _calibration.Throttle.OutputValue;
                else
                    return Converter.TwelveBitToPercentage(_calibration.Throttle.OutputValue);
            }
            set { }
        }

        /// <summary>
        /// Gets the throttle string value.
        /// - PedalValueTwelveBit + " (12bit)" for advanced calibration or configuration screen.
        /// - PedalValuePercentage + "%" for all other areas.
        /// </summary>
        /// <value>
        /// The throttle string value.
        /// </value>
        public string ThrottleStringValue
        {
            get
            {
                // While calibrating, this is the bare raw number with no suffix. Otherwise it is
                // the converted percentage followed by "%".
                if (IsCalibrating)
                    return _calibration.Throttle.OutputValue.ToString();
                else
                    return Converter.TwelveBitToPercentage(_calibration.Throttle.OutputValue) + "%";
            }
            set { }
        }

        /// <summary>
        /// Passed straight through from the calibration and published by the timer diff.
        /// Assignments are ignored.
        /// </summary>
        public int ThrottleMaximumValue
        {
            get
            {
                return _calibration.ThrottleMaximumValue;
            }
            set { }
        }

        /// <summary>
        /// Gets the color of the pedal bar.
        /// </summary>
        /// <value>
        /// The color of the pedal bar.
        /// </value>
        public Brush BarColor
        {
            // Purple while calibrating, and the shared frozen default brush otherwise.
            get
            {
                if (IsCalibrating)
                    return Brushes.Purple;
                else
                    return _defaultBarColor;
            }
        }

        private static Brush CreateDefaultBarColor()
        {
            // Parses the hex color with a BrushConverter and then freezes the brush. Freezing
            // makes it immutable and lets the thread-pool timer read it without a cross-thread
            // error.
            var brush = (SolidColorBrush)(new BrushConverter().ConvertFrom("#06b025"));
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// Gets the brake pedal output value.
        /// - Kilogram for advanced calibration and configuration screen.
        /// - A percentage for all other areas.
        /// </summary>
        /// <value>
        /// The brake pedal output value.
        /// </value>
        public double BrakeOutputValueInKilogram
        {
            get
            {
                // While calibrating, the raw brake output is converted by TwelveBitToKiloGram with
                // the argument 25. Otherwise it is the percentage conversion, so the value's unit
                // depends on IsCalibrating.
                if (IsCalibrating)
                    return Converter.TwelveBitToKiloGram(_calibration.Brake.OutputValue, 25);
                else
                    return Converter.TwelveBitToPercentage(_calibration.Brake.OutputValue);
            }
            set { }
        }

        /// <summary>
        /// Gets the brake pedal output value.
        /// - Kilogram for advanced calibration and configuration screen.
        /// - Formatted string containing kilogram for all other areas.
        /// </summary>
        /// <value>
        /// The brake pedal output value.
        /// </value>
        public string BrakeOutputStringValue
        {
            get
            {
                // "N0" formats with no decimals and the current culture's group separators. For
                // example, 42.6 becomes "43 kg". Outside calibration this is the percentage
                // followed by "%".
                if (IsCalibrating)
                    return Converter.TwelveBitToKiloGram(_calibration.Brake.OutputValue, 25).ToString("N0") + " kg";
                else
                    return Converter.TwelveBitToPercentage(_calibration.Brake.OutputValue) + "%";
            }
            set { }
        }

        /// <summary>
        /// Gets the maximum brake value in kilogram.
        /// </summary>
        /// <value>
        /// The maximum brake value in kilogram.
        /// </value>
        public int BrakeMaximumValueInKilogram
        {
            get
            {
                // Math.Round uses banker's rounding by default, so 42.5 kg becomes 42 and 43.5
                // becomes 44 before the int cast.
                if (IsCalibrating)
                    return (int)Math.Round(Converter.TwelveBitToKiloGram(_calibration.BrakeMaximumValue, 25));
                else
                    return MAX_PERCENTAGE_VALUE;
            }
            set { }
        }

        /// <summary>
        /// Same raw-or-percentage rule as Throttle, applied to the clutch output. OnTimedEvent
        /// skips publishing it during DetectThrottleAxis.
        /// </summary>
        public int Clutch
        {
            get
            {
                if (IsCalibrating)
                    return _calibration.Clutch.OutputValue;
                else
                    return Converter.TwelveBitToPercentage(_calibration.Clutch.OutputValue);
            }
            set { }
        }
        /// <summary>
        /// Raw number with no suffix while calibrating, otherwise the percentage followed by "%".
        /// </summary>
        public string ClutchStringValue
        {
            get
            {
                if (IsCalibrating)
                    return _calibration.Clutch.OutputValue.ToString();
                else
                    return Converter.TwelveBitToPercentage(_calibration.Clutch.OutputValue) + "%";
            }
            set { }
        }
        /// <summary>
        /// Read-only pass-through from the calibration. The timer publishes it in every state,
        /// including DetectThrottleAxis.
        /// </summary>
        public int ClutchMaximumValue
        {
            get
            {
                return _calibration.ClutchMaximumValue;
            }
            set { }
        }
        public bool IsPedalSelectable
        {
            get { return _isPedalSelectable; }
            // Unlike the other setters, this one raises an event on every assignment, even when
            // the value is unchanged.
            private set { _isPedalSelectable = value; RaisePropertyChangedEvent("IsPedalSelectable"); }
        }
        /// <summary>
        /// The selection state lives in _calibration. When the calibration's own change event
        /// fires, the matching handler at the end of the class raises this name again and updates
        /// the pedal's opacity.
        /// </summary>
        public bool IsClutchCheckedForCalibration
        {
            get { return _calibration.IsClutchCheckedForCalibration; }
            set { _calibration.IsClutchCheckedForCalibration = value; RaisePropertyChangedEvent("IsClutchCheckedForCalibration"); }
        }
        public bool IsBrakeCheckedForCalibration
        {
            get { return _calibration.IsBrakeCheckedForCalibration; }
            set { _calibration.IsBrakeCheckedForCalibration = value; RaisePropertyChangedEvent("IsBrakeCheckedForCalibration"); }
        }
        public bool IsThrottleCheckedForCalibration
        {
            get { return _calibration.IsThrottleCheckedForCalibration; }
            set { _calibration.IsThrottleCheckedForCalibration = value; RaisePropertyChangedEvent("IsThrottleCheckedForCalibration"); }
        }

        /// <summary>
        /// A new DelegateCommand is built on every read of these command properties. Each one just
        /// calls the matching private method.
        /// </summary>
        public ICommand HandleStartCalibrationCommand
        {
            get { return new DelegateCommand(StartCalibration); }
        }

        public ICommand HandleNextCommand
        {
            get { return new DelegateCommand(NextCalibrationStep); }
        }

        public ICommand HandlePreviousCommand
        {
            get { return new DelegateCommand(PreviousCalibrationStep); }
        }

        public ICommand HandleStartAdcCalibrationCommand
        {
            get { return new DelegateCommand(StartAdcCalibration); }
        }

        #region Private Methods


        /// <summary>
        /// Called when calibration status changed.
        /// </summary>
        /// <param name="o">The argument containing value: ECalibrationState.</param>
        private void OnCalibrationSstatusChanged(Object o)
        {
            // Maps each calibration state to the full set of UI state. Detect*Axis states turn
            // Next off and the matching DetermineMaxValue* states turn it back on.
            // DetermineMaxValueBrake, DetermineMaxValueClutch and
            // SendCalibrationValuesToPedalController leave IsPreviousButtonEnabled as it was.
            // States not listed change nothing.
            switch (_calibration.CalibrationState)
            {
                // The only state that lets the user tick pedals. Previous is off here and Next is
                // on.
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
                // Initialization clears the instructions and turns Next off, so the user cannot
                // advance until the calibration raises another state.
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
                // The Detect and DetermineMaxValue cases do not set CalibrationButtonText, so it
                // keeps the cancel text set by the earlier states.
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
                // The last interactive step. The Next button becomes a save button, and its
                // command still calls _calibration.NextCalibrationStep.
                case ECalibrationState.SendCalibrationValuesToPedalController:
                    ClutchCalibrationImageStatus = IMAGE_BLANK_LOCATION;
                    BrakeCalibrationImageStatus = IMAGE_BLANK_LOCATION;
                    ThrottleCalibrationImageStatus = IMAGE_BLANK_LOCATION;
                    CalibrationInstructions = "Press save to store the new calibration settings on the pedal controller.";
                    IsPedalSelectable = false;
                    NextSaveButtonText = "Save calibration";
                    IsNextButtonEnabled = true;
                    break;
                // StopCalibration reads CalibrationState, which is Done here, so the instructions
                // become "Calibration completed.".
                case ECalibrationState.Done:
                    NextSaveButtonText = "Next step";
                    StopCalibration();
                    break;                
            }
        }

        /// <summary>
        /// Starts the calibration.
        /// </summary>
        private void StartCalibration()
        {
            // Toggle behind the start/cancel button. IsCalibrating is set before the calibration
            // starts, so the state events that follow already see raw-value mode.
            if (!IsCalibrating)
            {
                IsCalibrating = true;
                _calibration.StartCalibration();
            }
            else
            {
                // The view is reset first, while the calibration has not stopped yet. For any
                // state other than Done, the instructions therefore read "Calibration aborted.".
                // Only then is the calibration itself told to stop.
                StopCalibration();
                _calibration.StopCalibration();
            }
        }

        /// <summary>
        /// Stops the calibration.
        /// </summary>
        private void StopCalibration()
        {
            // Resets only this view model's state: the mode flag, the toggle text, the images and
            // both step buttons. The toggle in StartCalibration is the path that also calls
            // _calibration.StopCalibration.
            IsCalibrating = false;
            CalibrationButtonText = CALIBRATION_BUTTON_START;
            ClutchCalibrationImageStatus = IMAGE_BLANK_LOCATION;
            BrakeCalibrationImageStatus = IMAGE_BLANK_LOCATION;
            ThrottleCalibrationImageStatus = IMAGE_BLANK_LOCATION;
            // The completed or aborted message is chosen from the calibration's current state.
            if (_calibration.CalibrationState == ECalibrationState.Done)
                CalibrationInstructions = "Calibration completed.";
            else
                CalibrationInstructions = "Calibration aborted.";
            IsPreviousButtonEnabled = false;
            IsNextButtonEnabled = false;
        }


        /// <summary>
        /// Next calibration step.
        /// </summary>
        private void NextCalibrationStep()
        {
            // Pure forwarding. The resulting UI change arrives through
            // OnCalibrationSstatusChanged.
            _calibration.NextCalibrationStep();
        }

        /// <summary>
        /// Previous calibration step.
        /// </summary>
        private void PreviousCalibrationStep()
        {
            // Pure forwarding. Any state change it causes is reflected through the state-change
            // handler.
            _calibration.PreviousCalibrationStep();
        }

        /// <summary>
        /// Starts the ADC calibration.
        /// </summary>
        private void StartAdcCalibration()
        {
            // Forwards to the calibration. No UI state is changed here.
            _calibration.StartAdcCalibration();
        }

        /// <summary>
        /// Handles the SimDeviceStatus state.
        /// </summary>
        private void HandleDeviceStatusChanged()
        {
            // Called at construction and on every status event. Only Normal enables the controls.
            // Detected and Disconnected disable them without an overlay.
            // UnsupportedFirmwareDetected disables them and shows a blurred warning dialog. Any
            // other status leaves everything as it is.
            switch (_simPedalsUltimateController.DeviceStatus)
            {
                case ESimDeviceStatus.Normal:
                    // All is good.
                    IsControlsEnabled = true;
                    DisableWindowsBlur();
                    this.Content = null;
                    break;

                case ESimDeviceStatus.Detected:
                case ESimDeviceStatus.Disconnected:
                    // No device is connected, firmware is to old show missing device screen.
                    IsControlsEnabled = false;
                    DisableWindowsBlur();
                    Content = null;
                    // Ends a running calibration in the view when the device leaves the normal
                    // state, so the UI does not stay in step mode.
                    if (IsCalibrating)
                        StopCalibration();

                    break;
                case ESimDeviceStatus.UnsupportedFirmwareDetected:
                    // Firmware we know of is connected, but it is to old anyway, it is time to update.
                    IsControlsEnabled = false;
                    // Shows the unsupported-firmware warning with the device name. The other
                    // branches clear Content and remove the blur.
                    Content = new WarningDialogViewModel(EWarningDialogType.UnsupportedFirmware, SimPedalsUltimateController.DEVICE_NAME);
                    EnableWindowBlur();
                    if (IsCalibrating)
                        StopCalibration();

                    break;
            }
        }
        #endregion

        /// <summary>
        /// Plain auto-properties with no notification of their own. The checkbox handlers raise
        /// their change events by hand after assigning them.
        /// </summary>
        public double ClutchOpacity
        {
            get;
            set;
        }
        public double BrakeOpacity
        {
            get;
            set;
        }
        public double ThrottleOpacity
        {
            get;
            set;
        }

        /// <summary>
        /// Raised by the calibration when the clutch selection changes. It republishes the checkbox
        /// and dims the clutch to OPACITY_REDUCED when it is unchecked.
        /// </summary>
        private void HandleIsClutchCheckedForCalibrationStatusChanged(bool isChecked)
        {
            this.RaisePropertyChangedEvent(nameof(IsClutchCheckedForCalibration));
            ClutchOpacity = isChecked ? OPACITY_DEFAULT : OPACITY_REDUCED;
            this.RaisePropertyChangedEvent(nameof(ClutchOpacity));
        }
        /// <summary>
        /// Same handling for the brake: republishes the checkbox, then sets and publishes the
        /// opacity.
        /// </summary>
        private void HandleIsBrakeCheckedForCalibrationStatusChanged(bool isChecked)
        {
            this.RaisePropertyChangedEvent(nameof(IsBrakeCheckedForCalibration));
            BrakeOpacity = isChecked ? OPACITY_DEFAULT : OPACITY_REDUCED;
            this.RaisePropertyChangedEvent(nameof(BrakeOpacity));
        }
        /// <summary>
        /// Same handling for the throttle: republishes the checkbox, then sets and publishes the
        /// opacity.
        /// </summary>
        private void HandleIsThrottleCheckedForCalibrationStatusChanged(bool isChecked)
        {
            this.RaisePropertyChangedEvent(nameof(IsThrottleCheckedForCalibration));
            ThrottleOpacity = isChecked ? OPACITY_DEFAULT : OPACITY_REDUCED;
            this.RaisePropertyChangedEvent(nameof(ThrottleOpacity));
        }
    }
}
