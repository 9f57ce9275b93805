/*
 * Runs an interactive calibration for one shifter by plotting its live raw X/Y readings and
 * deriving threshold estimates from them. On construction it builds the plot, subscribes to
 * joystick reports and calibration messages, and asks the device for the shifter's current
 * calibration. Each report adds a point, widens the tracked range and moves the estimate
 * annotations. The annotations are both what the user sees and where FinalizeCalibrationCommand
 * reads the values it sends to the device. StartCalibrationCommand writes a neutral calibration
 * and turns raw output on; finalizing writes the derived thresholds and turns raw output off.
 * Dispose turns raw output off and unsubscribes.
 */
using System;
using System.Windows.Input;
using LibEvremex.Framework;
using LibEvremex.Sim_Wheel_One;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.Models;
using LibEvremex.Sim_Wheel_One.Protocol.Models;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using SmartControl.Controller_Wheel_One.ViewModels.Profile;
using SmartControl.ViewModels.Framework;

namespace SmartControl.Controller_Wheel_One.ViewModels.Calibration
{
    public class ShifterCalibrationWindowViewModel : ConfigurationViewModelBase, IDisposable
    {
        /// <summary>
        /// Assigned once in InitializePlotModel and then changed in place. Redraw raises a change
        /// for it so the view re-renders.
        /// </summary>
        public PlotModel CalibrationPlotModel { get; private set; }
        private readonly object _lock = new object();
        private readonly EShifterId _shifterId;
        /// <summary>
        /// Stays null until the device sends a calibration for this shifter, and gates
        /// IsRawOutputEnabledEnabled.
        /// </summary>
        private ShifterCalibration _lastShifterCalibration;
        private JoystickInputReport.RawData _lastRawData;
        private ScatterSeries _scatterSeries;
        private RectangleAnnotation _zSleepRegionAnnotation;
        private RectangleAnnotation _zSleepRegionEstimateAnnotation;
        private RectangleAnnotation _rawDataRangeAnnotation;
        private LineAnnotation _xAnnotationPointA, _yAnnotationPointA;
        private LineAnnotation _xAnnotationPoint, _yAnnotationPoint;
        private LineAnnotation _activeThresholdAnnotation;
        private LineAnnotation _inactiveThresholdAnnotation;
        /// <summary>
        /// Both axes span the full short range, which covers every raw shifter reading.
        /// </summary>
        private static readonly (int XMin, int XMax, int YMin, int YMax) PlotDimensions = (short.MinValue, short.MaxValue, short.MinValue, short.MaxValue);

        /// <summary>
        /// The plot must exist before subscribing, because the handlers write to its annotations.
        /// Subscribing before the request means the reply finds its handler already registered.
        /// </summary>
        public ShifterCalibrationWindowViewModel(SimWheelOneDongleController dongleController, EShifterId shifterId) : base(dongleController)
        {
            _shifterId = shifterId;
            InitializePlotModel();
            SubscribeToEvents();
            DongleController.SteerConfigurationInterface.RequestShifterCalibration(_shifterId);
        }

        #region Backbone

        private void SubscribeToEvents()
        {
            DongleController.JoystickInputReportReceived.Subscribe(HandleJoystickInputReport);
            DongleController.SteerConfigurationInterface.ShifterCalibrationReceived.Subscribe(HandleShifterCalibrationMessage);
        }

        private void UnsubscribeFromEvents()
        {
            DongleController.JoystickInputReportReceived.Unsubscribe(HandleJoystickInputReport);
            DongleController.SteerConfigurationInterface.ShifterCalibrationReceived.Unsubscribe(HandleShifterCalibrationMessage);
        }

        /// <summary>
        /// Uses the left shifter's axes only for EShifterId.Left; every other id reads the right
        /// shifter's axes.
        /// </summary>
        private void HandleJoystickInputReport(JoystickInputReport joystickInputReport)
        {
            _lastRawData = joystickInputReport.Raw;
            var x = _shifterId == EShifterId.Left ? _lastRawData.LeftShifterX : _lastRawData.RightShifterX;
            var y = _shifterId == EShifterId.Left ? _lastRawData.LeftShifterY : _lastRawData.RightShifterY;
            HandleNewDataPoint(x, y);
            Redraw();
        }

