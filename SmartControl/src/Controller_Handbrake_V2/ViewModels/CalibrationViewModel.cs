/*
 * Drives the handbrake calibration page. It wraps a Calibration built on the controller and turns
 * that object's state changes into button texts, images, instructions and enabled flags. The
 * user's start, next, previous and ADC commands go back to the Calibration as calls. Live readings
 * such as brake output, bar color and maxima are computed from the Brake on every get, and a 30 ms
 * timer compares them with cached copies and raises PropertyChanged for those that moved.
 * IsCalibrating is the shared switch: while it is true the getters report raw 12-bit values and
 * kilograms against the device maximum, and otherwise percentages and the active profile's
 * calibrated maximum. Device status changes enable or disable the page, and a running calibration
 * ends when the device drops out or reports unsupported firmware.
 */
using LibEvremex.Framework;
using LibEvremex.Sim_Handbrake_V2;
using SmartControl.Controller_Handbrake_V2.Models;
using SmartControl.Controller_Handbrake_V2.Models.Enums;
using SmartControl.ViewModels;
using SmartControl.ViewModels.Enum;
using SmartControl.ViewModels.Framework;
using System;
using System.Timers;
using System.Windows.Input;
using System.Windows.Media;

namespace SmartControl.Controller_Handbrake_V2.ViewModels
{
  public class CalibrationViewModel : WarningDialogWindowLayerViewModel
  {
    /// <summary>
    /// Holds the calibration state machine for this page. Its state events arrive in
    /// OnCalibrationSstatusChanged, and its Brake supplies every live reading below.
    /// </summary>
    private Calibration _calibration = null;
    private SimHandbrakeV2Controller _controller;

    public CalibrationViewModel(SimHandbrakeV2Controller controller)
    {

      _calibration = new Calibration(controller);
      _controller = controller;
      // Starts idle: the getters below report percentages and the profile maximum until
      // StartCalibration sets IsCalibrating.
      IsCalibrating = false;
      CalibrationButtonText = CALIBRATION_BUTTON_START;
      NextSaveButtonText = "Next step";
      // Every state change goes to one handler that reads _calibration.CalibrationState itself, so
      // the event argument is ignored.
      _calibration.HandBrakeCalibrationStatusChanged.Subscribe((o) => OnCalibrationSstatusChanged(o));
      _controller.DeviceStatusChanged.Subscribe(_ => HandleDeviceStatusChanged());
      // Applied once now so the page matches the device status at construction, not only after the
      // next change.
      HandleDeviceStatusChanged();

      // Simulate frequent events with a timer
      System.Timers.Timer timer = new System.Timers.Timer();
      // No SynchronizingObject is set, so Elapsed runs on a thread-pool thread, and the polled
      // getters and the PropertyChanged events below run off the UI thread.
      timer.Elapsed += OnTimedEvent;
      timer.Interval = 30; // Interval in milliseconds
      timer.Enabled = true;

      _controller = controller;
    }
    /// <summary>
    /// Snapshots of the polled getters as last announced; a change is raised only when a new
    /// reading differs from its snapshot.
    /// </summary>
    private double _oldMaximumBrakeForceInKilogram;
    private Brush _oldBrakeStatusBarColor;
    private static readonly Brush _defaultBarColor = CreateDefaultBarColor();
    private double _oldBrakeOutputValueInKilogram;
    private double _oldMaximumAllowedForce;

    private int _oldCalibrationValue;
    private int _oldMaximumCalibrationValue;
    private string _oldCalibrationValueText;
    private int _oldHandBrakeMaximumValue;

