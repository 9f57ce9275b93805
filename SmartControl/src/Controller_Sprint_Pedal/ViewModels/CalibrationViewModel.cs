using LibEvremex.Sim_Pedals_Sprint;
using SmartControl.Controller_Sprint_Pedal.Models;
using System;
using LibEvremex.Enum;
using LibEvremex.Framework;
using SmartControl.Controller_Sprint_Pedal.Models.Enums;
using SmartControl.ViewModels;
using SmartControl.ViewModels.Enum;
using SmartControl.ViewModels.Framework;
using System.Timers;
using System.Windows.Input;
using System.Windows.Media;

namespace SmartControl.Controller_Sprint_Pedal.ViewModels
{

    public class CalibrationViewModel : WarningDialogWindowLayerViewModel
    {
        #region mehmber

        private Calibration _calibration;
        private SimPedalsSprintController _simPedalsSprintController;

        private const string IMAGE_MAX_LOCATION = "/Controller Sprint Pedal/Views/Images/Pedal Max.png";
        private const string IMAGE_MIN_LOCATION = "/Controller Sprint Pedal/Views/Images/Pedal Release.png";
        private const string IMAGE_BLANK_LOCATION = "/Controller Sprint Pedal/Views/Images/Empty.png";
        private const string STEP1 = "Press the Clutch pedal all the way down.";
        private const string STEP3 = "Press the Brake pedal with desired maximum force.";
        private const string STEP5 = "Press the Throttle pedal all the way down.";

        private string _calibrationInstructions;
        private bool _isCalibrating;

        #region Calibration Button

        private string _calibrationButtonText;

        private const string CALIBRATION_BUTTON_START = "Start calibration";
        private const string CALIBRATION_BUTTON_CANCEL = "Cancel calibration";

        private string _nextSaveButtonText;

        #endregion

        private bool _isPreviousButtonEnabled;
        private bool _isNextButtonEnabled;

        #region Calibration Images

        private string _clutchCalibrationImageStatus = IMAGE_BLANK_LOCATION;
        private string _brakeCalibrationImageStatus = IMAGE_BLANK_LOCATION;
        private string _throttleCalibrationImageStatus = IMAGE_BLANK_LOCATION;

        #endregion

        Timer _timer;
                
        const int MAX_PERCENTAGE_VALUE = 100;
        const int MAX_12_bit_VALUE = 4095;

        private int _oldThrottle;
        private string _oldThrottleStringValue;
        private int _oldThrottleMaximumValue;
        private int _oldClutch;
        private string _oldClutchStringValue;
        private int _oldClutchMaximumValue;
        private double _oldMaximumBrakeForceInKilogram;
        private string _oldBrakeOutputStringValue;
        private Brush _oldBarColor;
        private static readonly Brush _defaultBarColor = CreateDefaultBarColor();
        private double _oldBrakeOutputValueInKilogram;
        private int _oldBrakeMaximumValueInKilogram;
        private bool _oldIsCalibrating;
        private int _oldMaximumValue;
        private bool _isPedalSelectable;

        #endregion

        #region ctor

        public CalibrationViewModel(SimPedalsSprintController simPedalsSprintController)
        {
            _calibration = new Calibration(simPedalsSprintController);
            _simPedalsSprintController = simPedalsSprintController;

            IsCalibrating = false;
            CalibrationButtonText = CALIBRATION_BUTTON_START;
            ClutchOpacity = DEFAULT_OPACITY;
            BrakeOpacity = DEFAULT_OPACITY;
            ThrottleOpacity = DEFAULT_OPACITY;

            NextSaveButtonText = "Next step";

            _calibration.CalibrationStatusChanged.Subscribe(OnCalibrationSstatusChanged);

            _calibration.IsClutchCheckedForCalibrationStatusChanged.Subscribe(HandleIsClutchCheckedForCalibrationStatusChanged);
            _calibration.IsBrakeCheckedForCalibrationStatusChanged.Subscribe(HandleIsBrakeCheckedForCalibrationStatusChanged);
            _calibration.IsThrottleCheckedForCalibrationStatusChanged.Subscribe(HandleIsThrottleCheckedForCalibrationStatusChanged);

            _simPedalsSprintController.DeviceStatusChanged.Subscribe
                (
                    (value) => HandleDeviceStatusChanged()
                );

            HandleDeviceStatusChanged();

            _timer = new Timer();
            _timer.Elapsed += OnTimedEvent;
            _timer.Interval = 30;
            _timer.Enabled = true;
        }       

