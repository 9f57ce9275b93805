/*
 * Calibrates one clutch by plotting its raw X/Y samples and fitting a circle through three tracked
 * points. The constructor builds the OxyPlot chart, subscribes to joystick reports and calibration
 * messages, and then asks the dongle for this clutch's stored calibration. Each report plots one
 * sample, keeps the last 100 and updates point A (lowest Y), point B (farthest from A) and point D
 * (largest mean distance from A and B). Start clears the points and sends an open calibration with
 * raw output on. Finalize fits the circle and sends offsets, sleep bounds and angles with raw
 * output off, and received calibrations redraw the sleep regions.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Windows.Input;
using LibEvremex.Framework;
using LibEvremex.Sim_Wheel_One;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.Models;
using LibEvremex.Sim_Wheel_One.Protocol.Models;
using LibEvremex.Util;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using SmartControl.Controller_Wheel_One.ViewModels.Profile;
using SmartControl.ViewModels;
using SmartControl.ViewModels.Framework;

namespace SmartControl.Controller_Wheel_One.ViewModels.Calibration;

public class ClutchCalibrationWindowViewModel : ConfigurationViewModelBase, IDisposable
{
    /// <summary>
    /// Picks the clutch: cast to byte, 0 reads the left clutch values and any other value reads the
    /// right ones. It also filters incoming calibration messages and is written to OutputAxis on
    /// reconfigure.
    /// </summary>
    private readonly EClutchId _clutchId;
    private JoystickInputReport.RawData _lastRawData;
    /// <summary>
    /// Stays null until a calibration message for this clutch arrives, and HasClutchCalibration is
    /// derived from it.
    /// </summary>
    private ClutchCalibration? _lastClutchCalibration;

    /// <summary>
    /// Starts at Idle, and its setter only accepts the transitions allowed by
    /// IsStatusChangeAllowed.
    /// </summary>
    private EStatus                 _status = EStatus.Idle;
    /// <summary>
    /// These null! fields are all assigned in InitializePlotModel. The constructor calls it before
    /// subscribing, so the report and calibration handlers never see them unset.
    /// </summary>
    private ScatterSeries           _scatterSeries               = null!;
    private RectangleAnnotation     _zSleepRegionAnnotation      = null!;
    private RectangleAnnotation     _ySleepRegionAnnotation      = null!;
    /// <summary>
    /// The X of each vertical line and the Y of each horizontal line also hold the tracked point's
    /// coordinates. The start value ushort.MaxValue (65535) lies above any short sample, so the
    /// first sample always replaces A.
    /// </summary>
    private LineAnnotation          _xAnnotationPointA           = null!;
    private LineAnnotation          _yAnnotationPointA           = null!;
    /// <summary>
    /// Largest distance from A seen so far. Any sample farther than this becomes B, and Start
    /// resets it to 0.
    /// </summary>
    private double                  _distancePointAPointB;
    private LineAnnotation          _xAnnotationPointB           = null!;
    private LineAnnotation          _yAnnotationPointB           = null!;
    /// <summary>
    /// Largest mean distance from A and B seen so far, below the 20000 cap. Start resets it to 0.
    /// </summary>
    private double                  _avgDistancePointDPointAPointB;
    private LineAnnotation          _xAnnotationPointD           = null!;
    private LineAnnotation          _yAnnotationPointD           = null!;
    /// <summary>
    /// Null until the first successful finalize. Both commands remove it before adding a new one,
    /// so at most one fitted circle is shown.
    /// </summary>
    private EllipseAnnotation       _ellipseAnnotation;
    private bool                    _isRawOutputEnabled;

    private readonly object _lock = new();

    /// <summary>
    /// The plot must exist before subscribing because the handlers write to its annotations. The
    /// request is sent after subscribing so that the reply reaches HandleClutchCalibrationMessage.
    /// </summary>
    public ClutchCalibrationWindowViewModel(SimWheelOneDongleController dongleController, EClutchId clutchId)
        : base(dongleController)
    {
        _clutchId = clutchId;
        InitializePlotModel();
        SubscribeToEvents();
        DongleController.SteerConfigurationInterface
                        .RequestClutchCalibration(_clutchId);
    }

    private void SubscribeToEvents()
    {
        DongleController.JoystickInputReportReceived
                        .Subscribe(HandleJoystickInputReport);
        DongleController.SteerConfigurationInterface
                        .ClutchCalibrationReceived.Subscribe(
                             HandleClutchCalibrationMessage);
    }

    private void UnsubscribeFromEvents()
    {
        DongleController.JoystickInputReportReceived
                        .Unsubscribe(HandleJoystickInputReport);
        DongleController.SteerConfigurationInterface
                        .ClutchCalibrationReceived.Unsubscribe(
                             HandleClutchCalibrationMessage);
    }

    /// <summary>
    /// A new DelegateCommand is built on every get. Running it removes the fitted circle, resets
    /// the tracked points and sends an open calibration.
    /// </summary>
    public ICommand StartCalibrationCommand => new DelegateCommand(
        () =>
        {
            if (_ellipseAnnotation != null)
            {
                CalibrationPlotModel.Annotations.Remove(_ellipseAnnotation);
            }

            // Points A, B and D and their running distances start over, so samples from before
            // this capture take no part in the fit.
            _xAnnotationPointA.X = _yAnnotationPointA.Y = ushort.MaxValue;
            _xAnnotationPointB.X = _yAnnotationPointB.Y = ushort.MaxValue;
            _xAnnotationPointD.X = _yAnnotationPointD.Y = ushort.MaxValue;
            _distancePointAPointB = 0;
            _avgDistancePointDPointAPointB = 0;

            // Sleep bounds are set to the ends of the short range, both offsets to 0 and the angle
            // span to 0..20000. In the 1/10000 rad scale used below, 20000 is 2 rad. Raw output is
            // switched on in the same Apply batch, so the following reports carry unprocessed X/Y.
            DongleController.SteerConfigurationInterface.SetClutchCalibration(
                                _clutchId,
                                new ClutchCalibration
                                {
                                    SleepYAxisUpperBound = short.MinValue,
                                    SleepYAxisLowerBound = short.MinValue,
                                    SleepZAxisUpperBound = short.MaxValue,
                                    SleepZAxisLowerBound = short.MaxValue,
                                    XOffset = 0,
                                    YOffset = 0,
                                    StartAngle = 0,
                                    EndAngle = 20000,
                                })
                            .SetRawClutchOutput(_clutchId, true)
                            .Apply();
        });

    public ICommand FinalizeCalibrationCommand => new DelegateCommand(
        () =>
        {
            // This only changes the view-model flag. Raw output on the device is turned off by the
            // SetRawClutchOutput call in the batch below.
            IsRawOutputEnabled = false;

            if (_ellipseAnnotation != null)
            {
                CalibrationPlotModel.Annotations.Remove(_ellipseAnnotation);
            }

            // FindCircleParams throws for duplicate or collinear points, which happens when the
            // clutch has not moved far enough yet. Nothing is sent then, and the capture goes on.
            var z1 = new Complex(_xAnnotationPointA.X, _yAnnotationPointA.Y);
            // The order matters: A is the start point, B the end point and D the point between
            // them, as FindCircleParams expects.
            var z2 = new Complex(_xAnnotationPointB.X, _yAnnotationPointB.Y);
            var z3 = new Complex(_xAnnotationPointD.X, _yAnnotationPointD.Y);

            Circle circle;
            try
            {
                circle = FindCircleParams(z1, z2, z3);
            }
            catch (ArgumentException)
            {
                return;
            }
            // EllipseAnnotation is placed by its center and full size, so width and height are
            // twice the fitted radius.
            _ellipseAnnotation = new EllipseAnnotation
                                 {
                                     X = circle.CenterX,
                                     Y = circle.CenterY,
                                     Width = circle.Radius * 2,
                                     Height = circle.Radius * 2,
                                     StrokeThickness = 1.5,
                                     Stroke = OxyColor.FromAColor(
                                                 128,
                                                 OxyPlot.OxyColors
                                                        .DeepPink),
                                     Fill = OxyColor.FromAColor(
                                         75,
                                         OxyPlot.OxyColors.DodgerBlue),
                                 };
            CalibrationPlotModel.Annotations.Add(_ellipseAnnotation);


            // A's X relative to the fitted center, which feeds the start angle.
            double xx1 = _xAnnotationPointA.X - circle.CenterX;
            // Atan2 is measured from the fitted center, and adding π/2 makes a point straight
            // below the center read 0. The result is scaled to 1/10000 rad: a point straight to
            // the right of the center gives (0 + π/2)·10000 ≈ 15707. A point just left of straight
            // below would give a negative angle, which is taken as 0.
            ushort angle1 = (ushort) Math.Max(0.0, (Math.Atan2(
                                         _yAnnotationPointA.Y - circle.CenterY,
                                         xx1)
                                       + (Math.PI / 2.0)) * 10000.0);

            // The end angle is computed the same way for B. Example: B straight above the center
            // gives (π/2 + π/2)·10000 ≈ 31415. Atan2 returns at most π, so the result stays under
            // about 47124 and fits in a ushort.
            double xx2 = _xAnnotationPointB.X - circle.CenterX;
            ushort angle2 = (ushort) Math.Max(0.0, (Math.Atan2(
                                         _yAnnotationPointB.Y - circle.CenterY,
                                         xx2)
                                       + (Math.PI / 2.0)) * 10000.0);

            // The offsets negate the fitted center so the center moves to the origin. The sleep
            // bounds sit 768 beyond A. Example: A = (1000, −20000) gives SleepYAxisUpperBound
            // −19232 and SleepZAxisLowerBound 232. Raw output is switched off in the same batch.
            DongleController.SteerConfigurationInterface.SetClutchCalibration(
                                _clutchId,
                                new ClutchCalibration
                                {
                                    SleepYAxisUpperBound = (short)
                                        (_yAnnotationPointA.Y + 768.0),
                                    SleepYAxisLowerBound = short.MinValue,
                                    SleepZAxisUpperBound = short.MaxValue,
                                    SleepZAxisLowerBound = (short)
                                        (_xAnnotationPointA.X
                                         - 768.0),
                                    XOffset = (short) -circle.CenterX,
                                    YOffset = (short) -circle.CenterY,
                                    StartAngle = angle1,
                                    EndAngle = angle2,
                                })
                            .SetRawClutchOutput(_clutchId, false)
                            .Apply();
        });

    /// <summary>
    /// Writes a fixed analog clutch setup and spline to the active profile's primary layer, as done
    /// in SetClutchConfiguration.
    /// </summary>
    public ICommand ReconfigureClutchCommand
        => new DelegateCommand(SetClutchConfiguration);

    /// <summary>
    /// Mirrors HasClutchCalibration. HandleClutchCalibrationMessage raises its change notification
    /// together with HasClutchCalibration.
    /// </summary>
    public bool IsRawOutputEnabledEnabled => HasClutchCalibration;

    /// <summary>
    /// The setter only stores the value and notifies bindings. The value is sent to the device when
    /// SetClutchConfiguration runs.
    /// </summary>
    public bool IsRawOutputEnabled
    {
        get => _isRawOutputEnabled;
        set => this.RaiseAndSetIfChanged( ref _isRawOutputEnabled, value);
    }

    /// <summary>
    /// Runs for every joystick report. It updates A, then B, then D against the new sample, appends
    /// the sample to the scatter series and redraws.
    /// </summary>
    private void HandleJoystickInputReport(
        JoystickInputReport joystickInputReport)
    {
        _lastRawData = joystickInputReport.Raw;

        short x = (byte) _clutchId == 0
            ? _lastRawData.LeftClutchX
            : _lastRawData.RightClutchX;

        short y = (byte) _clutchId == 0
            ? _lastRawData.LeftClutchY
            : _lastRawData.RightClutchY;

        // A is the sample with the lowest Y. The strict less-than keeps the earlier sample when Y
        // ties.
        if (y < _yAnnotationPointA.Y)
        {
            _xAnnotationPointA.X = x;
            _yAnnotationPointA.Y = y;
        }

        // The distance is measured from A after its update. When this sample has just become A the
        // distance is 0, so B does not change on that report.
        double distance = MathUtil.EuclidianDistance(
            _xAnnotationPointA.X,
            _yAnnotationPointA.Y,
            x,
            y);

        if (distance > _distancePointAPointB)
        {
            _xAnnotationPointB.X = x;
            _yAnnotationPointB.Y = y;

            _distancePointAPointB = distance;
        }

        // Mean of the sample's distances to A and B. Example: A = (0,0), B = (10000,0) and a
        // sample (5000,5000) give 7071 to each, so the mean is 7071.
        double avgDistanceD =
            (MathUtil.EuclidianDistance(
                 _xAnnotationPointA.X,
                 _yAnnotationPointA.Y,
                 x,
                 y)
             + MathUtil.EuclidianDistance(
                 _xAnnotationPointB.X,
                 _yAnnotationPointB.Y,
                 x,
                 y))
            / 2.0;

        // Samples whose mean distance reaches 20000 never become D. Otherwise the largest mean
        // wins.
        if (avgDistanceD < 20000 && avgDistanceD > _avgDistancePointDPointAPointB)
        {
            _xAnnotationPointD.X = x;
            _yAnnotationPointD.Y = y;

            _avgDistancePointDPointAPointB = avgDistanceD;
        }

        _scatterSeries.Points.Add(new ScatterPoint(x, y));

        // Only the newest 100 samples are plotted. RemoveRange drops the oldest from the front, so
        // with 101 points one is removed.
        if (_scatterSeries.Points.Count > 100)
        {
            _scatterSeries.Points.RemoveRange(
                0,
                _scatterSeries.Points.Count - 100);
        }

        Redraw();
    }

    /// <summary>
    /// InvalidatePlot(true) makes OxyPlot re-read series data, and the property notification makes
    /// the bound view refresh.
    /// </summary>
    private void Redraw()
    {
        CalibrationPlotModel.InvalidatePlot(true);
        OnPropertyChanged(nameof(CalibrationPlotModel));
    }

    public bool HasClutchCalibration => _lastClutchCalibration is not null;

    /// <summary>
    /// Calibration messages for the other clutch are ignored. A matching one is stored and drawn as
    /// the two sleep rectangles.
    /// </summary>
    private void HandleClutchCalibrationMessage(
        EClutchId t,
        ClutchCalibration calibration)
    {
        if (t != _clutchId)
        {
            return;
        }

        _lastClutchCalibration = calibration;

        // The Y region spans the full width between the Y bounds. The Z region spans the full
        // height between the Z bounds placed on the X axis.
        _ySleepRegionAnnotation.MinimumY = _lastClutchCalibration.SleepYAxisLowerBound;
        _ySleepRegionAnnotation.MaximumY = _lastClutchCalibration.SleepYAxisUpperBound;
        _zSleepRegionAnnotation.MaximumX = _lastClutchCalibration.SleepZAxisLowerBound;
        _zSleepRegionAnnotation.MinimumX = _lastClutchCalibration.SleepZAxisUpperBound;

        Redraw();
        // Both properties are computed from _lastClutchCalibration, so bindings must be told
        // explicitly that they changed.
        OnPropertiesChanged(
            nameof(HasClutchCalibration),
            nameof(IsRawOutputEnabledEnabled));
    }

    public PlotModel CalibrationPlotModel { get; private set; } = null!;

    /// <summary>
    /// A disallowed transition is dropped silently, and no change notification is raised.
    /// </summary>
    public EStatus Status
    {
        get => _status;
        set
        {
            if (IsStatusChangeAllowed(in value))
            {
                this.RaiseAndSetIfChanged( ref _status, value);
            }
        }
    }

    /// <summary>
    /// Allowed moves are Idle→RequestingData, RequestingData→Idle, and RequestingData→Calibrating
    /// only once a calibration has been received. Calibrating may go to Done or Idle. Done accepts
    /// nothing.
    /// </summary>
    private bool IsStatusChangeAllowed(
        in EStatus newStatus) => _status switch
                                 {
                                     EStatus.Idle => newStatus
                                      is EStatus.RequestingData,
                                     EStatus.RequestingData => newStatus switch
                                         {
                                             EStatus.Idle => true,
                                             EStatus.Calibrating =>
                                                 HasClutchCalibration,
                                             _ => false,
                                         },
                                     EStatus.Calibrating => newStatus
                                      is EStatus.Done
                                      or EStatus.Idle,
                                     EStatus.Done => false,
                                     _ => false,
                                 };

    /// <summary>
    /// The center is truncated to short when FindCircleParams builds the circle. The radius stays a
    /// double.
    /// </summary>
    private struct Circle
    {
        public short CenterX;
        public short CenterY;
        public double Radius;
    }

    public enum EStatus
    {
        Idle,
        RequestingData,
        Calibrating,
        Done
    }

    /// <summary>
    /// Both axes run from −32768 to 32768 to cover the whole short sample range. The sleep
    /// rectangles start with zero width or height and the point lines start at 65535, off the
    /// visible range, until data arrives.
    /// </summary>
    private void InitializePlotModel()
    {
        lock (_lock)
        {
            CalibrationPlotModel = new PlotModel
                                   {
                                       PlotAreaBorderColor = OxyColors
                                          .Transparent,
                                       PlotAreaBorderThickness =
                                           new OxyThickness(0, 0, 0, 0),
                                       Axes =
                                       {
                                           new LinearAxis
                                           {
                                               Position = AxisPosition
                                                  .Bottom,
                                               Minimum = short.MinValue,
                                               Maximum = 32768,
                                               Key = "Horizontal",
                                           },
                                           new LinearAxis
                                           {
                                               Position = AxisPosition.Left,
                                               Minimum = short.MinValue,
                                               Maximum = 32768,
                                               Key = "Vertical",
                                           },
                                       },
                                   };

            _zSleepRegionAnnotation = new RectangleAnnotation
                                      {
                                          MinimumX = 0, MaximumX = 0,
                                          MinimumY = short.MinValue,
                                          MaximumY = 32768,
                                          Fill = OxyColor.FromAColor(
                                              65,
                                              OxyColors
                                                 .DarkBlue),
                                          StrokeThickness = 0,
                                      };

            _ySleepRegionAnnotation = new RectangleAnnotation
                                      {
                                          MinimumX = short.MinValue,
                                          MaximumX = 32768,
                                          MinimumY = 0, MaximumY = 0,
                                          Fill = OxyColor.FromAColor(
                                              65,
                                              OxyColors.DarkGreen),
                                          StrokeThickness = 0,
                                      };

            _xAnnotationPointA = new LineAnnotation
                                 {
                                     StrokeThickness = 1,
                                     Text = "A[x]",
                                     Type = LineAnnotationType.Vertical,
                                     X = ushort.MaxValue,
                                     Y = 0,
                                     Color = OxyColor.FromAColor(
                                         128,
                                         OxyColors.DarkBlue),
                                 };

            _yAnnotationPointA = new LineAnnotation
                                 {
                                     StrokeThickness = 1,
                                     Text = "A[y]",
                                     Type = LineAnnotationType.Horizontal,
                                     X = 0,
                                     Y = ushort.MaxValue,
                                     Color = OxyColor.FromAColor(
                                         128,
                                         OxyColors.DarkBlue),
                                 };

            _xAnnotationPointB = new LineAnnotation
                                 {
                                     StrokeThickness = 1,
                                     Text = "B[x]",
                                     Type = LineAnnotationType.Vertical,
                                     X = ushort.MaxValue,
                                     Y = 0,
                                     Color = OxyColor.FromAColor(
                                         128,
                                         OxyColors.DeepPink),
                                 };

            _yAnnotationPointB = new LineAnnotation
                                 {
                                     StrokeThickness = 1,
                                     Text = "B[y]",
                                     Type = LineAnnotationType.Horizontal,
                                     X = 0,
                                     Y = ushort.MaxValue,
                                     Color = OxyColor.FromAColor(
                                         128,
                                         OxyColors.DeepPink),
                                 };

            _xAnnotationPointD = new LineAnnotation
                                 {
                                     StrokeThickness = 1,
                                     Text = "D[x]",
                                     Type = LineAnnotationType.Vertical,
                                     X = ushort.MaxValue,
                                     Y = 0,
                                     Color = OxyColor.FromAColor(
                                         128,
                                         OxyColors.DarkViolet),
                                 };

            _yAnnotationPointD = new LineAnnotation
                                 {
                                     StrokeThickness = 1,
                                     Text = "D[y]",
                                     Type = LineAnnotationType.Horizontal,
                                     X = 0,
                                     Y = ushort.MaxValue,
                                     Color = OxyColor.FromAColor(
                                         128,
                                         OxyColors.DarkViolet),
                                 };


            _scatterSeries = new ScatterSeries
                             {
                                 MarkerFill = OxyColor.FromRgb(255, 64, 32),
                                 MarkerSize = 2,
                                 MarkerType = MarkerType.Circle,
                             };

            CalibrationPlotModel.Series.Add(_scatterSeries);

            CalibrationPlotModel.Annotations.Add(_zSleepRegionAnnotation);
            CalibrationPlotModel.Annotations.Add(_ySleepRegionAnnotation);
            CalibrationPlotModel.Annotations.Add(_xAnnotationPointA);
            CalibrationPlotModel.Annotations.Add(_yAnnotationPointA);
            CalibrationPlotModel.Annotations.Add(_xAnnotationPointB);
            CalibrationPlotModel.Annotations.Add(_yAnnotationPointB);
            CalibrationPlotModel.Annotations.Add(_xAnnotationPointD);
            CalibrationPlotModel.Annotations.Add(_yAnnotationPointD);
        }
    }

    /// <summary>
    /// Finds the circle through three points using complex numbers. Example: z1 = 0, z2 = 2, z3 =
    /// 1+i gives w = 0.5+0.5i and |w|² = 0.5, so center = 2·(0.5i)/(2i·0.5) + 0 = 1 and the radius
    /// is 1.
    /// </summary>
    private static Circle FindCircleParams(
        Complex z1,
        Complex z2,
        Complex z3)
    {
        // z1 is the point where start angle is
        // z2 is the point where stop angle is
        // z3 is the middle point between z2 and z1

        if (z1 == z2 || z2 == z3 || z3 == z1)
        {
            throw new ArgumentException("Similar points.");
        }

        Complex w = (z3 - z1) / (z2 - z1);
        // The imaginary part of w measures how far z3 lies from the line z1–z2, relative to the
        // length of z1–z2. Values up to 1e-4 count as a straight line.
        if (Math.Abs(w.Imaginary) <= 1e-4)
        {
            throw new ArgumentException("Points are collinear");
        }

        Complex center = (z2 - z1) * (w - (Complex.Abs(w) * Complex.Abs(w)))
                         / (new Complex(0, 2) * w.Imaginary)
                         + z1;

        // The radius is measured from z1 to the untruncated center. The center stored as short can
        // therefore differ from it by less than one unit per axis.
        double radius = Complex.Abs(z1 - center);
        return new()
               {
                   CenterX = (short) center.Real,
                   CenterY = (short) center.Imaginary,
                   Radius = radius,
               };
    }

    /// <summary>
    /// Clears the raw-output flag locally and detaches both handlers, so the dongle controller
    /// stops calling into this view model.
    /// </summary>
    public override void Dispose()
    {
        IsRawOutputEnabled = false;
        UnsubscribeFromEvents();
    }

    /// <summary>
    /// Reads the primary-layer clutch from the active profile and sets it to analog output on its
    /// own axis. The full-scale deadzones are 65535/20 = 3276 at the bottom and 65535 − 3276 =
    /// 62259 at the top. This is sent together with the current raw-output flag.
    /// </summary>
    private void SetClutchConfiguration()
    {
        var clutch = DongleController.ActiveProfile.GetClutch(
            _clutchId,
            ELayer.Primary);

        clutch.OutputAxis = (byte) _clutchId;
        clutch.OutputType = EClutchOutputType.Analog;
        clutch.DeadzoneBottomType = EDeadzoneType.FullScale;
        clutch.DeadzoneTopType = EDeadzoneType.FullScale;
        clutch.DeadzoneBottom = ushort.MaxValue / 20;
        clutch.DeadzoneTop = ushort.MaxValue - (ushort.MaxValue / 20);

        DongleController.SteerConfigurationInterface
                        .SetClutchConfiguration(clutch, ELayer.Primary)
                        .SetRawClutchOutput(_clutchId, _isRawOutputEnabled)
                        .Apply();

        // The spline segments are sent as a separate Apply batch after the clutch setup. Segment
        // positions: Segment1 at 65535/5 = 13107, then 65535/4 times 1, 2 and 3 truncated to
        // 16383, 32767 and 49151, and Segment5 at 65535.
        DongleController.SteerConfigurationInterface.SetSplineConfiguration(
                             _clutchId,
                             ELayer.Primary,
                             new(
                                 ESplineSegmentIndex.Segment1,
                                 ushort.MaxValue / 5,
                                 0.1f,
                                 0.1f,
                                 0,
                                 0))
                        .SetSplineConfiguration(
                             _clutchId,
                             ELayer.Primary,
                             new(
                                 ESplineSegmentIndex.Segment2,
                                 (ushort) (ushort.MaxValue / 4.0f * 1),
                                 0.0f,
                                 0.0f,
                                 0,
                                 0))
                        .SetSplineConfiguration(
                             _clutchId,
                             ELayer.Primary,
                             new(
                                 ESplineSegmentIndex.Segment3,
                                 (ushort) (ushort.MaxValue / 4.0f * 2),
                                 0.0f,
                                 0.0f,
                                 0,
                                 0))
                        .SetSplineConfiguration(
                             _clutchId,
                             ELayer.Primary,
                             new(
                                 ESplineSegmentIndex.Segment4,
                                 (ushort) (ushort.MaxValue / 4.0f * 3),
                                 0f,
                                 0f,
                                 0,
                                 0))
                        .SetSplineConfiguration(
                             _clutchId,
                             ELayer.Primary,
                             new(
                                 ESplineSegmentIndex.Segment5,
                                 ushort.MaxValue,
                                 0.0f,
                                 0.0f,
                                 0,
                                 0))
                        .SetSplineConfiguration(
                             _clutchId,
                             ELayer.Primary,
                             new(
                                 ESplineSegmentIndex.Segment5,
                                 ushort.MaxValue,
                                 0.0f,
                                 0.0f,
                                 0,
                                 0))
                        .Apply();
    }
}