    /// <summary>
    /// These getters compute their values from the Brake on each read and have no setters that
    /// raise events, so this poll is what tells bindings about changes. Each snapshot is updated
    /// before its notification, so one change is reported once. Example: if the output moves from
    /// 10.0 to 10.4 kg, BrakeOutputValueInKilogram is announced on that tick, and the bar color is
    /// announced only if the reading crossed the device maximum.
    /// </summary>
    protected void OnTimedEvent(object source, ElapsedEventArgs e)
    {
      if (MaximumBrakeForceInKilogram != _oldMaximumBrakeForceInKilogram)
      {
        _oldMaximumBrakeForceInKilogram = MaximumBrakeForceInKilogram;
        RaisePropertyChangedEvent("MaximumBrakeForceInKilogram");
      }
      if (BrakeStatusBarColor != _oldBrakeStatusBarColor)
      {
        _oldBrakeStatusBarColor = BrakeStatusBarColor;
        RaisePropertyChangedEvent("BrakeStatusBarColor");
      }
      if (BrakeOutputValueInKilogram != _oldBrakeOutputValueInKilogram)
      {
        _oldBrakeOutputValueInKilogram = BrakeOutputValueInKilogram;
        RaisePropertyChangedEvent("BrakeOutputValueInKilogram");
      }
      if (MaximumAllowedForce != _oldMaximumAllowedForce)
      {
        _oldMaximumAllowedForce = MaximumAllowedForce;
        RaisePropertyChangedEvent("MaximumAllowedForce");
      }
      if (CalibrationValue != _oldCalibrationValue)
      {
        _oldCalibrationValue = CalibrationValue;
        RaisePropertyChangedEvent("CalibrationValue");
      }
      if (MaximumCalibrationValue != _oldMaximumCalibrationValue)
      {
        _oldMaximumCalibrationValue = MaximumCalibrationValue;
        RaisePropertyChangedEvent("MaximumCalibrationValue");
      }
      if (CalibrationValueText != _oldCalibrationValueText)
      {
        _oldCalibrationValueText = CalibrationValueText;
        RaisePropertyChangedEvent("CalibrationValueText");
      }
      if (HandBrakeMaximumValue != _oldHandBrakeMaximumValue)
      {
        _oldHandBrakeMaximumValue = HandBrakeMaximumValue;
        RaisePropertyChangedEvent("HandBrakeMaximumValue");
      }
    }


    #region public bindables
    public bool IsDebugEnabled
    {
      get { return false; }
    }

    /// <summary>
    /// The Brake force value in kilogram.
    /// </summary>
    public double MaximumBrakeForceInKilogram
    {
      get
      {
        // During calibration the scale is the fixed device maximum; otherwise it is the maximum
        // stored in the active profile.
        if (IsCalibrating)
        {
          return _calibration.Brake.MAXIMUM_FORCE_IN_KILOGRAM;
        }
        return _calibration.Brake.ActiveProfile.MaximumCalibratedForceInKilogram;
      }
      set
      {
      }
    }

    public double MaximumAllowedForce
    {
      get
      {
        if (IsCalibrating)
        {
          // Raw 12-bit reading at which the 22 kg limit is reached, counted down from the top of
          // the range. Example: with a hypothetical RAW_VALUE_IS_KILOGRAM of 150, 4095 - 22 * 150
          // = 795; a factor of 187 or more makes it negative, and it is clamped to 0.
          double MaximumAllowedForce = MAX_TWELVE_BIT_VALUE - (MAXIMUM_ALLOWED_FORCE_IN_KILOGRAM * _calibration.Brake.RAW_VALUE_IS_KILOGRAM);
          if (MaximumAllowedForce < 0)
          {
            return 0;
          }
          return MaximumAllowedForce;
        }
        // Outside calibration this always reports 0.
        return 0;
      }
      set
      {
      }
    }

    public int CalibrationValue
    {
      get
      {
        // Raw 12-bit output during calibration, a percentage otherwise. MaximumCalibrationValue
        // switches its range between 4095 and 100 on the same flag, so a bound control keeps
        // matching units.
        if (IsCalibrating)
        {
          return _calibration.Brake.OutputValue;
        }
        return Converter.TwelveBitToPercentage(_calibration.Brake.OutputValue);
      }
      set
      {
      }
    }

    public string CalibrationValueText
    {
      get
      {
        if (IsCalibrating)
        {
          // During calibration the raw output is converted to whole kilograms (format N0, e.g. "12
          // kg"); otherwise it shows a percentage such as "45%".
          return Converter.TwelveBitToKiloGram(_calibration.Brake.OutputValue, _calibration.Brake.RAW_VALUE_IS_KILOGRAM).ToString("N0") + " kg";
        }
        return string.Format("{0}%", Converter.TwelveBitToPercentage(_calibration.Brake.OutputValue));

      }
      set
      {
      }
    }

    public int MaximumCalibrationValue
    {
      get
      {
        if (IsCalibrating)
        {
          return MAX_TWELVE_BIT_VALUE;
        }
        return MAX_PERCENTAGE_VALUE;
      }
      set
      {
      }
    }

    public int HandBrakeMaximumValue
    {
      get
      {
        return _calibration.HandBrakeMaximumValue;
      }
      set
      {
      }
    }

    public string NextSaveButtonText
    {
      // Unlike the polled values above, this property and the ones after it keep backing fields
      // and raise PropertyChanged from their setters, and only when the value really changes.
      get { return _nextSaveButtonText; }
      set
      {
        if (value != _nextSaveButtonText)
        {
          _nextSaveButtonText = value;
          RaisePropertyChangedEvent("NextSaveButtonText");
        }
      }
    }
    #endregion public bindables