        protected void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            if(Throttle != _oldThrottle)
            {
                _oldThrottle = Throttle;
                RaisePropertyChangedEvent(nameof(Throttle));
            }

            if (ThrottleStringValue != _oldThrottleStringValue)
            {
                _oldThrottleStringValue = ThrottleStringValue;
                RaisePropertyChangedEvent(nameof(ThrottleStringValue));
            }

            if(_calibration.CalibrationState != ECalibrationState.DetectThrottleAxis)
            {
                if (Clutch != _oldClutch)
                {
                    _oldClutch = Clutch;
                    RaisePropertyChangedEvent(nameof(Clutch));
                }

                if (ClutchStringValue != _oldClutchStringValue)
                {
                    _oldClutchStringValue = ClutchStringValue;
                    RaisePropertyChangedEvent(nameof(ClutchStringValue));
                }
            }

            if(MaximumBrakeForceInKilogram != _oldMaximumBrakeForceInKilogram)
            {
                _oldMaximumBrakeForceInKilogram = MaximumBrakeForceInKilogram;
                RaisePropertyChangedEvent(nameof(MaximumBrakeForceInKilogram));
            }

            if(BrakeOutputStringValue != _oldBrakeOutputStringValue)
            {
                _oldBrakeOutputStringValue = BrakeOutputStringValue;
                RaisePropertyChangedEvent(nameof(BrakeOutputStringValue));
            }

            if(BarColor != _oldBarColor)
            {
                _oldBarColor = BarColor;
                RaisePropertyChangedEvent(nameof(BarColor));
            }

            if(BrakeOutputValueInKilogram != _oldBrakeOutputValueInKilogram)
            {
                _oldBrakeOutputValueInKilogram = BrakeOutputValueInKilogram;
                RaisePropertyChangedEvent(nameof(BrakeOutputValueInKilogram));
            }

            if(ThrottleMaximumValue != _oldThrottleMaximumValue)
            {
                _oldThrottleMaximumValue = ThrottleMaximumValue;
                RaisePropertyChangedEvent(nameof(ThrottleMaximumValue));
            }

            if(ClutchMaximumValue != _oldClutchMaximumValue)
            {
                _oldClutchMaximumValue = ClutchMaximumValue;
                RaisePropertyChangedEvent(nameof(ClutchMaximumValue));
            }

            if(BrakeMaximumValueInKilogram != _oldBrakeMaximumValueInKilogram)
            {
                _oldBrakeMaximumValueInKilogram = BrakeMaximumValueInKilogram;
                RaisePropertyChangedEvent(nameof(BrakeMaximumValueInKilogram));
            }

            if(IsCalibrating != _oldIsCalibrating)
            {
                _oldIsCalibrating = IsCalibrating;
                RaisePropertyChangedEvent(nameof(IsCalibrating));
            }

            if(MaximumValue != _oldMaximumValue)
            {
                _oldMaximumValue = MaximumValue;
                RaisePropertyChangedEvent(nameof(MaximumValue));
            }

        }

        #endregion

        #region Properties
        
        public bool IsDebugEnabled
        { 
            get
            {
#if DEBUG
                return true;
#else
                return false;
#endif
            }
        }

        public double MaximumBrakeForceInKilogram
        {
            get
            {
                if (IsCalibrating)
                    return _calibration.Brake.MAXIMUM_FORCE_IN_KILOGRAM;
                
                return MAX_PERCENTAGE_VALUE;
            }
            set
            {

            }
        }