        private void HandleNewDataPoint(in short x, in short y)
        {
            _scatterSeries.Points.Add(new ScatterPoint(x, y));

            // Keeps only the 500 newest points: when a 501st arrives, the single oldest point is
            // removed.
            if (_scatterSeries.Points.Count > 500)
            {
                _scatterSeries.Points.RemoveRange(0, _scatterSeries.Points.Count - 500);
            }

            // The X and Y lines act as a crosshair on the latest reading.
            _xAnnotationPoint.X = x;
            _yAnnotationPoint.Y = y;

            // Point A tracks the reading with the largest x seen so far and records the y taken
            // with it. A starts at x=0, so it first moves only once a positive x arrives.
            if (x > _xAnnotationPointA.X)
            {
                _xAnnotationPointA.X = x;
                _yAnnotationPointA.Y = y;
            }

            // A MinimumX of 0 counts as unset, so the first reading sets it. For example, with a
            // minimum of 0 and x=500, the minimum becomes 500. The same holds for MaximumX below.
            if (x < _rawDataRangeAnnotation.MinimumX || _rawDataRangeAnnotation.MinimumX == 0d)
            {
                _rawDataRangeAnnotation.MinimumX = x;
            }

            if (x > _rawDataRangeAnnotation.MaximumX || _rawDataRangeAnnotation.MaximumX == 0d)
            {
                _rawDataRangeAnnotation.MaximumX = x;
            }

            // The Y bounds have no unset rule and start at 0, so the Y range always includes zero.
            if (y < _rawDataRangeAnnotation.MinimumY)
            {
                _rawDataRangeAnnotation.MinimumY = y;
            }

            if (y > _rawDataRangeAnnotation.MaximumY)
            {
                _rawDataRangeAnnotation.MaximumY = y;
            }

            // The width of the observed X range sizes the estimate. With x from -3000 to 9000 and
            // A at 9000, the delta is 12000, so the estimated sleep region begins at 9000 - 4000 =
            // 5000.
            var estimatedZSleepDelta = _rawDataRangeAnnotation.MaximumX - _rawDataRangeAnnotation.MinimumX;

            // we assume active threshold further away then inactive threshold, if neither direction is pressed (which we must take for granted?).
            _zSleepRegionEstimateAnnotation.MinimumX = _xAnnotationPointA.X - (0.3333333333333333d * estimatedZSleepDelta);
            // Both thresholds are fixed offsets below the estimated sleep start. With a start of
            // 5000, the active threshold is 2952 and the inactive threshold is 3976.
            _activeThresholdAnnotation.X = _zSleepRegionEstimateAnnotation.MinimumX - 2048;
            _inactiveThresholdAnnotation.X = _zSleepRegionEstimateAnnotation.MinimumX - 1024;

            // Resets the axes so any zoom or pan is undone and the full configured range stays
            // visible as points arrive.
            CalibrationPlotModel.ResetAllAxes();
        }

        /// <summary>
        /// Becomes true once a calibration for this shifter has arrived.
        /// </summary>
        public bool IsRawOutputEnabledEnabled => _lastShifterCalibration != null;

        /// <summary>
        /// Messages for the other shifter are ignored. The upper threshold is drawn as the region's
        /// MinimumX and the lower threshold as its MaximumX.
        /// </summary>
        private void HandleShifterCalibrationMessage(EShifterId t, ShifterCalibration calibration)
        {
            if (t != _shifterId) return;

            _lastShifterCalibration = calibration;
            _zSleepRegionAnnotation.MinimumX = calibration.UpperSleepThreshold;
            _zSleepRegionAnnotation.MaximumX = calibration.LowerSleepThreshold;
            Redraw();
            OnPropertiesChanged(nameof(IsRawOutputEnabledEnabled));
        }

        private bool _isRawOutputEnabled;
        /// <summary>
        /// The device command is sent only when RaiseAndSetIfChanged returns true, so setting the
        /// same value again does not resend it.
        /// </summary>
        public bool IsRawOutputEnabled
        {
            get => _isRawOutputEnabled;
            set
            {
                if (RaiseAndSetIfChanged(ref _isRawOutputEnabled, value))
                {
                    DongleController.SteerConfigurationInterface.SetRawShifterOutput(_shifterId, _isRawOutputEnabled);
                }
            }
        }