    #region Calibraton Buttons
    public string CalibrationButtonText
    {
      get { return _calibrationButtonText; }
      private set
      {
        if (value != _calibrationButtonText)
        {
          _calibrationButtonText = value;
          RaisePropertyChangedEvent("CalibrationButtonText");
        }
      }
    }

    public bool IsPreviousButtonEnabled
    {
      get { return _isPreviousButtonEnabled; }
      private set
      {
        if (value != _isPreviousButtonEnabled)
        {
          _isPreviousButtonEnabled = value;
          RaisePropertyChangedEvent("IsPreviousButtonEnabled");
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
          RaisePropertyChangedEvent("IsNextButtonEnabled");
        }
      }
    }

    public bool IsCalibrating
    {
      get { return _isCalibrating; }
      private set
      {
        if (value != _isCalibrating)
        {
          _isCalibrating = value;
          RaisePropertyChangedEvent("IsCalibrating");
        }
      }
    }

    public string HandBrakeCalibrationImageStatus
    {
      get { return _handBrakeCalibrationImageStatus; }
      private set
      {
        if (value != _handBrakeCalibrationImageStatus)
        {
          _handBrakeCalibrationImageStatus = value;
          RaisePropertyChangedEvent("HandBrakeCalibrationImageStatus");
        }
      }
    }

    public string CalibrationInstructions
    {
      get { return _calibrationInstructions; }
      private set
      {
        if (value != _calibrationInstructions)
        {
          _calibrationInstructions = value;
          RaisePropertyChangedEvent("CalibrationInstructions");
        }
      }
    }
    #endregion Calibraton buttons


    #region Private methods
    private void OnCalibrationSstatusChanged(object target)
    {
      // Maps the current state to image, instructions, button text and button enablement. Each
      // state sets only the members it needs, so anything it leaves out keeps the value the
      // previous state gave it.
      switch (_calibration.CalibrationState)
      {
        case EHandBrakeV2CalibrationState.Initialization:
          {
            HandBrakeCalibrationImageStatus = IMAGA_BLANK_LOCATION;
            CalibrationInstructions = string.Empty;
            IsPreviousButtonEnabled = false;
            IsNextButtonEnabled = false;
            break;
          }
        case EHandBrakeV2CalibrationState.HandBrakeInRestPosition:
          {
            HandBrakeCalibrationImageStatus = IMAGE_MIN_LOCATION;
            CalibrationButtonText = CALIBRATION_BUTTON_CANCEL;
            CalibrationInstructions = "Make sure that the handbrake is in the rest position.";
            IsPreviousButtonEnabled = false;
            NextSaveButtonText = "Next step";
            IsNextButtonEnabled = true;
            break;

          }
        case EHandBrakeV2CalibrationState.DetermineMaxValueHandBrake:
          {
            HandBrakeCalibrationImageStatus = IMAGE_MAX_LOCATION;
            CalibrationInstructions = STEP1;
            IsPreviousButtonEnabled = true;
            NextSaveButtonText = "Next step";
            IsNextButtonEnabled = true;
            break;
          }

        // IsPreviousButtonEnabled stays as the preceding state set it, and the Next button now
        // carries the save text.
        case EHandBrakeV2CalibrationState.SendCalibrationValuesToControler:
          {
            HandBrakeCalibrationImageStatus = IMAGA_BLANK_LOCATION;
            CalibrationInstructions = "Press save to store the new calibration settings on the handbrake controller.";
            NextSaveButtonText = "Save calibration";
            IsNextButtonEnabled = true;
            break;
          }
        // Done ends the session through StopCalibration, which sees this state and reports
        // completion instead of abort.
        case EHandBrakeV2CalibrationState.Done:
          {
            HandBrakeCalibrationImageStatus = IMAGA_BLANK_LOCATION;
            StopCalibration();
            break;
          }
      }
    }

    /// <summary>
    /// One command toggles the session: when idle it starts calibrating, and while calibrating it
    /// cancels.
    /// </summary>
    private void StartCalibration()
    {
      if (!IsCalibrating)
      {
        // IsCalibrating is set before the state machine starts, so the getters already use raw and
        // kilogram units when its first state event arrives.
        IsCalibrating = true;
        _calibration.StartCalibration();
      }
      else
      {
        // The page is reset before the state machine is told to stop, so StopCalibration reads the
        // state as it was at the moment of cancelling.
        StopCalibration();
        _calibration.StopCalibration();
      }
    }

