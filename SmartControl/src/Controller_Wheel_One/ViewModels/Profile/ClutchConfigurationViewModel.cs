/*
 * Binds one clutch's settings on one profile layer to the WPF UI. It reads from and writes to the
 * shared Clutch object in DongleController.ActiveProfile and pushes every edit to the device
 * through SteerConfigurationInterface. The response curve is kept in two forms: five cubic
 * segments on the device, stored in raw units, and six points in percent held by SplineViewModel.
 * ReadSplineConfigurationFromDevice and HandleUserChangedCubicSpline convert between the two.
 * Profile change events lead back into the same read methods. The _isInitialized flag stops the
 * constructor's own property assignments from being sent back to the device.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using LibEvremex.Framework;
using LibEvremex.Sim_Wheel_One;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.Lib;
using LibEvremex.Sim_Wheel_One.Protocol.Models;
using SmartControl.Common.Util;
using SmartControl.Common.ViewModels;
using SmartControl.Controller_Wheel_One.ViewModels.Calibration;
using SmartControl.Controller_Wheel_One.Views.Calibration;
using SmartControl.ViewModels.Framework;

namespace SmartControl.Controller_Wheel_One.ViewModels.Profile
{
    /// <inheritdoc />
    public class ClutchConfigurationViewModel : ConfigurationViewModelBase
    {
        /// <summary>
        /// The main color.
        /// </summary>
        private static readonly Color MainColor = Color.FromArgb(32, 0, 51, 170);

        /// <summary>
        /// The fn color.
        /// </summary>
        private static readonly Color FnColor = Color.FromArgb(32, 0, 204, 170);

        /// <summary>
        /// The clutch.
        /// </summary>
        private readonly Clutch _clutch;

        /// <summary>
        /// The clutch this view model edits. Profile change events for any other clutch id are
        /// ignored.
        /// </summary>
        private readonly EClutchId _clutchId;

        /// <summary>
        /// The is initialized.
        /// </summary>
        private readonly bool _isInitialized;

        /// <summary>
        /// The active layer.
        /// </summary>
        private readonly ELayer _layer;

        /// <summary>
        /// The spline update timer.
        /// </summary>
        private readonly Timer _splineUpdateTimer;

        /// <summary>
        /// The clutch calibration window.
        /// </summary>
        private ClutchCalibrationWindow _clutchCalibrationWindow;

        /// <summary>
        /// The clutch calibration window view model.
        /// </summary>
        private ClutchCalibrationWindowViewModel _clutchCalibrationWindowViewModel;

        /// <summary>
        /// Backing field for SelectedCurve. HandleViewModelRecalculatedSpline writes it directly,
        /// so matching a preset never re-applies that preset to the spline.
        /// </summary>
        private Curve _selectedCurve;

        /// <summary>
        /// The selected deadzone type bottom.
        /// </summary>
        private DeadzoneType _selectedDeadzoneTypeBottom;

        /// <summary>
        /// The selected deadzone type top.
        /// </summary>
        private DeadzoneType _selectedDeadzoneTypeTop;

        /// <summary>
        /// The Selected Output Axis.
        /// </summary>
        private OutputAxis _selectedOutputAxis;

        /// <summary>
        /// The order of steps matters. The spline is read first and
        /// HandleViewModelRecalculatedSpline is called by hand because its subscription does not
        /// exist yet. Clutch settings are read last, while _isInitialized is still false, so the
        /// setters they trigger do not write to the device.
        /// </summary>
        public ClutchConfigurationViewModel(
            SimWheelOneDongleController dongleController,
            EClutchId clutchId,
            ELayer activeLayer
        )
            : base(dongleController)
        {
            _isInitialized = false;

            _clutchId = clutchId;
            _layer = activeLayer;

            // This reference is the shared profile object, not a copy. Setters change it in place
            // before sending it, and LoadDefaultSettings also resets it in place.
            _clutch = DongleController.ActiveProfile[_layer][_clutchId];

            // Chooses one of two icon code points, depending on whether the clutch id's byte value
            // is zero.
            ClutchIcon = char.ConvertFromUtf32((byte)_clutchId == 0 ? 0xE83C : 0xE83D);

            // The timer is one-shot, with a 75 ms interval and no auto-reset.
            // HandleDeviceSplineChanged restarts it, so segment change events lead to a single
            // reread once the timer elapses.
            _splineUpdateTimer = new Timer
            {
                Interval = 75,
                AutoReset = false
            };
            _splineUpdateTimer.Elapsed += SplineUpdateTimerOnElapsed;
            _splineUpdateTimer.Stop();

            SplineViewModel = new ConstrainedCubicSplineViewModel();
            ReadSplineConfigurationFromDevice();
            HandleViewModelRecalculatedSpline();

            SubscribeToEvents();

            ReadClutchConfigurationFromDevice();

            _isInitialized = true;
        }

        /// <summary>
        /// Gets the name of the clutch.
        /// </summary>
        /// <value>
        /// The name of the clutch.
        /// </value>
        public string ClutchName
        {
            // The display name comes from the clutch id through the GetPhysicalInputAction
            // extension.
            get => _clutchId.GetPhysicalInputAction();
        }

        /// <summary>
        /// Set once in the constructor.
        /// </summary>
        public string ClutchIcon { get; private set; }

        /// <summary>
        /// Exposes the bottom deadzone as a fraction from 0 to 1, using the percentage produced by
        /// Conversions. For example, 25 percent is shown as 0.25. There is no equality check, so
        /// every assignment sends the configuration.
        /// </summary>
        public double DeadzoneBottom
        {
            get
            {
                var val = Conversions.RawValueToPercentage(_clutch.DeadzoneBottom);
                return (double)val / 100;
            }
            set
            {
                double percentage = 100 * value;
                _clutch.DeadzoneBottom = Conversions.PercentageToRawValue(percentage);

                SendClutchConfigurationToDevice();

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The device field holds a raw position mirrored from 65535, while this property shows the
        /// width measured down from the top end. The getter and setter both apply 65535 minus the
        /// value, so the mirroring reverses itself.
        /// </summary>
        public double DeadzoneTop
        {
            get
            {
                ushort val = (ushort)(65535 - _clutch.DeadzoneTop);
                return (double)Conversions.RawValueToPercentage(val) / 100;
            }
            set
            {
                double percentage = 100 * value;
                _clutch.DeadzoneTop = (ushort)(65535 - Conversions.PercentageToRawValue(percentage));

                SendClutchConfigurationToDevice();

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Uses the same fraction-to-percentage-to-raw conversion as DeadzoneBottom, stored in the
        /// clutch's OutputScale.
        /// </summary>
        public double OutputScale
        {
            get
            {
                var val = Conversions.RawValueToPercentage(_clutch.OutputScale);
                return (double)val / 100;
            }
            set
            {
                double percentage = 100 * value;
                _clutch.OutputScale = Conversions.PercentageToRawValue(percentage);

                SendClutchConfigurationToDevice();

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Index is narrowed to a byte for the device. ReadClutchConfigurationFromDevice maps the
        /// byte back by list position, so Index must equal the item's position in OutputAxisList.
        /// </summary>
        public OutputAxis SelectedOutputAxis
        {
            get => _selectedOutputAxis;
            set
            {
                // Selecting the same item again sends nothing.
                if (Equals(value, _selectedOutputAxis))
                {
                    return;
                }

                _selectedOutputAxis = value;

                _clutch.OutputAxis = (byte)value.Index;

                SendClutchConfigurationToDevice();

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only the Type enum is stored on the clutch. The DeadzoneType item itself is kept just
        /// for the UI selection.
        /// </summary>
        public DeadzoneType SelectedDeadzoneTypeTop
        {
            get => _selectedDeadzoneTypeTop;
            set
            {
                if (Equals(value, _selectedDeadzoneTypeTop))
                {
                    return;
                }

                _selectedDeadzoneTypeTop = value;

                _clutch.DeadzoneTopType = value.Type;

                SendClutchConfigurationToDevice();

                OnPropertyChanged();
            }
        }

        public DeadzoneType SelectedDeadzoneTypeBottom
        {
            get => _selectedDeadzoneTypeBottom;
            set
            {
                if (Equals(value, _selectedDeadzoneTypeBottom))
                {
                    return;
                }

                _selectedDeadzoneTypeBottom = value;

                _clutch.DeadzoneBottomType = value.Type;

                SendClutchConfigurationToDevice();

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Applying a preset rewrites the spline points. CustomCurve does nothing here, so choosing
        /// Custom keeps the current points. The comparison is by reference.
        /// </summary>
        public Curve SelectedCurve
        {
            get => _selectedCurve;
            set
            {
                if (Equals(value, _selectedCurve))
                {
                    return;
                }

                _selectedCurve = value;
                _selectedCurve.Apply(SplineViewModel);

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The six ValueAt properties turn spline percentages at x = 0, 20 … 100 into fractions.
        /// Their setters multiply by 100 and round, so 0.456 becomes 46 percent.
        /// </summary>
        public double ValueAt0
        {
            get => SplineViewModel.ValueAt(0) / 100;
            set => SplineViewModel.UpdatePointFromUser(0, (ushort)Math.Round(value * 100));
        }

        public double ValueAt20
        {
            get => SplineViewModel.ValueAt(20) / 100;
            set => SplineViewModel.UpdatePointFromUser(20, (ushort)Math.Round(value * 100));
        }

        public double ValueAt40
        {
            get => SplineViewModel.ValueAt(40) / 100;
            set => SplineViewModel.UpdatePointFromUser(40, (ushort)Math.Round(value * 100));
        }

        public double ValueAt60
        {
            get => SplineViewModel.ValueAt(60) / 100;
            set => SplineViewModel.UpdatePointFromUser(60, (ushort)Math.Round(value * 100));
        }

        public double ValueAt80
        {
            get => SplineViewModel.ValueAt(80) / 100;
            set => SplineViewModel.UpdatePointFromUser(80, (ushort)Math.Round(value * 100));
        }

        public double ValueAt100
        {
            get => SplineViewModel.ValueAt(100) / 100;
            set => SplineViewModel.UpdatePointFromUser(100, (ushort)Math.Round(value * 100));
        }

        /// <summary>
        /// Each list index matches the axis number sent to the device.
        /// </summary>
        public List<OutputAxis> OutputAxisList { get; } = new()
        {
            new OutputAxis(0, "X"),
            new OutputAxis(1, "Y"),
            new OutputAxis(2, "Z"),
            new OutputAxis(3, "Rx"),
            new OutputAxis(4, "Ry"),
            new OutputAxis(5, "Rz"),
            new OutputAxis(6, "Slider 1"),
            new OutputAxis(7, "Slider 2"),
        };

        /// <summary>
        /// ReadClutchConfigurationFromDevice and the scale commands look these lists up by the
        /// numeric EDeadzoneType value. The item order must therefore follow the enum values.
        /// </summary>
        public List<DeadzoneType> TopDeadzoneTypeList { get; } = new()
        {
            new DeadzoneType(EDeadzoneType.FullScale, "Set to 100%"),
            new DeadzoneType(EDeadzoneType.FirstAndLastPoint, "Last curve value"),
        };

        public List<DeadzoneType> BottomDeadzoneTypeList { get; } = new()
        {
            new DeadzoneType(EDeadzoneType.FullScale, "Set to 0%"),
            new DeadzoneType(EDeadzoneType.FirstAndLastPoint, "First curve value"),
        };

        /// <summary>
        /// Presets hold six y values in percent for x = 0, 20 … 100. The matching in
        /// HandleViewModelRecalculatedSpline relies on CustomCurve staying last as the fallback.
        /// </summary>
        public List<Curve> AvailableCurves { get; } = new()
        {
            new Curve("Linear", 0, 20, 40, 60, 80, 100),
            new Curve("Sense + 1", 0, 30, 55, 75, 90, 100),
            new Curve("Sense + 2", 0, 40, 70, 85, 95, 100),
            new Curve("Sense - 1", 0, 10, 25, 45, 70, 100),
            new Curve("Sense - 2", 0, 5, 15, 30, 60, 100),
            new Curve("S-shape", 0, 10, 30, 70, 90, 100),
            new Curve("S on side", 0, 30, 46, 54, 70, 100),
            new Curve("Slow start", 0, 8, 25, 50, 75, 100),
            new Curve("Slow end", 0, 25, 50, 75, 92, 100),
            new CustomCurve(),
        };

        /// <summary>
        /// Resets the shared clutch object to its defaults. It then queues the clutch settings and
        /// all five spline segments in one fluent chain, and the final Apply sends them to the
        /// device.
        /// </summary>
        public ICommand ResetClutchToDefaultsCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    _clutch.LoadDefaultSettings();

                    DongleController.SteerConfigurationInterface.SetClutchConfiguration(_clutch, _layer)
                        .SetSplineConfiguration(_clutchId, _layer, _clutch.Spline[ESplineSegmentIndex.Segment1])
                        .SetSplineConfiguration(_clutchId, _layer, _clutch.Spline[ESplineSegmentIndex.Segment2])
                        .SetSplineConfiguration(_clutchId, _layer, _clutch.Spline[ESplineSegmentIndex.Segment3])
                        .SetSplineConfiguration(_clutchId, _layer, _clutch.Spline[ESplineSegmentIndex.Segment4])
                        .SetSplineConfiguration(_clutchId, _layer, _clutch.Spline[ESplineSegmentIndex.Segment5])
                        .Apply();
                });
            }
        }

        /// <summary>
        /// Scales all points so the highest point drops by 5, with a floor of 0. For example,
        /// 0,20,40,60,80,100 gives a factor of 0.95 and becomes 0,19,38,57,76,95. The top type
        /// switches to FirstAndLastPoint because 95 is below 99.9, and the bottom type stays
        /// FullScale.
        /// </summary>
        public ICommand ScaleCurveDownCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    var points = SplineViewModel.CurrentCurve;
                    double max = points.Max();
                    double newMax = Math.Max(max - 5, 0);

                    // A flat-zero curve keeps a factor of 1, which avoids dividing by zero.
                    double factor = max > 0 ? newMax / max : 1;

                    var newPoints = points.Select(n => n * factor).ToList();
                    var newCurve = new AnonymousCurve(newPoints[0], newPoints[1], newPoints[2], newPoints[3], newPoints[4],
                        newPoints[5]);
                    var topType = newPoints[5] >= 99.9 ? EDeadzoneType.FullScale : EDeadzoneType.FirstAndLastPoint;
                    var bottomType = newPoints[0] <= 0.1 ? EDeadzoneType.FullScale : EDeadzoneType.FirstAndLastPoint;

                    // These setters send the clutch configuration when the type changes. This
                    // happens before the new points reach the spline.
                    SelectedDeadzoneTypeTop = TopDeadzoneTypeList[(int)topType];
                    SelectedDeadzoneTypeBottom = BottomDeadzoneTypeList[(int)bottomType];
                    newCurve.Apply(SplineViewModel);
                });
            }
        }

        /// <summary>
        /// Does the same as ScaleCurveDownCommand with the cap at 100. For example, a maximum of 95
        /// gives a factor of 100/95, the last point returns to 100, and the top deadzone type
        /// becomes FullScale.
        /// </summary>
        public ICommand ScaleCurveUpCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    var points = SplineViewModel.CurrentCurve;
                    double max = points.Max();
                    double newMax = Math.Min(max + 5, 100);

                    double factor = max > 0 ? newMax / max : 1;

                    var newPoints = points.Select(n => n * factor).ToList();
                    var newCurve = new AnonymousCurve(newPoints[0], newPoints[1], newPoints[2], newPoints[3], newPoints[4],
                        newPoints[5]);
                    var topType = newPoints[5] >= 99.9 ? EDeadzoneType.FullScale : EDeadzoneType.FirstAndLastPoint;
                    var bottomType = newPoints[0] <= 0.1 ? EDeadzoneType.FullScale : EDeadzoneType.FirstAndLastPoint;

                    SelectedDeadzoneTypeTop = TopDeadzoneTypeList[(int)topType];
                    SelectedDeadzoneTypeBottom = BottomDeadzoneTypeList[(int)bottomType];
                    newCurve.Apply(SplineViewModel);
                });
            }
        }

        /// <summary>
        /// Opens the calibration dialog, owned by the main window, and blurs the main window while
        /// the dialog is open. If there is no main window, the command returns before creating the
        /// dialog.
        /// </summary>
        public ICommand ShowClutchCalibrationWindowCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    _clutchCalibrationWindowViewModel = new ClutchCalibrationWindowViewModel(DongleController, _clutchId);

                    var mainWindow = Application.Current.MainWindow;
                    if (mainWindow is null)
                    {
                        return;
                    }

                    _clutchCalibrationWindow = new ClutchCalibrationWindow
                    {
                        DataContext = _clutchCalibrationWindowViewModel,
                        Owner = Window.GetWindow(mainWindow)
                    };

                    _clutchCalibrationWindow.Loaded += (_, __) =>
                    {
                        // Blurring starts only once the dialog has loaded.
                        ApplicationEvents.Instance.BlurSmartControlWindowRequest.Raise(true);
                    };

                    _clutchCalibrationWindow.Closed += (_, __) =>
                    {
                        ApplicationEvents.Instance.BlurSmartControlWindowRequest.Raise(false);
                        // The dialog's view model is disposed when the window closes. Dispose also
                        // disposes it again through the field.
                        _clutchCalibrationWindowViewModel.Dispose();
                    };

                    // ShowDialog blocks until the window is closed.
                    _clutchCalibrationWindow.ShowDialog();
                });
            }
        }

        public ConstrainedCubicSplineViewModel SplineViewModel { get; }

        /// <summary>
        /// The send clutch configuration to device.
        /// </summary>
        private void SendClutchConfigurationToDevice()
        {
            // Guards against writes during construction, while ReadClutchConfigurationFromDevice
            // assigns the initial selections.
            if (_isInitialized is false)
            {
                return;
            }

            DongleController.SteerConfigurationInterface.SetClutchConfiguration(
                _clutch, _layer).Apply();
        }

        /// <summary>
        /// Timer events run on a thread-pool thread, so the reread is marshalled onto the UI
        /// dispatcher. It is skipped when no Application exists.
        /// </summary>
        private void SplineUpdateTimerOnElapsed(object sender, ElapsedEventArgs e)
        {
            Application.Current?.Dispatcher.Invoke(ReadSplineConfigurationFromDevice);
        }

        /// <summary>
        /// Rebuilds the six percentage points from the device's segments. A segment with index
        /// value n is evaluated with its own constants at n × 20 percent, converted to raw. The
        /// last segment is also evaluated at raw 65535 to give the 100 percent point. Each result
        /// is truncated to a whole percentage.
        /// </summary>
        private void ReadSplineConfigurationFromDevice()
        {
            var points = new List<double> { 0d, 0, 0, 0, 0, 0 };
            EnumHelpers.ForEach<ESplineSegmentIndex>(index =>
            {
                ClutchSpline.Segment segment = _clutch.Spline[index];
                int percentage = (int)index * 20;

                CubicSpline.Constants constants = new CubicSpline.Constants(segment.A, segment.B, segment.C, segment.D);
                ushort rawValue = Conversions.PercentageToRawValue(percentage);
                double interpolatedRawValue = CubicSpline.Interpolate(rawValue, constants);
                ushort interpolatedPercentage = (ushort)Conversions.RawValueToPercentage(interpolatedRawValue);

                points[(int)index] = interpolatedPercentage;

                if (index != ESplineSegmentIndex.Segment5)
                {
                    return;
                }

                rawValue = 65535;
                interpolatedRawValue = CubicSpline.Interpolate(rawValue, constants);
                interpolatedPercentage = (ushort)Conversions.RawValueToPercentage(interpolatedRawValue);

                points[5] = interpolatedPercentage;
            });

            // The final false argument sets the flag that Curve.Apply passes as true. That
            // separates device reads from user edits.
            SplineViewModel.UpdateSpline(points[0], points[1], points[2], points[3], points[4], points[5], false);
        }

        /// <summary>
        /// An axis byte outside the list leaves the current selection unchanged. Each setter sends
        /// the configuration only when its value actually changes and _isInitialized is true.
        /// </summary>
        private void ReadClutchConfigurationFromDevice()
        {
            if (_clutch.OutputAxis < OutputAxisList.Count)
            {
                SelectedOutputAxis = OutputAxisList[_clutch.OutputAxis];
            }

            SelectedDeadzoneTypeTop = TopDeadzoneTypeList[(int)_clutch.DeadzoneTopType];
            SelectedDeadzoneTypeBottom = BottomDeadzoneTypeList[(int)_clutch.DeadzoneBottomType];

            // The three numeric properties read the clutch directly, so they only need change
            // notifications.
            OnPropertiesChanged(nameof(DeadzoneBottom), nameof(DeadzoneTop),
                nameof(OutputScale));
        }

        /// <summary>
        /// The subscribe to events.
        /// </summary>
        private void SubscribeToEvents()
        {
            // Every subscription here has a matching Unsubscribe in UnsubscribeFromEvents, which
            // Dispose calls.
            SplineViewModel.UserChangedSpline.Subscribe(HandleUserChangedCubicSpline);
            SplineViewModel.SplineRecalculated.Subscribe(HandleViewModelRecalculatedSpline);

            DongleController.JoystickInputReportReceived.Subscribe(HandleJoystickInputReportReceived);
            DongleController.ActiveProfile[_layer].ClutchSplineChanged.Subscribe(HandleDeviceSplineChanged);
            DongleController.ActiveProfile[_layer].ClutchChanged.Subscribe(HandleClutchConfigurationChanged);
        }

        /// <summary>
        /// Runs again after construction, when _isInitialized is true. Any selection that differs
        /// from the current one is therefore also written back through the setters.
        /// </summary>
        private void HandleClutchConfigurationChanged(EClutchId clutchId)
        {
            if (clutchId != _clutchId)
            {
                return;
            }

            ReadClutchConfigurationFromDevice();
        }

        private void HandleDeviceSplineChanged(EClutchId clutchId, ESplineSegmentIndex _)
        {
            if (clutchId != _clutchId)
            {
                return;
            }

            // The segment index is ignored. Any segment change restarts the timer, and the timer
            // rereads all segments.
            _splineUpdateTimer.Restart();
        }

        private void UnsubscribeFromEvents()
        {
            SplineViewModel.UserChangedSpline.Unsubscribe(HandleUserChangedCubicSpline);
            SplineViewModel.SplineRecalculated.Unsubscribe(HandleViewModelRecalculatedSpline);

            DongleController.JoystickInputReportReceived.Unsubscribe(HandleJoystickInputReportReceived);
            DongleController.ActiveProfile[_layer].ClutchSplineChanged.Unsubscribe(HandleDeviceSplineChanged);
            DongleController.ActiveProfile[_layer].ClutchChanged.Unsubscribe(HandleClutchConfigurationChanged);
        }

        /// <summary>
        /// The live marker is marshalled to the UI thread. Non-analog outputs show 0. An
        /// ArgumentException from GetAxis, such as an axis the report does not carry, also shows 0
        /// instead of failing.
        /// </summary>
        private void HandleJoystickInputReportReceived(JoystickInputReport joystickReport)
        {
            Application.Current?.Dispatcher.Invoke(() =>
            {
                if (_clutch.OutputType != EClutchOutputType.Analog)
                {
                    DisplayOutput(0, joystickReport.Layer);
                    return;
                }

                try
                {
                    ushort value = joystickReport.GetAxis(_clutch.OutputAxis);
                    DisplayOutput(Conversions.RawValueToPercentage(value), joystickReport.Layer);
                }
                catch (ArgumentException)
                {
                    DisplayOutput(0, joystickReport.Layer);
                }
            });
        }

        private void DisplayOutput(double value, ELayer layer)
        {
            // The marker colour shows whether the report came from the Fn layer or the main layer.
            SplineViewModel.SetCurrentOutput(value, layer == ELayer.Fn ? FnColor : MainColor);
        }

        /// <summary>
        /// Picks the first preset whose six points all lie within 0.1 of the spline, and falls back
        /// to the last entry, CustomCurve. It then resets the output marker to 0 and refreshes the
        /// curve bindings.
        /// </summary>
        private void HandleViewModelRecalculatedSpline()
        {
            _selectedCurve =
                AvailableCurves.FirstOrDefault(curve => curve.Is(
                    SplineViewModel.ValueAt(0),
                    SplineViewModel.ValueAt(20),
                    SplineViewModel.ValueAt(40),
                    SplineViewModel.ValueAt(60),
                    SplineViewModel.ValueAt(80),
                    SplineViewModel.ValueAt(100))) ?? AvailableCurves.Last();

            DisplayOutput(0, _layer);
            OnPropertiesChanged(nameof(SelectedCurve), nameof(ValueAt0), nameof(ValueAt20), nameof(ValueAt40),
                nameof(ValueAt60), nameof(ValueAt80), nameof(ValueAt100));
        }

        /// <summary>
        /// Converts the user's points from percent to raw units on both axes, so the shadow
        /// spline's constants match the device's raw domain. If two points map to the same raw key,
        /// ToImmutableDictionary throws.
        /// </summary>
        private void HandleUserChangedCubicSpline(CubicSpline userSpline)
        {
            var points = userSpline.Points
                .Select(pair =>
                {
                    ushort key = Conversions.PercentageToRawValue(pair.Key);
                    ushort value = Conversions.PercentageToRawValue(pair.Value);

                    return new KeyValuePair<double, double>(key, value);
                })
                .ToImmutableDictionary();

            var shadowSpline = new CubicSpline(points);
            try
            {
                EnumHelpers.ForEach<ESplineSegmentIndex>(index =>
                {
                    // CalculateConstants takes a 1-based segment number, so the enum value is
                    // offset by one. Each segment starts at raw(n × 20 percent).
                    CubicSpline.Constants constants = shadowSpline.CalculateConstants((int)index + 1);
                    var segment = new ClutchSpline.Segment(
                        index,
                        Conversions.PercentageToRawValue((int)index * 20),
                        (float)constants.A,
                        (float)constants.B,
                        (float)constants.C,
                        (float)constants.D);

                    DongleController.SteerConfigurationInterface.SetSplineConfiguration(_clutchId, _layer,
                        segment);
                });
            }
            finally
            {
                // In the finally block, Apply runs even if computing a segment throws, so segments
                // already queued are still sent.
                DongleController.SteerConfigurationInterface.Apply();
            }
        }

        /// <summary>
        /// Unsubscribing comes first, so device events can no longer restart the timer. The timer
        /// is then stopped before it is disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing is false)
            {
                return;
            }

            UnsubscribeFromEvents();

            _splineUpdateTimer.Stop();
            _clutchCalibrationWindowViewModel?.Dispose();
            _splineUpdateTimer?.Dispose();
            SplineViewModel?.Dispose();
        }

        /// <summary>
        /// Sealed, so subclasses must override Dispose(bool) to add cleanup.
        /// </summary>
        public sealed override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A display item pairing a deadzone mode with the label shown for it.
        /// </summary>
        public class DeadzoneType
        {
            public DeadzoneType(EDeadzoneType type, string name)
            {
                Type = type;
                Name = name;
            }

            public EDeadzoneType Type { get; }
            public string Name { get; }
        }

        /// <summary>
        /// A display item pairing an axis number with its label.
        /// </summary>
        public class OutputAxis
        {
            public OutputAxis(int index, string name)
            {
                Index = index;
                Name = name;
            }

            public int Index { get; }
            public string Name { get; }
        }

        /// <summary>
        /// A named set of six percentage points that can push itself into a spline view model or
        /// test whether a spline matches it.
        /// </summary>
        public class Curve
        {
            private readonly double _y0;
            private readonly double _y100;
            private readonly double _y20;
            private readonly double _y40;
            private readonly double _y60;
            private readonly double _y80;

            public Curve(string name, double y0, double y20, double y40, double y60, double y80, double y100)
            {
                Name = name;
                _y0 = y0;
                _y20 = y20;
                _y40 = y40;
                _y60 = y60;
                _y80 = y80;
                _y100 = y100;
            }

            public string Name { get; }

            /// <summary>
            /// Passes true as the last flag to mark the update as a user edit, unlike
            /// ReadSplineConfigurationFromDevice.
            /// </summary>
            public virtual void Apply(in ConstrainedCubicSplineViewModel vm)
            {
                vm.UpdateSpline(_y0, _y20, _y40, _y60, _y80, _y100, true);
            }

            public bool Is(in double y0, in double y20, in double y40, in double y60, in double y80, in double y100)
            {
                // Each of the six points must lie within 0.1 percent of the preset. For example, a
                // spline reading 0,30,55.05,75,90,100 matches "Sense + 1".
                return Math.Abs(_y0 - y0) < 0.1f &&
                       Math.Abs(_y20 - y20) < 0.1f &&
                       Math.Abs(_y40 - y40) < 0.1f &&
                       Math.Abs(_y60 - y60) < 0.1f &&
                       Math.Abs(_y80 - y80) < 0.1f &&
                       Math.Abs(_y100 - y100) < 0.1f;
            }
        }

        /// <summary>
        /// A fallback entry for curves that match no preset. Its all-zero points are only used for
        /// matching, and Apply does nothing.
        /// </summary>
        public class CustomCurve : Curve
        {
            public CustomCurve() : base("Custom", 0, 0, 0, 0, 0, 0)
            {
            }

            public override void Apply(in ConstrainedCubicSplineViewModel vm)
            {
            }
        }

        /// <summary>
        /// An unnamed curve that lets the scale commands apply arbitrary computed points through
        /// the normal Apply path.
        /// </summary>
        public class AnonymousCurve : Curve
        {
            public AnonymousCurve(double y0, double y20, double y40, double y60, double y80, double y100)
                : base(string.Empty, y0, y20, y40, y60, y80, y100)
            {
            }
        }
    }
}
