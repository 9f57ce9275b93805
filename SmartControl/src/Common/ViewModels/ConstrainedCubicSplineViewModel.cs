/*
 * Shows a six-point curve at x = 0, 20, …, 100 in an OxyPlot graph and draws a CubicSpline through
 * the points. The user edits the points by dragging, and device code sets them. The mouse handlers
 * hit-test the points, show a green hover marker or a red drag marker, and rebuild the spline on
 * each drag step. Changes only set a volatile redraw flag, and a 30 fps timer invalidates the plot
 * when the flag is set. User edits restart a one-shot 500 ms timer whose expiry raises
 * UserChangedSpline, so a burst of edits yields one notification.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using LibEvremex.Framework;
using LibEvremex.Util;
using OxyPlot;
using SmartControl.Common.Util;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using Color = System.Windows.Media.Color;

namespace SmartControl.Common.ViewModels
{
    public class ConstrainedCubicSplineViewModel : INotifyPropertyChanged, IDisposable
    {
        public EventWrapper<CubicSpline> UserChangedSpline { get; } = new EventWrapper<CubicSpline>();

        public EventWrapper SplineRecalculated { get; } =  new EventWrapper();

        public ConstrainedCubicSplineViewModel()
        {
            // The plot model is built before the timers because the redraw handler uses PlotModel.
            InitializePlotModel();

            _graphRedrawTimer = new Timer
            {
                Interval = 1000.0 / GraphFps,
                AutoReset = true,
                Enabled = true
            };

            _graphRedrawTimer.Elapsed += GraphRedrawTimerOnElapsed;
            
            // One-shot debounce timer that stays off until a user edit restarts it.
            _userChangedSplineTimer = new Timer
            {
                Interval = UserChangedDelay,
                AutoReset = false,
                Enabled = false
            };
            _userChangedSplineTimer.Elapsed += UserChangedSplineTimerElapsed;

            RequestGraphRedraw();
        }

        public PlotModel PlotModel { get; private set; }

        /// <summary>
        /// The key set never changes after initialization, since every writer uses the six existing
        /// x values.
        /// </summary>
        public List<double> CurrentCurve => _draggablePoints.Values.ToList();

        public void Dispose()
        {
            _graphRedrawTimer.Stop();
            _graphRedrawTimer?.Dispose();
            _userChangedSplineTimer?.Stop();
            _userChangedSplineTimer?.Dispose();
            UserChangedSpline?.Dispose();
            SplineRecalculated?.Dispose();
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Starts as the identity line y = x. UpdatePointFromDevice ignores unknown keys, so only
        /// these six x values ever exist.
        /// </summary>
        private readonly Dictionary<double, double> _draggablePoints = new Dictionary<double, double>(NumFunctions)
        {
            { 0, 0 },
            { 20, 20 },
            { 40, 40 },
            { 60, 60 },
            { 80, 80 },
            { 100, 100 }
        };

        public double ValueAt(in double x)
        {
            // An exact knot returns its stored y, and any other x is taken from the spline. For
            // example, ValueAt(20) reads the dictionary, while ValueAt(30) interpolates.
            return _draggablePoints.TryGetValue(x, out var value) ? value : FunctionSeriesFunction(x);
        }

        private void SetOutputColor(OxyColor color)
        {
            // Skips reassigning the fill when the color is unchanged.
            if (Equals(color, _lastOutputColor))
                return;

            _lastOutputColor = color;
            _currentOutputAnnotation.Fill = _lastOutputColor;
        }

        public void SetCurrentOutput(in double currentOutput, Color? color = null)
        {
            // Any supplied color forces a redraw. A new output value moves the top of the shaded
            // rectangle, whose bottom stays at y = 0.
            var shouldInvalidate = false;
            if (color is { } value)
            {
                SetOutputColor(OxyColor.FromArgb(value.A, value.R, value.G, value.B));
                shouldInvalidate = true;
            }

            if (currentOutput != _lastOutputValue)
            {
                _lastOutputValue = currentOutput;
                _currentOutputAnnotation.MaximumY = _lastOutputValue;
                shouldInvalidate = true;
            }

            if (shouldInvalidate)
                RequestGraphRedraw();
        }


        /// <summary>
        /// Calculates an interpolated value based on the cubic spline.
        /// </summary>
        /// <returns>A value interpolated from the curve.</returns>
        private double FunctionSeriesFunction(double x)
        {
            // Before the first recalculation this returns x, which matches the initial identity
            // points.
            return _cubicSpline?.Interpolate(x) ?? x;
        }


        /// <summary>
        /// Called to redraw the cubic spline graph.
        /// </summary>
        private void GraphRedrawTimerOnElapsed(object sender, ElapsedEventArgs __)
        {
            if (!_graphRedrawRequested)
                return;

            // The flag is cleared before drawing, so a request made during the invalidate is
            // served on the next tick.
            _graphRedrawRequested = false;

            // Runs on a timer thread and shares the lock with RecalculateCubicSpline's series
            // swap.
            lock (_plotModelLock)
            {
                PlotModel.InvalidatePlot(updateData: true);
            }

            OnPropertyChanged(nameof(PlotModel));
        }

        private void UserChangedSplineTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Reached only after 500 ms pass without another restart.
            UserChangedSpline.Raise(_cubicSpline);
        }

        private void RequestGraphRedraw() => _graphRedrawRequested = true;

        /// <summary>
        /// Initializes the <see cref="PlotModel"/> and <see cref="_functionSeries"/> as needed.
        /// </summary>
        private void InitializePlotModel()
        {
            lock (_plotModelLock)
            {
                PlotModel = new PlotModel()
                {
                    PlotAreaBorderColor = OxyColors.Transparent,
                    PlotAreaBorderThickness = new OxyThickness(0, 0, 0, 0)
                };

                PlotModel.MouseEnter += (_, e) => MouseHasEntered(e);
                PlotModel.MouseLeave += (_, e) => MouseHasLeft(e);
                PlotModel.MouseDown += (_, e) => MouseButtonIsClicked(e);
                PlotModel.MouseUp += (_, e) => MouseButtonIsLetGo(e);
                PlotModel.MouseMove += (_, e) => MouseMoved(e);

                _xAxis = GenerateAxis(AxisPosition.Bottom);
                _yAxis = GenerateAxis(AxisPosition.Left);

                _smallMarkerSeries = new LineSeries()
                {
                    Color = OxyColor.FromArgb(255, 255, 0, 0),
                    MarkerType = MarkerType.Circle,
                    MarkerSize = 0.0,
                    CanTrackerInterpolatePoints = false
                };
                // A placeholder point outside the visible axis range, which ShowMarker later
                // overwrites in place.
                _smallMarkerSeries.Points.Add(new DataPoint(-10, -10));

                _largeMarkerSeries = new LineSeries()
                {
                    Color = OxyColor.FromArgb(127, 255, 0, 0),
                    MarkerType = MarkerType.Circle,
                    MarkerSize = 5.0,
                    CanTrackerInterpolatePoints = false
                };
                _largeMarkerSeries.Points.Add(new DataPoint(-10, -10));

                // The initial curve is sampled every 1.0. RecalculateCubicSpline later replaces it
                // with a series sampled every 2.0.
                _functionSeries = new FunctionSeries(FunctionSeriesFunction, 0, 100, 1.0)
                {
                };

                // The maximum y starts at 0, so the output rectangle has no height until
                // SetCurrentOutput is called.
                _currentOutputAnnotation = new RectangleAnnotation()
                {
                    MinimumX = 0,
                    MaximumX = 100,
                    ClipByXAxis = true,
                    ClipByYAxis = true,
                    MinimumY = 0,
                    MaximumY = 0,
                    StrokeThickness = 0
                };

                SetOutputColor(OxyColor.FromAColor(85, OxyColors.LightGreen));

                PlotModel.Axes.Add(_xAxis);
                PlotModel.Axes.Add(_yAxis);
                PlotModel.Series.Add(_smallMarkerSeries);
                PlotModel.Series.Add(_largeMarkerSeries);
                PlotModel.Series.Add(_functionSeries);
                PlotModel.Annotations.Add(_currentOutputAnnotation);
                PlotModel.InvalidatePlot(updateData: true);
            }

            // The large marker starts at size 5, so both markers are hidden here until the mouse
            // hovers.
            HideMarker();
        }

        public void UpdatePointFromDevice(in ushort x, in ushort y)
        {
            // An x that is not one of the six points is ignored, without rebuilding the spline.
            if (!_draggablePoints.ContainsKey(x))
                return;

            _draggablePoints[x] = y;

            RecalculateCubicSpline();
        }
        public void UpdatePointFromUser(in ushort x, in ushort y)
        {
            UpdatePointFromDevice(x, y);

            // Restarts the debounce even when the x was ignored.
            _userChangedSplineTimer.Restart();
        }

        public void UpdateSpline(in double y0, in double y20, in double y40, in double y60, in double y80, in double y100, bool triggerUserChangedEvent = false)
        {
            _draggablePoints[0] = y0;
            _draggablePoints[20] = y20;
            _draggablePoints[40] = y40;
            _draggablePoints[60] = y60;
            _draggablePoints[80] = y80;
            _draggablePoints[100] = y100;

            // All six values are set before a single rebuild. Without the trigger, the debounce is
            // stopped so that no pending user notification fires.
            RecalculateCubicSpline();

            if (triggerUserChangedEvent)
                _userChangedSplineTimer.Restart();
            else
                _userChangedSplineTimer.Stop();
        }

        /// <summary>
        /// Called when the mouse enters the target area.
        /// </summary>
        private void MouseHasEntered(OxyMouseEventArgs e)
        {
            _isMouseInTarget = true;
            RequestGraphRedraw();
        }

        /// <summary>
        /// Called when the mouse leaves the target area.
        /// </summary>
        private void MouseHasLeft(OxyMouseEventArgs e)
        {
            _isMouseInTarget = false;
            // During a drag, the grab survives leaving the plot, so the drag continues outside it.
            if (_shouldFollowMouse && _isMouseHeldDown)
            {
                RequestGraphRedraw();
                return;
            }

            HideMarker();
            _shouldFollowMouse = false;
            _grabbedIndex = GrabbedIndexNone;
            RequestGraphRedraw();
        }

        /// <summary>
        /// Called when the mouse button is pushed down in the target area.
        /// Sets the _isMouseHeldDown and _shouldFollowMouse to true.
        /// </summary>
        private void MouseButtonIsClicked(OxyMouseDownEventArgs e)
        {
            var coordinates = Axis.InverseTransform(e.Position, _xAxis, _yAxis);
            // Coordinates are truncated to int and clamped to 0..100, and the first point within
            // the margins wins.
            var mouseX = (int)coordinates.X;
            var mouseY = (int)coordinates.Y;

            mouseX = MathUtil.Clamp(mouseX, 0, 100);
            mouseY = MathUtil.Clamp(mouseY, 0, 100);


            _grabbedIndex = GrabbedIndexNone;
            for (var functionIndex = 0; functionIndex < NumFunctions; functionIndex++)
            {
                var targetX = functionIndex * 20;
                if (MouseIsInRangeOf(targetX, mouseX, mouseY))
                {
                    _grabbedIndex = functionIndex;
                    break;
                }
            }

            if (_grabbedIndex == GrabbedIndexNone)
            {
                _grabbedIndex = GrabbedIndexNone;
                _isMouseHeldDown = false;
                RequestGraphRedraw();
                return;
            }

            _isMouseHeldDown = true;
            // Following only starts if the press happened while the mouse was inside the plot
            // area.
            _shouldFollowMouse = _isMouseInTarget;

            // Holds the user notification back for the length of the drag, and release restarts
            // it.
            _userChangedSplineTimer.Stop();

            RequestGraphRedraw();
        }

        /// <summary>
        /// Called when the mouse button is released.
        /// Sets the _isMouseHeldDown and _shouldFollowMouse to false.
        /// </summary>
        private void MouseButtonIsLetGo(OxyMouseEventArgs e)
        {
            // Restarts the debounce only when an actual drag of a point ends.
            if (_shouldFollowMouse && _isMouseHeldDown && _grabbedIndex >= 0)
            {
                _userChangedSplineTimer.Restart();
            }

            HideMarker();
            _isMouseHeldDown = false;
            _shouldFollowMouse = false;
            _grabbedIndex = GrabbedIndexNone;
            RequestGraphRedraw();
        }

        /// <summary>
        /// Called when the mouse moved.
        /// Calls <see cref="RecalculateCubicSpline"/> if the mouse was dragged.
        /// </summary>
        private void MouseMoved(OxyMouseEventArgs e)
        {
            var coordinates = Axis.InverseTransform(e.Position, _xAxis, _yAxis);
            var mouseX = (int)coordinates.X;
            var mouseY = (int)coordinates.Y;

            mouseX = MathUtil.Clamp(mouseX, 0, 100);
            mouseY = MathUtil.Clamp(mouseY, 0, 100);

            if (!_shouldFollowMouse)    // Mouse is not held down
            {
                // For each point checked before a hit, the marker is hidden. It is then shown on
                // the hit, or stays hidden if nothing is in range.
                for (var functionIndex = 0; functionIndex < NumFunctions; functionIndex++)
                {
                    var targetX = functionIndex * 20;
                    if (MouseIsInRangeOf(targetX, mouseX, mouseY))
                    {
                        MakeMarkerGreen();
                        ShowMarker(targetX, _draggablePoints[targetX]);
                        break;
                    }
                    else
                        HideMarker();
                }
            }
            else if (_grabbedIndex >= 0)    // Mouse is held down
            {
                MakeMarkerRed();
                var targetX = _grabbedIndex * 20;

                // mouseY is a whole number, so any one-unit move passes. For example, a stored 40
                // with the mouse at 41 triggers a rebuild.
                if (Math.Abs(_draggablePoints[targetX] - mouseY) > 0.1)    // Only redraw the spline if the mouse has actually changed y values
                {
                    _draggablePoints[targetX] = mouseY;
                    RecalculateCubicSpline();
                    ShowMarker(targetX, mouseY);
                }
            }

            RequestGraphRedraw();
        }

        /// <summary>
        /// Recalculates the cubic spline from the points.
        /// </summary>
        private void RecalculateCubicSpline()
        {
            // The work is run synchronously on the UI dispatcher. Without a WPF Application it is
            // skipped, yet SplineRecalculated is still raised.
            Application.Current?.Dispatcher.Invoke(() =>
            {
                lock (_plotModelLock)
                {
                    // The FunctionSeries is replaced rather than reused because it samples its
                    // function when constructed, which is how the new spline gets plotted.
                    PlotModel.Series.Remove(_functionSeries);
                    _cubicSpline = new CubicSpline(_draggablePoints);
                    _functionSeries = new FunctionSeries(FunctionSeriesFunction, 0, 100, 2.0);
                    PlotModel.Series.Add(_functionSeries);
                    PlotModel.InvalidatePlot(updateData: true);
                }
            });

            SplineRecalculated.Raise();
        }

        /// <summary>
        /// Checks if a given point is in range of the mouse.
        /// </summary>
        private bool MouseIsInRangeOf(in int targetX, in int mouseX, in int mouseY)
        {
            var pointValue = _draggablePoints[targetX];
            // Hit bounds are inclusive, ±8 in x and ±16 in y. For example, with a point at (20,
            // 40), the mouse at (27, 55) hits and at (29, 40) misses.
            var xOk = mouseX <= targetX + XMouseMargin && mouseX >= targetX - XMouseMargin;
            var yOk = mouseY <= pointValue + YMouseMargin && mouseY >= pointValue - YMouseMargin;
            return xOk && yOk;
        }

        /// <summary>
        /// Hides the previous marker.
        /// </summary>
        private void HideMarker()
        {
            _smallMarkerSeries.MarkerSize = 0;
            _largeMarkerSeries.MarkerSize = 0;
            RequestGraphRedraw();
        }

        /// <summary>
        /// Makes the current marker green to indicate that the mouse can be clicked there.
        /// </summary>
        private void MakeMarkerGreen()
        {
            _smallMarkerSeries.Color = OxyColor.FromArgb(255, 78, 154, 6);
            _largeMarkerSeries.Color = OxyColor.FromArgb(75, 78, 154, 6);
        }

        /// <summary>
        /// Makes the current marker red to indicate that it is being used.
        /// </summary>
        private void MakeMarkerRed()
        {
            _smallMarkerSeries.Color = OxyColor.FromArgb(255, 255, 85, 0);
            _largeMarkerSeries.Color = OxyColor.FromArgb(75, 255, 85, 0);
        }

        /// <summary>
        /// Shows the marker.
        /// </summary>
        private void ShowMarker(in double x, in double y)
        {
            _smallMarkerSeries.MarkerSize = 5.0;
            _largeMarkerSeries.MarkerSize = 10.0;
            _smallMarkerSeries.Points[0] = new DataPoint(x, y);
            _largeMarkerSeries.Points[0] = new DataPoint(x, y);
            RequestGraphRedraw();
        }

        /// <summary>
        /// Generates an axis for the <see cref="PlotModel"/>.
        /// </summary>
        private static LinearAxis GenerateAxis(in AxisPosition position)
        {
            // Both axes are fixed to -0.1..100.1, and the absolute limits together with the
            // disabled zoom keep the view from moving.
            return new LinearAxis
            {
                IsZoomEnabled = false,
                Position = position,
                Maximum = 100.1,
                Minimum = -0.1,
                AbsoluteMaximum = 100.1,
                AbsoluteMinimum = -0.1,
                MinorGridlineStyle = LineStyle.Solid,
                MinorGridlineColor = OxyColor.FromArgb(200, 255, 255, 255),
                MinorGridlineThickness = 1,

                MajorGridlineStyle = LineStyle.Solid,
                MajorGridlineColor = OxyColor.FromArgb(200, 255, 255, 255),
                MajorGridlineThickness = 1,
            };
        }


        /// <summary>
        /// Called when a property changes.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// Guards PlotModel between the redraw timer thread and the UI thread.
        /// </summary>
        private readonly object _plotModelLock = new object();
        private const int GrabbedIndexNone = -1;
        private const int NumFunctions = 6;
        private const int GraphFps = 30;
        private const int UserChangedDelay = 500;
        private const int XMouseMargin = 8;
        private const int YMouseMargin = 16;

        private readonly Timer _graphRedrawTimer;
        private readonly Timer _userChangedSplineTimer;

        private CubicSpline? _cubicSpline;
        private RectangleAnnotation _currentOutputAnnotation = null!;
        private FunctionSeries _functionSeries = null!;
        /// <summary>
        /// Set by UI-thread handlers and read and cleared on the timer thread.
        /// </summary>
        private volatile bool _graphRedrawRequested;
        private bool _isMouseHeldDown;
        private bool _isMouseInTarget;
        private LineSeries _largeMarkerSeries = null!;
        private OxyColor _lastOutputColor;
        private double _lastOutputValue;
        /// <summary>
        /// Holds a point index from 0 to 5, and its x is the index × 20.
        /// </summary>
        private int _grabbedIndex = GrabbedIndexNone;
        private bool _shouldFollowMouse;
        private LineSeries _smallMarkerSeries = null!;

        private LinearAxis _xAxis = null!;
        private LinearAxis _yAxis = null!;
    }
}