        /// <summary>
        /// InvalidatePlot(true) makes the plot pick up changed series data, and the property change
        /// prompts the bound view to refresh.
        /// </summary>
        private void Redraw()
        {
            CalibrationPlotModel.InvalidatePlot(true);
            OnPropertyChanged(nameof(CalibrationPlotModel));
        }
        #endregion

        #region Input handling

        /// <summary>
        /// A new command object is created on every get. It writes a calibration with zero
        /// thresholds and both sleep thresholds at short.MaxValue, enables raw output, and sends
        /// both with Apply.
        /// </summary>
        public ICommand StartCalibrationCommand =>
            new DelegateCommand(() =>
            {
                DongleController.SteerConfigurationInterface
                    .SetShifterCalibration(_shifterId,
                        new ShifterCalibration
                        {
                            DirectionThreshold = 0,
                            ActiveThreshold = 0,
                            InactiveThreshold = 0,
                            UpperSleepThreshold = short.MaxValue,
                            LowerSleepThreshold = short.MaxValue
                        })
                    .SetRawShifterOutput(_shifterId, true)
                    .Apply();
                // Sets the backing field rather than the property, because going through the
                // setter would send SetRawShifterOutput a second time. The notification then
                // updates the UI.
                _isRawOutputEnabled = true;
                OnPropertyChanged(nameof(IsRawOutputEnabled));
            });

        /// <summary>
        /// Reads the thresholds from the annotation positions as they stand now. Casting each value
        /// to short drops the fractional part. The direction threshold is point A's y, and the
        /// lower sleep threshold is the estimate's left edge.
        /// </summary>
        public ICommand FinalizeCalibrationCommand =>
            new DelegateCommand(() =>
            {
                DongleController.SteerConfigurationInterface
                    .SetShifterCalibration(_shifterId,
                        new ShifterCalibration
                        {
                            ActiveThreshold = (short)_activeThresholdAnnotation.X,
                            InactiveThreshold = (short)_inactiveThresholdAnnotation.X,
                            DirectionThreshold = (short)_yAnnotationPointA.Y,
                            LowerSleepThreshold = (short)_zSleepRegionEstimateAnnotation.MinimumX,
                            UpperSleepThreshold = short.MaxValue,
                        })
                    .SetRawShifterOutput(_shifterId, false)
                    .Apply();
                // Same reason as in StartCalibrationCommand: the field is set directly because raw
                // output was already turned off in the chain above.
                _isRawOutputEnabled = false;
                OnPropertyChanged(nameof(IsRawOutputEnabled));
            });
        #endregion


        #region Plot handling