        public double MaximumSafeBrakeForceInKilogram
        {
            get
            {
                return _calibration.Brake.MAXIMUM_FORCE_IN_KILOGRAM - _calibration.Brake.MAXIMUM_FORCE_RUBBER_IN_KILOGRAM;
            }
            set
            {

            }
        }

        public string NextSaveButtonText
        {
            get { return _nextSaveButtonText; }
            set
            {
                if (value != _nextSaveButtonText)
                {
                    _nextSaveButtonText = value;
                    RaisePropertyChangedEvent(nameof(NextSaveButtonText));
                }
            }
        }

        #region Calibration Button

        public string CalibrationButtonText
        {
            get { return _calibrationButtonText; }

            private set
            {
                if (value != _calibrationButtonText)
                {
                    _calibrationButtonText = value;
                    RaisePropertyChangedEvent(nameof(CalibrationButtonText));
                }
            }
        }
        
        public bool IsPreviousButtonEnabled
        {
            get { return _isPreviousButtonEnabled; }

            private set
            {
                if (_isPreviousButtonEnabled != value)
                {
                    _isPreviousButtonEnabled = value;
                    RaisePropertyChangedEvent(nameof(IsPreviousButtonEnabled));
                }
            }
        }

        public bool IsNextButtonEnabled
        {
            get { return _isNextButtonEnabled; }

            private set
            {
                if (value != _isNextButtonEnabled)
                {
                    _isNextButtonEnabled = value;
                    RaisePropertyChangedEvent(nameof(IsNextButtonEnabled));
                }
            }
        }