    /// <summary>
    /// Returns the page to its idle layout however the session ended: start text, blank image, both
    /// step buttons disabled, and a message chosen by whether the state reached Done.
    /// </summary>
    private void StopCalibration()
    {
      IsCalibrating = false;
      CalibrationButtonText = CALIBRATION_BUTTON_START;
      HandBrakeCalibrationImageStatus = IMAGA_BLANK_LOCATION;
      if (_calibration.CalibrationState == EHandBrakeV2CalibrationState.Done)
      {
        CalibrationInstructions = "Calibration completed";
      }
      else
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

    /// <summary>
    /// Normal enables the controls and clears any dialog. Disconnected and Detected disable the
    /// controls without a dialog. Unsupported firmware shows a warning over a blurred window. Both
    /// failure cases end a running calibration. Any other status leaves the page unchanged.
    /// </summary>
    private void HandleDeviceStatusChanged()
    {
      switch (_controller.DeviceStatus)
      {
        case LibEvremex.Enum.ESimDeviceStatus.Normal:
          IsControlsEnabled = true;
          DisableWindowsBlur();
          Content = null;
          break;
        case LibEvremex.Enum.ESimDeviceStatus.Disconnected:
        case LibEvremex.Enum.ESimDeviceStatus.Detected:
          IsControlsEnabled = false;
          DisableWindowsBlur();
          Content = null;
          if (IsCalibrating)
          {
            StopCalibration();
          }
          break;
        case LibEvremex.Enum.ESimDeviceStatus.UnsupportedFirmwareDetected:
          IsControlsEnabled = false;
          Content = new WarningDialogViewModel(EWarningDialogType.UnsupportedFirmware, LibEvremex.Sim_Handbrake_V2.SimHandbrakeV2Controller.DEVICE_NAME);
          EnableWindowBlur();
          if (IsCalibrating)
          {
            StopCalibration();
          }
          break;
      }
    }
    #endregion Private methods

    #region commands
    /// <summary>
    /// Each read of a command property builds a new DelegateCommand around the matching private
    /// method.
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
    #endregion commands

    #region properties
    /// <summary>
    /// During calibration the brush is red once the kilogram reading reaches or passes the device
    /// maximum and purple below it; outside calibration it is the shared default brush.
    /// </summary>
    public Brush BrakeStatusBarColor
    {
      get
      {
        if (IsCalibrating)
        {
          if (BrakeOutputValueInKilogram >= _calibration.Brake.MAXIMUM_FORCE_IN_KILOGRAM)
          {
            return Brushes.Red;
          }
          return Brushes.Purple;
        }
        return _defaultBarColor;
      }
    }

    /// <summary>
    /// The brush is static and shared, and it is frozen because a frozen WPF brush can be read from
    /// any thread, including the timer thread that polls BrakeStatusBarColor.
    /// </summary>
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
        // During calibration the raw ADC value is converted with the brake's raw-per-kilogram
        // factor; otherwise it is scaled linearly onto the calibrated maximum. Example: raw 2048
        // with a 20 kg profile maximum gives 2048 * 20 / 4095 ≈ 10.0 kg.
        if (IsCalibrating)
        {
          return Converter.TwelveBitToKiloGram(_calibration.Brake.RawAdcOutputValue, _calibration.Brake.RAW_VALUE_IS_KILOGRAM);
        }
        return _calibration.Brake.RawAdcOutputValue * (MaximumBrakeForceInKilogram / MAX_TWELVE_BIT_VALUE);
      }
      set
      {
      }
    }
    #endregion properties

    #region private fields
    private string _handBrakeCalibrationImageStatus = IMAGA_BLANK_LOCATION;
    private const string IMAGE_MAX_LOCATION = "/Controller Handbrake V2/Views/Images/Handbrake Max.png";
    private const string IMAGE_MIN_LOCATION = "/Controller Handbrake V2/Views/Images/Handbrake Release.png";
    private const string IMAGA_BLANK_LOCATION = "/Controller Sprint Pedal/Views/Images/Empty.png";
    private string _calibrationInstructions = null;
    private bool _isCalibrating = false;
    private string _calibrationButtonText = null;
    private const string CALIBRATION_BUTTON_START = "Start calibration";
    private const string CALIBRATION_BUTTON_CANCEL = "Cancel calibration";
    private const string STEP1 = "Set the Handbrake with desired maximum force.";
    private string _nextSaveButtonText = null;
    private bool _isPreviousButtonEnabled = false;
    private bool _isNextButtonEnabled = false;
    private const int MAX_PERCENTAGE_VALUE = 100;
    /// <summary>
    /// Top of the 12-bit ADC range, used as the raw scale maximum and as the divisor when scaling
    /// raw values to kilograms.
    /// </summary>
    private const int MAX_TWELVE_BIT_VALUE = 4095;
    /// <summary>
    /// Force limit that MaximumAllowedForce places on the raw scale.
    /// </summary>
    private const int MAXIMUM_ALLOWED_FORCE_IN_KILOGRAM = 22;
    #endregion private fields
  }
}