        /// <summary>
        /// The starting annotation values matter to HandleNewDataPoint: zeros in the raw range mark
        /// X as unset, and A starts at x=0.
        /// </summary>
        private void InitializePlotModel()
        {
            lock (_lock)
            {
                CalibrationPlotModel = new PlotModel
                {
                    PlotAreaBorderColor = OxyColors.Transparent,
                    PlotAreaBorderThickness = new OxyThickness(0, 0, 0, 0),
                    Axes =
                    {
                        new LinearAxis // horizontal dimension of input
                        {
                            Position = AxisPosition.Bottom,
                            Minimum = PlotDimensions.XMin,
                            Maximum = PlotDimensions.XMax,
                            Key = "Horizontal"
                        },
                        new LinearAxis // vertical dimension of input
                        {
                            Position = AxisPosition.Left,
                            Minimum = PlotDimensions.YMin,
                            Maximum = PlotDimensions.YMax,
                            Key = "Vertical"
                        }
                    }
                };

                _zSleepRegionAnnotation = new RectangleAnnotation
                {
                    MinimumX = 0,
                    MaximumX = 0,
                    MinimumY = short.MinValue,
                    MaximumY = short.MaxValue,
                    Fill = OxyColor.FromAColor(65, OxyColors.DarkBlue),
                    StrokeThickness = 0
                };

                // Starts with zero width at short.MaxValue, so nothing is visible until the first
                // reading moves its left edge.
                _zSleepRegionEstimateAnnotation = new RectangleAnnotation
                {
                    MinimumX = short.MaxValue,
                    MaximumX = short.MaxValue,
                    MinimumY = short.MinValue,
                    MaximumY = short.MaxValue,
                    Fill = OxyColor.FromAColor(32, OxyColors.HotPink),
                    StrokeThickness = 0
                };

                _rawDataRangeAnnotation = new RectangleAnnotation
                {
                    MinimumX = 0,
                    MaximumX = 0,
                    MinimumY = 0,
                    MaximumY = 0,
                    Fill = OxyColor.FromAColor(45, OxyColors.Black),
                    StrokeThickness = 0.5,
                    Stroke = OxyColor.FromAColor(128, OxyColors.Aqua)
                };

                _xAnnotationPointA = new LineAnnotation
                {
                    StrokeThickness = 1,
                    Text = "A[x]",
                    Type = LineAnnotationType.Vertical,
                    X = 0,
                    Y = 0,
                    Color = OxyColor.FromAColor(128, OxyColors.DarkBlue)
                };

                // Starts at ushort.MaxValue, which is above the vertical axis maximum of
                // short.MaxValue, so the line stays off-screen until the first update.
                _yAnnotationPointA = new LineAnnotation
                {
                    StrokeThickness = 1,
                    Text = "A[y]",
                    Type = LineAnnotationType.Horizontal,
                    X = 0,
                    Y = ushort.MaxValue,
                    Color = OxyColor.FromAColor(128, OxyColors.DarkBlue)
                };

                _xAnnotationPoint = new LineAnnotation
                {
                    StrokeThickness = 1,
                    Text = "X",
                    Type = LineAnnotationType.Vertical,
                    X = 0,
                    Y = 0,
                    Color = OxyColor.FromAColor(128, OxyColors.DarkGreen)
                };

                // Starts off-screen for the same reason as A[y].
                _yAnnotationPoint = new LineAnnotation
                {
                    StrokeThickness = 1,
                    Text = "Y",
                    Type = LineAnnotationType.Horizontal,
                    X = 0,
                    Y = ushort.MaxValue,
                    Color = OxyColor.FromAColor(128, OxyColors.DarkGreen)
                };

                _activeThresholdAnnotation = new LineAnnotation
                {
                    StrokeThickness = 1,
                    Text = "Active",
                    Type = LineAnnotationType.Vertical,
                    X = 0,
                    Y = 0,
                    Color = OxyColor.FromAColor(172, OxyColors.Red)
                };

                _inactiveThresholdAnnotation = new LineAnnotation
                {
                    StrokeThickness = 1,
                    Text = "Inactive",
                    Type = LineAnnotationType.Vertical,
                    X = 0,
                    Y = 0,
                    Color = OxyColor.FromAColor(128, OxyColors.Red)
                };

                _scatterSeries = new ScatterSeries
                {
                    MarkerFill = OxyColor.FromRgb(255, 64, 32),
                    MarkerSize = 2,
                    MarkerType = MarkerType.Circle,
                };

                CalibrationPlotModel.Series.Add(_scatterSeries);
                CalibrationPlotModel.Annotations.Add(_zSleepRegionAnnotation);
                CalibrationPlotModel.Annotations.Add(_zSleepRegionEstimateAnnotation);
                CalibrationPlotModel.Annotations.Add(_rawDataRangeAnnotation);
                CalibrationPlotModel.Annotations.Add(_xAnnotationPointA);
                CalibrationPlotModel.Annotations.Add(_yAnnotationPointA);
                CalibrationPlotModel.Annotations.Add(_xAnnotationPoint);
                CalibrationPlotModel.Annotations.Add(_yAnnotationPoint);
                CalibrationPlotModel.Annotations.Add(_activeThresholdAnnotation);
                CalibrationPlotModel.Annotations.Add(_inactiveThresholdAnnotation);
            }
        }
        #endregion

        /// <summary>
        /// Goes through the property rather than the field, so the device is told to stop raw
        /// output if it was on; if it was already off, nothing is sent. Unsubscribing afterwards
        /// stops further reports from reaching the handlers.
        /// </summary>
        public override void Dispose()
        {
            IsRawOutputEnabled = false;
            UnsubscribeFromEvents();
        }
    }
}