        #endregion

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
                    RaisePropertyChangedEvent(nameof(IsCalibrating));
                }
            }
        }

        #region Calibration Images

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
                    RaisePropertyChangedEvent(nameof(ClutchCalibrationImageStatus));
                }
            }
        }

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
                    RaisePropertyChangedEvent(nameof(BrakeCalibrationImageStatus));
                }
            }
        }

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
                    RaisePropertyChangedEvent(nameof(ThrottleCalibrationImageStatus));
                }
            }
        }

        #endregion

        #region Calibration Instrucitons

        public string CalibrationInstructions
        {
            get { return _calibrationInstructions; }

            private set
            {
                if (value != _calibrationInstructions)
                {
                    _calibrationInstructions = value;
                    RaisePropertyChangedEvent(nameof(CalibrationInstructions));
                }
            }
        }

        #endregion

        public int MaximumValue
        {
            get
            {
                if(IsCalibrating)
                {
                    return MAX_12_bit_VALUE;
                }
                else
                {
                    return MAX_PERCENTAGE_VALUE;
                }
            }
        }

        #region Throttle

        public int Throttle
        {
            get
            {
                if (IsCalibrating)
                    return _calibration.Throttle.AdcOutputValue;
                
                return Converter.TwelveBitToPercentage(_calibration.Throttle.AdcOutputValue);
            }

            set
            {

            }
        }

        public string ThrottleStringValue
        {
            get
            {
               if (IsCalibrating)                
                    return _calibration.Throttle.AdcOutputValue.ToString();               

                return Converter.TwelveBitToPercentage(_calibration.Throttle.AdcOutputValue).ToString() + "%";
            }
            set
            {

            }
         }
        
        public int ThrottleMaximumValue
        {
            get
            {
                return _calibration.ThrottleMaximumValue;
            }

            set
            {

            }
        }
        
        #endregion

        #region Brake

        public Brush BarColor
        {
            get
            {
                if(IsCalibrating)
                    return Brushes.Purple;

                return _defaultBarColor;
            }
        }

        private static Brush CreateDefaultBarColor()
        {
            var brush = (SolidColorBrush)(new BrushConverter().ConvertFrom("#06b025"));
            brush.Freeze();
            return brush;
        }

        public double BrakeOutputValueInKilogram
        {
            get
            {
                if (IsCalibrating)
                    return Converter.TwelveBitToKiloGram(_calibration.Brake.AdcOutputValue, _calibration.Brake.RAW_VALUE_IS_KILOGRAM);
                
                return Converter.TwelveBitToPercentage(_calibration.Brake.AdcOutputValue);
            }

            set
            {

            }
        }

        public string BrakeOutputStringValue
        {
            get
            {
                if(IsCalibrating)
                    return Converter.TwelveBitToKiloGram(_calibration.Brake.AdcOutputValue, _calibration.Brake.RAW_VALUE_IS_KILOGRAM).ToString("N0") + " kg";

                return Converter.TwelveBitToPercentage(_calibration.Brake.AdcOutputValue).ToString() + "%"; 
            }         

            set
            {

            }
        }

        public int BrakeMaximumValueInKilogram
        {
            get
            {
                if (IsCalibrating)
                    return (int)Math.Round(Converter.TwelveBitToKiloGram(_calibration.BrakeMaximumValue, _calibration.Brake.RAW_VALUE_IS_KILOGRAM));

                return MAX_PERCENTAGE_VALUE;
            }

            set
            {

            }
        }

        #endregion

        #region Clutch

        public int Clutch
        {
            get
            {
                if (IsCalibrating)
                    return _calibration.Clutch.AdcOutputValue;
                
                return Converter.TwelveBitToPercentage(_calibration.Clutch.AdcOutputValue);
            }

            set
            {

            }
        }

        public string ClutchStringValue
        {
            get
            {
                if (IsCalibrating)                
                    return _calibration.Clutch.AdcOutputValue.ToString();               

                return Converter.TwelveBitToPercentage(_calibration.Clutch.AdcOutputValue).ToString() + "%";
            }
            set
            {

            }
        }
        
        public int ClutchMaximumValue
        {
            get
            {
               return _calibration.ClutchMaximumValue;
            }

            set
            {

            }
        }

        #endregion

        #region Pedals Selection

        public bool IsPedalSelectable
        {
            get { return _isPedalSelectable; }

            private set
            {
                _isPedalSelectable = value;
                RaisePropertyChangedEvent(nameof(IsPedalSelectable));
            }
        }

        public bool IsClutchCheckedForCalibration
        {
            get
            {
                return _calibration.IsClutchCheckedForCalibration;
            }
            set
            {
                _calibration.IsClutchCheckedForCalibration = value;
                RaisePropertyChangedEvent(nameof(IsClutchCheckedForCalibration));
            }
        }

        public bool IsBrakeCheckedForCalibration
        {
            get
            {
                return _calibration.IsBrakeCheckedForCalibration;
            }
            set
            {
                _calibration.IsBrakeCheckedForCalibration = value;
                RaisePropertyChangedEvent(nameof(IsBrakeCheckedForCalibration));
            }
        }

        public bool IsThrottleCheckedForCalibration
        {
            get
            {
                return _calibration.IsThrottleCheckedForCalibration;
            }
            set
            {
                _calibration.IsThrottleCheckedForCalibration = value;
                RaisePropertyChangedEvent(nameof(IsThrottleCheckedForCalibration));
            }
        }

        #endregion

        #region Button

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

        #endregion

        #endregion

        #region Calibration Events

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

                case ECalibrationState.DetermineMaxValueBrake:

                    ClutchCalibrationImageStatus = IMAGE_BLANK_LOCATION;
                    BrakeCalibrationImageStatus = IMAGE_MAX_LOCATION;
                    ThrottleCalibrationImageStatus = IMAGE_BLANK_LOCATION;

                    CalibrationInstructions = STEP3;

                    IsPedalSelectable = false;
                    
                    NextSaveButtonText = "Next step";
                    
                    IsNextButtonEnabled = true;
                    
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
                
                case ECalibrationState.SendCalibrationValuesToPedalController:
                    ClutchCalibrationImageStatus = IMAGE_BLANK_LOCATION;
                    BrakeCalibrationImageStatus = IMAGE_BLANK_LOCATION;
                    ThrottleCalibrationImageStatus = IMAGE_BLANK_LOCATION;

                    CalibrationInstructions = "Press save to store the new calibration settings on the pedal controller.";

                    IsPedalSelectable = false;
                    
                    NextSaveButtonText = "Save calibration";
                    
                    IsNextButtonEnabled = true;
                    break;
               
                case ECalibrationState.Done:
                    NextSaveButtonText = "Next step";
                    StopCalibration();

                    break;

                case ECalibrationState.Aborted:                    
                    NextSaveButtonText = "Next step";
                    StopCalibration();
                    break;
            }
        }

        #endregion

        #region Calibration Methods

        private void StartCalibration()
        {
            if (IsCalibrating == false)
            {
                IsCalibrating = true;
                _calibration.StartCalibration();
            }
            else
            {
                StopCalibration();
                _calibration.StopCalibration();
            }
        }

        private void StopCalibration()
        {
            IsCalibrating = false;
            CalibrationButtonText = CALIBRATION_BUTTON_START;

            ClutchCalibrationImageStatus = IMAGE_BLANK_LOCATION;
            BrakeCalibrationImageStatus = IMAGE_BLANK_LOCATION;
            ThrottleCalibrationImageStatus = IMAGE_BLANK_LOCATION;

            if (_calibration.CalibrationState == ECalibrationState.Done)
            {
                CalibrationInstructions = "Calibration completed.";
            }
            else if (_calibration.CalibrationState == ECalibrationState.Aborted)
            {
                CalibrationInstructions = "Calibration aborted.";
            }

            IsPreviousButtonEnabled = false;
            IsNextButtonEnabled = false;
        }
        
        private void NextCalibrationStep()
        {
            _calibration.NextCalibrationStep();
        }

        private void PreviousCalibrationStep()
        {
            _calibration.PreviousCalibrationStep();
        }

        private void StartAdcCalibration()
        {
            _calibration.StartAdcCalibration();
        }

        #endregion

        private void HandleDeviceStatusChanged()
        {
            switch (_simPedalsSprintController.DeviceStatus)
            {
                case ESimDeviceStatus.Normal:
                    IsControlsEnabled = true;
                    DisableWindowsBlur();
                    Content = null;
                    break;

                case ESimDeviceStatus.Disconnected:
                case ESimDeviceStatus.Detected:
                    IsControlsEnabled = false;
                    DisableWindowsBlur();
                    Content = null;

                    if (IsCalibrating)
                    {
                        StopCalibration();
                    }

                    break;

                case ESimDeviceStatus.UnsupportedFirmwareDetected:
                    IsControlsEnabled = false;

                    Content = new WarningDialogViewModel(EWarningDialogType.UnsupportedFirmware, SimPedalsSprintController.DEVICE_NAME);
                    EnableWindowBlur();

                    if (IsCalibrating)
                        StopCalibration();
                    break;
            }
        }

        #region pedal opacity & selection

        public double ClutchOpacity { get; set; }
        public double BrakeOpacity { get; set; }
        public double ThrottleOpacity { get; set; }

        private void HandleIsClutchCheckedForCalibrationStatusChanged(bool isChecked)
        {
            RaisePropertyChangedEvent(nameof(IsClutchCheckedForCalibration));
            ClutchOpacity = isChecked ? DEFAULT_OPACITY : OPACITY_REDUCED;
            RaisePropertyChangedEvent(nameof(ClutchOpacity));
        }

        private void HandleIsBrakeCheckedForCalibrationStatusChanged(bool isChecked)
        {
            RaisePropertyChangedEvent(nameof(IsBrakeCheckedForCalibration));
            BrakeOpacity = isChecked ? DEFAULT_OPACITY : OPACITY_REDUCED;
            RaisePropertyChangedEvent(nameof(BrakeOpacity));
        }

        private void HandleIsThrottleCheckedForCalibrationStatusChanged(bool isChecked)

        {
            RaisePropertyChangedEvent(nameof(IsThrottleCheckedForCalibration));
            ThrottleOpacity = isChecked ? DEFAULT_OPACITY : OPACITY_REDUCED;
            RaisePropertyChangedEvent(nameof(ThrottleOpacity));
        }

        private const double DEFAULT_OPACITY = 1;
        private const double OPACITY_REDUCED = 0.42;

        #endregion
    }
}
