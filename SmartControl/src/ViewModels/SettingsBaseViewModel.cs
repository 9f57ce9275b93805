/*
 * Backs a pedal settings screen. It reads a six-point response curve from the device's active
 * profile, lets the user pick a preset curve or drag curve points on an OxyPlot graph, and sends
 * each changed point to the device through SimBase's USB message methods. The curve points are
 * output percentages at inputs 0, 20, 40, 60, 80 and 100, and the six PedalOutput…InPercentage
 * properties expose them as 0–1 fractions, clamping each written value between its neighbours.
 * Choosing a preset name through SelectedItemCombobox sends all six preset values, while
 * HandleProfileChanged works the other way and names the preset that matches the profile, or
 * Custom. The graph is built once in the constructor and redrawn by UpdatePedalGraph; plot mouse
 * events drive hover highlighting and dragging through shared fields that record whether the mouse
 * is inside, whether it is held down and which point is grabbed.
 */
using LibEvremex;
using LibEvremex.Framework;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using SmartControl.ViewModels.Framework;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SmartControl.ViewModels {
    /// <summary>
    /// Derived view models reach graph and device state through the protected members
    /// IsMouseOnGraph, CheckRangeDeadZoneValue and UpdatePedalGraph; most members dereference the
    /// device passed to the constructor, so it must not be null.
    /// </summary>
    public class SettingsBaseViewModel : ObservableObject {

        /// <summary>
        /// Lets derived classes see whether the pointer is currently over the plot, as tracked by
        /// the MouseEnter and MouseLeave handlers.
        /// </summary>
        protected bool IsMouseOnGraph {
            get {
                return _isMouseInTarget;
            }
        }

        /// <summary>
        /// Device whose ActiveProfile supplies every curve and deadzone value read here and whose
        /// SendUsbMessage methods receive every curve change.
        /// </summary>
        private readonly SimBase _device;
        /// <summary>
        /// Backing field for the combobox selection; HandleProfileChanged writes it directly so
        /// that naming the current curve does not send it again.
        /// </summary>
        private string _selectedItemCombobox;

        /// <summary>
        /// Single plot model reused for every redraw; UpdatePedalGraph and the mouse handlers
        /// change its series in place.
        /// </summary>
        private PlotModel _plotModel;
        /// <summary>
        /// The curve itself: six circle-marked points at x = 0, 20, 40, 60, 80 and 100, with y
        /// taken from the active profile.
        /// </summary>
        private LineSeries _lineSeriesOne;
        /// <summary>
        /// Vertical guide line at the input percentage computed from the current output.
        /// </summary>
        private LineSeries _lineSeriesTwo;
        /// <summary>
        /// Horizontal guide line at the current output percentage.
        /// </summary>
        private LineSeries _lineSeriesThree;
        /// <summary>
        /// Small inner marker over a hovered or dragged point, hidden by setting its MarkerSize to
        /// 0.
        /// </summary>
        private LineSeries _lineSeriesFour;
        /// <summary>
        /// Larger translucent halo drawn at the same point as the inner marker.
        /// </summary>
        private LineSeries _lineSeriesFive;
        /// <summary>
        /// True while a press that landed in a point's column has not yet been released.
        /// </summary>
        private bool _isMouseHeldDown;
        /// <summary>
        /// Index 0–5 of the point chosen by the last press in a column; it stays -1 until the first
        /// such press, and MouseMoved treats -1 as nothing grabbed.
        /// </summary>
        private int _grabbedIndex = -1;
        private bool _isMouseInTarget;
        /// <summary>
        /// True only when a press grabbed a point while the mouse was inside the plot; it makes
        /// MouseMoved drag instead of hover, and MouseHasLeft keeps it while the button is held so
        /// a drag survives leaving the plot.
        /// </summary>
        private bool _shouldFollowMouse;

        /// <summary>
        /// SetCurveForPedal dispatches on the lengths and characters of these names (for example
        /// length 8 with '+', '-' or 'n' at index 6), so renaming one means updating that switch
        /// too.
        /// </summary>
        private const string LINEAR = "Linear";
        private const string SENSE_PLUS_ONE = "Sense +1";
        private const string SENSE_PLUS_TWO = "Sense +2";
        private const string SENSE_MINUS_ONE = "Sense -1";
        private const string SENSE_MINUS_TWO = "Sense -2";
        private const string S_SHAPE = "S shape";
        private const string S_ON_SIDE = "S on side";
        private const string SLOW_START = "Slow start";
        private const string SLOW_END = "Slow end";
        private const string CUSTOM = "Custom";

        /// <summary>
        /// Preset curves hold the output percentages at inputs 0, 20, 40, 60, 80 and 100 in that
        /// order; SetCurveValues reads indexes 0–5 and HandleProfileChanged compares all six, so
        /// each list needs six entries. The lists are static and shared by every instance.
        /// </summary>
        private static List<int> _curveLinear = new List<int> { 0, 20, 40, 60, 80, 100 };
        private static List<int> _curveSensPlusOne = new List<int> { 0, 30, 55, 75, 90, 100 };
        private static List<int> _curveSensPlusTwo = new List<int> { 0, 40, 70, 85, 95, 100 };
        private static List<int> _curveSensMinusOne = new List<int> { 0, 10, 25, 45, 70, 100 };
        private static List<int> _curveSensMinusTwo = new List<int> { 0, 5, 15, 30, 60, 100 };
        private static List<int> _curveSShape = new List<int> { 0, 10, 30, 70, 90, 100 };
        private static List<int> _curveSOnSide = new List<int> { 0, 30, 46, 54, 70, 100 };
        private static List<int> _curveSlowStart = new List<int> { 0, 8, 25, 50, 75, 100 };
        private static List<int> _curveSlowEnd = new List<int> { 0, 25, 50, 75, 92, 100 };

        /// <summary>
        /// Items shown in the combobox, in display order; Custom is listed but has no preset
        /// values.
        /// </summary>
        private ObservableCollection<string> _curveName = new ObservableCollection<string> {
            LINEAR,
            SENSE_PLUS_ONE,
            SENSE_PLUS_TWO,
            SENSE_MINUS_ONE,
            SENSE_MINUS_TWO,
            S_SHAPE,
            S_ON_SIDE,
            SLOW_START,
            SLOW_END,
            CUSTOM
        };

        /// <summary>
        /// Name-to-values lookup used by HandleProfileChanged; Custom is absent, so a profile that
        /// matches no preset falls through to Custom.
        /// </summary>
        private Dictionary<string, List<int>> _curveList = new Dictionary<string, List<int>> {
            { LINEAR, _curveLinear },
            { SENSE_PLUS_ONE, _curveSensPlusOne },
            { SENSE_PLUS_TWO, _curveSensPlusTwo },
            { SENSE_MINUS_ONE, _curveSensMinusOne },
            { SENSE_MINUS_TWO, _curveSensMinusTwo },
            { S_SHAPE, _curveSShape },
            { S_ON_SIDE, _curveSOnSide },
            { SLOW_START, _curveSlowStart },
            { SLOW_END, _curveSlowEnd }
        };

        /// <summary>
        /// The graph is built here so that all series exist before any UpdatePedalGraph call.
        /// </summary>
        public SettingsBaseViewModel(SimBase simBase) {
            _device = simBase;
            IsCurveValueEditable = true;
            PedalOutputPercentageValue = -1;
            InintPedalGraph();
        }

        /// <summary>
        /// Clamps a value to the range from 0 to 100 minus usedDeadzone. Example: with usedDeadzone
        /// 15, 95 becomes 85, -4 becomes 0 and 40 stays 40.
        /// </summary>
        protected int CheckRangeDeadZoneValue(int value, int usedDeadzone) {
            int valueWithAfterDeadzone = 100 - usedDeadzone;

            if (value < 0) {
                value = 0;
            }

            if (value > valueWithAfterDeadzone) {
                return valueWithAfterDeadzone;
            }

            return value;
        }

        public bool IsDebugEnabled {
            get {
                return false;
            }
        }

        public string PedalName {
            get {
                return _device.Name;
            }
        }

        public bool IsCurveValueEditable { get; private set; }

        /// <summary>
        /// Assigning a name applies it at once: a known preset name sends all six values to the
        /// device, while Custom, null and unknown names send nothing. Assigning the same preset
        /// again sends it again.
        /// </summary>
        public string SelectedItemCombobox {
            get {
                return _selectedItemCombobox;
            }

            set {
                _selectedItemCombobox = value;
                SetCurveForPedal(SelectedItemCombobox);
            }
        }

        public int PedalOutputPercentageValue {
            get;
            set;
        }

        public int PedalOutputRawValue {
            get;
            set;
        }

        public ObservableCollection<string> CurveNames {
            get {
                return _curveName;
            }
        }

        /// <summary>
        /// Converts the active profile's bottom deadzone percentage with
        /// Converter.PercentageToTwelveBit; the setter ignores assignments, so the value changes
        /// only through the profile.
        /// </summary>
        public int DeadzoneBottomValueInAdc {
            get {
                return Converter.PercentageToTwelveBit(_device.ActiveProfile.DeadzoneBottomPercentage);
            }

            set { }
        }

        /// <summary>
        /// Read straight from the device on every get; assignments to this and the deadzone output
        /// property are ignored.
        /// </summary>
        public int PedalOutputRawAdcValue {
            get {
                return _device.RawAdcOutputValue;
            }

            set { }
        }

        public int PedalOutputDeadzoneValue {
            get {
                return _device.DeadzoneOutputValue;
            }

            set { }
        }

        /// <summary>
        /// Exposes the output at 0% input as a fraction, so a profile value of 55 reads as 0.55.
        /// The setter turns the fraction back into a whole percentage, clamps it between 0 and the
        /// 20% point, and sends it only if it differs from the profile, so dragging repeatedly to
        /// the same height sends nothing new.
        /// </summary>
        public double PedalOutputZeroInPercentage {
            get {
                if (_device.ActiveProfile.ZeroPercentage == 0) {
                    return 0;
                }

                return _device.ActiveProfile.ZeroPercentage / 100.0;
            }

            set {
                // Math.Round rounds halves to even, so 0.554 gives 55 while 0.125 gives 12.5,
                // which becomes 12.
                int percentage = (int)Math.Round(value * 100, 0);
                // The lower bound is the literal 0 and the upper bound is the current 20% point,
                // so this point never rises above the next one.
                int inputValue = CheckRangeForCurveValues(percentage, 0, _device.ActiveProfile.TwentyPercentage);
                if (inputValue != _device.ActiveProfile.ZeroPercentage) {
                    _device.SendUsbMessageOutputValueWhenInpuValueIsZeroProcent(inputValue);
                }
            }
        }

        /// <summary>
        /// Same pattern, clamped between the 0% and 40% points. Example: with 0% at 10 and 40% at
        /// 50, writing 0.05 gives 5, which is raised to 10.
        /// </summary>
        public double PedalOutputTwentyInPercentage {
            get {
                if (_device.ActiveProfile.TwentyPercentage == 0) {
                    return 0;
                }

                return _device.ActiveProfile.TwentyPercentage / 100.0;
            }

            set {
                int percentage = (int)Math.Round(value * 100, 0);
                int inputValue = CheckRangeForCurveValues(percentage, _device.ActiveProfile.ZeroPercentage, _device.ActiveProfile.FourtyPercentage);
                if (inputValue != _device.ActiveProfile.TwentyPercentage) {
                    _device.SendUsbMessageOutputValueWhenIputValueIsTwentyProcent(inputValue);
                }
            }
        }

        /// <summary>
        /// Clamped between the 20% and 60% points before sending.
        /// </summary>
        public double PedalOutputFourtyInPercentage {
            get {
                if (_device.ActiveProfile.FourtyPercentage == 0) {
                    return 0;
                }

                return _device.ActiveProfile.FourtyPercentage / 100.0;
            }

            set {
                int percentage = (int)Math.Round(value * 100, 0);
                int inputValue = CheckRangeForCurveValues(percentage, _device.ActiveProfile.TwentyPercentage, _device.ActiveProfile.SixtyPercentage);
                if (inputValue != _device.ActiveProfile.FourtyPercentage) {
                    _device.SendUsbMessageOutputValueWhenIputValueIsFourtyProcent(inputValue);
                }
            }
        }

        /// <summary>
        /// Clamped between the 40% and 80% points before sending.
        /// </summary>
        public double PedalOutputSixtyInPercentage {
            get {
                if (_device.ActiveProfile.SixtyPercentage == 0) {
                    return 0;
                }

                return _device.ActiveProfile.SixtyPercentage / 100.0;
            }

            set {
                int percentage = (int)Math.Round(value * 100, 0);
                int inputValue = CheckRangeForCurveValues(percentage, _device.ActiveProfile.FourtyPercentage, _device.ActiveProfile.EightyPercentage);
                if (inputValue != _device.ActiveProfile.SixtyPercentage) {
                    _device.SendUsbMessageOutputValueWhenIputValueIsSixtyProcent(inputValue);
                }
            }
        }

        /// <summary>
        /// Clamped between the 60% and 100% points before sending.
        /// </summary>
        public double PedalOutputEightyInPercentage {
            get {
                if (_device.ActiveProfile.EightyPercentage == 0) {
                    return 0;
                }

                return _device.ActiveProfile.EightyPercentage / 100.0;
            }

            set {
                int percentage = (int)Math.Round(value * 100, 0);
                int inputValue = CheckRangeForCurveValues(percentage, _device.ActiveProfile.SixtyPercentage, _device.ActiveProfile.HundredPercentage);
                if (inputValue != _device.ActiveProfile.EightyPercentage) {
                    _device.SendUsbMessageOutputValueWhenIputValueIsEightyProcent(inputValue);
                }
            }
        }

        /// <summary>
        /// Clamped between the 80% point and the literal 100 before sending.
        /// </summary>
        public double PedalOutputHundredInPercentage {
            get {
                if (_device.ActiveProfile.HundredPercentage == 0) {
                    return 0;
                }

                return _device.ActiveProfile.HundredPercentage / 100.0;
            }

            set {
                int percentage = (int)Math.Round(value * 100, 0);
                int inputValue = CheckRangeForCurveValues(percentage, _device.ActiveProfile.EightyPercentage, 100);
                if (inputValue != _device.ActiveProfile.HundredPercentage) {
                    _device.SendUsbMessageOutputValueWhenIputValueIsHundredProcent(inputValue);
                }
            }
        }

        /// <summary>
        /// The plot bound by the view; UpdatePedalGraph assigns it the same model instance each
        /// time.
        /// </summary>
        public PlotModel PedalGraph {
            get;
            private set;
        }

        /// <summary>
        /// Sends the six values in ascending input order, one USB message per point. Unlike the
        /// property setters, it sends every value even when the point already holds it, and it does
        /// not range-check the values.
        /// </summary>
        private void SetCurveValues(List<int> curveValues) {
            _device.SendUsbMessageOutputValueWhenInpuValueIsZeroProcent(curveValues[0]);
            _device.SendUsbMessageOutputValueWhenIputValueIsTwentyProcent(curveValues[1]);
            _device.SendUsbMessageOutputValueWhenIputValueIsFourtyProcent(curveValues[2]);
            _device.SendUsbMessageOutputValueWhenIputValueIsSixtyProcent(curveValues[3]);
            _device.SendUsbMessageOutputValueWhenIputValueIsEightyProcent(curveValues[4]);
            _device.SendUsbMessageOutputValueWhenIputValueIsHundredProcent(curveValues[5]);
        }

        /// <summary>
        /// Maps a curve name to its preset. It branches first on the name's length and, where
        /// lengths collide, on one character, then confirms with a full string comparison so that
        /// another name of the same shape does nothing. Example: "Sense -2" has length 8 and '-' at
        /// index 6, fails the SENSE_MINUS_ONE test and matches SENSE_MINUS_TWO.
        /// </summary>
        private void SetCurveForPedal(string curveName) {
            if (curveName == null)
                return;
            switch (curveName.Length) {
                case 6:
                    switch (curveName[0]) {
                        case 'L':
                            if (curveName == LINEAR) {
                                SetCurveValues(_curveLinear);
                            }

                            return;
                        // Custom leaves whatever values the device already holds.
                        case 'C':
                            return;
                    }

                    break;
                // Index 6 separates the three kinds of length-8 name: 'n' in Slow end, and '+' or
                // '-' in the Sense names.
                case 8:
                    switch (curveName[6]) {
                        case 'n':
                            if (curveName == SLOW_END) {
                                SetCurveValues(_curveSlowEnd);
                            }

                            return;
                        case '-':
                            if (curveName == SENSE_MINUS_ONE) {
                                SetCurveValues(_curveSensMinusOne);
                            }
                            else if (curveName == SENSE_MINUS_TWO) {
                                SetCurveValues(_curveSensMinusTwo);
                            }

                            return;
                        case '+':
                            if (curveName == SENSE_PLUS_ONE) {
                                SetCurveValues(_curveSensPlusOne);
                            }
                            else if (curveName == SENSE_PLUS_TWO) {
                                SetCurveValues(_curveSensPlusTwo);
                            }

                            return;
                    }

                    break;
                case 7:
                    if (curveName == S_SHAPE) {
                        SetCurveValues(_curveSShape);
                    }

                    return;
                case 9:
                    if (curveName == S_ON_SIDE) {
                        SetCurveValues(_curveSOnSide);
                    }

                    return;
                case 10:
                    if (curveName == SLOW_START) {
                        SetCurveValues(_curveSlowStart);
                    }

                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Finds the preset whose six values equal the active profile's and names it, otherwise
        /// names Custom. It writes the backing field, not the property, so no curve is sent back to
        /// the device. The presets all differ, so at most one can match. Example: a profile of 0,
        /// 30, 46, 54, 70, 100 selects S on side, while changing any one value to 47 gives Custom.
        /// </summary>
        public void HandleProfileChanged() {
            int zeroPercentage = _device.ActiveProfile.ZeroPercentage;
            int twentyPercentage = _device.ActiveProfile.TwentyPercentage;
            int fourtyPercentage = _device.ActiveProfile.FourtyPercentage;
            int sixtyPercentage = _device.ActiveProfile.SixtyPercentage;
            int eightyPercentage = _device.ActiveProfile.EightyPercentage;
            int hundredPercentage = _device.ActiveProfile.HundredPercentage;

            foreach (KeyValuePair<string, List<int>> entry in _curveList) {
                if (entry.Value[0] == zeroPercentage && entry.Value[1] == twentyPercentage && entry.Value[2] == fourtyPercentage && entry.Value[3] == sixtyPercentage && entry.Value[4] == eightyPercentage && entry.Value[5] == hundredPercentage) {
                    _selectedItemCombobox = entry.Key;
                    return;
                }
            }

            _selectedItemCombobox = CUSTOM;
        }

        /// <summary>
        /// Clamps first to the neighbour bounds, then to 0–100. If the minimum exceeds the maximum,
        /// the minimum is returned because it is tested first. Example: 120 with bounds 60 and 100
        /// returns 100, and 30 with bounds 40 and 80 returns 40.
        /// </summary>
        private int CheckRangeForCurveValues(int value, int minimumPercentageValue, int maximumPercentageValue) {
            if (value < minimumPercentageValue) {
                return minimumPercentageValue;
            }

            if (value > maximumPercentageValue) {
                return maximumPercentageValue;
            }

            if (value < 0) {
                return 0;
            }

            if (value > 100) {
                return 100;
            }

            return value;
        }

        /// <summary>
        /// Builds the plot once: two fixed axes, the mouse handlers and five series. The point
        /// counts set here are later overwritten by index, so UpdatePedalGraph and MouseMoved
        /// depend on the first three series having six points and the two marker series having one.
        /// </summary>
        private void InintPedalGraph() {
            _plotModel = new PlotModel {
                PlotAreaBorderColor = OxyColors.Transparent,
                PlotAreaBorderThickness = new OxyThickness(0, 0, 0, 0),
            };
            // The range reaches 0.1 beyond 0 and 100 so that points at the extremes fall inside
            // the plot area; equal absolute limits and disabled zoom keep the view fixed.
            var yaxis = new LinearAxis {
                IsZoomEnabled = false,
                Position = AxisPosition.Left,
                Maximum = 100.1,
                Minimum = -0.1,
                AbsoluteMaximum = 100.1,
                AbsoluteMinimum = -0.1,
                MinorGridlineStyle = LineStyle.Solid,
                MinorGridlineColor = OxyColor.FromArgb(200, 255, 255, 255),
                MinorGridlineThickness = 1,
                MajorGridlineStyle = LineStyle.Solid,
                MajorGridlineColor = OxyColor.FromArgb(200, 255, 255, 255),
                MajorGridlineThickness = 1
            };

            var xaxis = new LinearAxis {
                IsZoomEnabled = false,
                Position = AxisPosition.Bottom,
                Maximum = 100.1,
                Minimum = -0.1,
                AbsoluteMaximum = 100.1,
                AbsoluteMinimum = -0.1,
                MinorGridlineStyle = LineStyle.Solid,
                MinorGridlineColor = OxyColor.FromArgb(200, 255, 255, 255),
                MinorGridlineThickness = 1,
                MajorGridlineStyle = LineStyle.Solid,
                MajorGridlineColor = OxyColor.FromArgb(200, 255, 255, 255),
                MajorGridlineThickness = 1
            };

            _plotModel.Axes.Add(xaxis);
            _plotModel.Axes.Add(yaxis);

            #region Mouse functions
            // The lambdas capture both axes so that the handlers can convert screen positions to
            // data coordinates.
            _plotModel.MouseEnter += (_, __) => MouseHasEntered();
            _plotModel.MouseLeave += (_, __) => MouseHasLeft();
            _plotModel.MouseDown += (_, e) => MouseButtonIsClicked(e.Position, xaxis, yaxis);
            _plotModel.MouseUp += (_, __) => MouseButtonIsLetGo();
            _plotModel.MouseMove += (_, e) => MouseMoved(e.Position, xaxis, yaxis);
            #endregion

            _lineSeriesOne = new LineSeries {
                MarkerType = MarkerType.Circle,
                CanTrackerInterpolatePoints = false
            };

            // Placeholder points with y = 0 until UpdatePedalGraph replaces them with the profile
            // values.
            _lineSeriesOne.Points.Add(new DataPoint(0, 0));
            _lineSeriesOne.Points.Add(new DataPoint(20, 0));
            _lineSeriesOne.Points.Add(new DataPoint(40, 0));
            _lineSeriesOne.Points.Add(new DataPoint(60, 0));
            _lineSeriesOne.Points.Add(new DataPoint(80, 0));
            _lineSeriesOne.Points.Add(new DataPoint(100, 0));

            _lineSeriesTwo = new LineSeries {
                Color = OxyColor.FromArgb(65, 0, 0, 255),
                CanTrackerInterpolatePoints = false,
                StrokeThickness = 1.2
            };

            // Vertical line at x = 0 until the first update moves it.
            _lineSeriesTwo.Points.Add(new DataPoint(0, 0));
            _lineSeriesTwo.Points.Add(new DataPoint(0, 20));
            _lineSeriesTwo.Points.Add(new DataPoint(0, 40));
            _lineSeriesTwo.Points.Add(new DataPoint(0, 60));
            _lineSeriesTwo.Points.Add(new DataPoint(0, 80));
            _lineSeriesTwo.Points.Add(new DataPoint(0, 100));

            _lineSeriesThree = new LineSeries {
                Color = OxyColor.FromArgb(65, 0, 0, 255),
                CanTrackerInterpolatePoints = false,
                StrokeThickness = 1.2
            };

            // Horizontal line at y = 0 until the first update moves it.
            _lineSeriesThree.Points.Add(new DataPoint(0, 0));
            _lineSeriesThree.Points.Add(new DataPoint(20, 0));
            _lineSeriesThree.Points.Add(new DataPoint(40, 0));
            _lineSeriesThree.Points.Add(new DataPoint(60, 0));
            _lineSeriesThree.Points.Add(new DataPoint(80, 0));
            _lineSeriesThree.Points.Add(new DataPoint(100, 0));

            _lineSeriesFour = new LineSeries {
                Color = OxyColor.FromArgb(255, 255, 0, 0),
                MarkerType = MarkerType.Circle,
                MarkerSize = 0,
                CanTrackerInterpolatePoints = false
            };

            // Starts outside the -0.1 to 100.1 axis range with marker size 0, so nothing shows
            // until a hover or drag moves it.
            _lineSeriesFour.Points.Add(new DataPoint(-10, -10));


            _lineSeriesFive = new LineSeries {
                Color = OxyColor.FromArgb(127, 255, 0, 0),
                MarkerType = MarkerType.Circle,
                MarkerSize = 5,
                CanTrackerInterpolatePoints = false
            };

            // Also starts outside the visible range; MouseHasLeft and MouseButtonIsLetGo later
            // hide it by setting MarkerSize to 0.
            _lineSeriesFive.Points.Add(new DataPoint(-10, -10));

            // Series draw in the order added, so the two markers added last appear over the curve
            // and the guide lines.
            _plotModel.Series.Add(_lineSeriesOne);
            _plotModel.Series.Add(_lineSeriesTwo);
            _plotModel.Series.Add(_lineSeriesThree);
            _plotModel.Series.Add(_lineSeriesFour);
            _plotModel.Series.Add(_lineSeriesFive);
        }

        /// <summary>
        /// Redraws the curve from the active profile and places the guide lines for the given
        /// output percentage. The input is found by inverse linear interpolation over the first
        /// 20-point segment whose output range contains the value. A segment with equal end values
        /// is skipped to avoid dividing by zero, a segment whose values fall never matches, and if
        /// no segment matches the input stays 0.
        /// </summary>
        protected void UpdatePedalGraph(int outputInPercentage) {
            int zeroPercentage = _device.ActiveProfile.ZeroPercentage;
            int twentyPercentage = _device.ActiveProfile.TwentyPercentage;
            int fourtyPercentage = _device.ActiveProfile.FourtyPercentage;
            int sixtyPercentage = _device.ActiveProfile.SixtyPercentage;
            int eightyPercentage = _device.ActiveProfile.EightyPercentage;
            int hundredPercentage = _device.ActiveProfile.HundredPercentage;

            _lineSeriesOne.Points[0] = new DataPoint(0, zeroPercentage);
            _lineSeriesOne.Points[1] = new DataPoint(20, twentyPercentage);
            _lineSeriesOne.Points[2] = new DataPoint(40, fourtyPercentage);
            _lineSeriesOne.Points[3] = new DataPoint(60, sixtyPercentage);
            _lineSeriesOne.Points[4] = new DataPoint(80, eightyPercentage);
            _lineSeriesOne.Points[5] = new DataPoint(100, hundredPercentage);

            double inputInPercentage = 0;

            // Example with Sense +1 (0, 30, 55, 75, 90, 100) and output 40: the first segment ends
            // at 30, so the second applies and gives 20 / (55 − 30) × (40 − 30) + 20 = 28. A value
            // on a breakpoint matches the earlier segment, which gives that breakpoint's input
            // either way.
            if (twentyPercentage != zeroPercentage && outputInPercentage >= zeroPercentage && outputInPercentage <= twentyPercentage) {
                inputInPercentage = (20.0 / (twentyPercentage - zeroPercentage)) * (outputInPercentage - zeroPercentage) + 0.0;
            }
            else if (fourtyPercentage != twentyPercentage && outputInPercentage >= twentyPercentage && outputInPercentage <= fourtyPercentage) {
                inputInPercentage = (20.0 / (fourtyPercentage - twentyPercentage)) * (outputInPercentage - twentyPercentage) + 20.0;
            }
            else if (sixtyPercentage != fourtyPercentage && outputInPercentage >= fourtyPercentage && outputInPercentage <= sixtyPercentage) {
                inputInPercentage = (20.0 / (sixtyPercentage - fourtyPercentage)) * (outputInPercentage - fourtyPercentage) + 40.0;
            }
            else if (eightyPercentage != sixtyPercentage && outputInPercentage >= sixtyPercentage && outputInPercentage <= eightyPercentage) {
                inputInPercentage = (20.0 / (eightyPercentage - sixtyPercentage)) * (outputInPercentage - sixtyPercentage) + 60.0;
            }
            else if (hundredPercentage != eightyPercentage && outputInPercentage >= eightyPercentage && outputInPercentage <= hundredPercentage) {
                inputInPercentage = (20.0 / (hundredPercentage - eightyPercentage)) * (outputInPercentage - eightyPercentage) + 80.0;
            }

            _lineSeriesTwo.Points[0] = new DataPoint(inputInPercentage, 0);
            _lineSeriesTwo.Points[1] = new DataPoint(inputInPercentage, 20);
            _lineSeriesTwo.Points[2] = new DataPoint(inputInPercentage, 40);
            _lineSeriesTwo.Points[3] = new DataPoint(inputInPercentage, 60);
            _lineSeriesTwo.Points[4] = new DataPoint(inputInPercentage, 80);
            _lineSeriesTwo.Points[5] = new DataPoint(inputInPercentage, 100);

            _lineSeriesThree.Points[0] = new DataPoint(0, outputInPercentage);
            _lineSeriesThree.Points[1] = new DataPoint(20, outputInPercentage);
            _lineSeriesThree.Points[2] = new DataPoint(40, outputInPercentage);
            _lineSeriesThree.Points[3] = new DataPoint(60, outputInPercentage);
            _lineSeriesThree.Points[4] = new DataPoint(80, outputInPercentage);
            _lineSeriesThree.Points[5] = new DataPoint(100, outputInPercentage);

            // Passing true makes OxyPlot refresh its data from the changed points before
            // redrawing.
            _plotModel.InvalidatePlot(true);
            PedalGraph = _plotModel;

        }

        private void MouseHasEntered() {
            _isMouseInTarget = true;
        }

        /// <summary>
        /// Clears the hover state on exit, except during a drag that began inside the plot: that
        /// drag keeps its markers and following state, so the point can still be dragged from
        /// outside until the button is released.
        /// </summary>
        private void MouseHasLeft() {
            _isMouseInTarget = false;
            if (_shouldFollowMouse && _isMouseHeldDown) {
                return;
            }

            _lineSeriesFour.MarkerSize = 0;
            _lineSeriesFive.MarkerSize = 0;
            _shouldFollowMouse = false;
        }

        /// <summary>
        /// Chooses a point by x alone: the truncated x must lie within 5 of a breakpoint, whatever
        /// the y position. Truncation toward zero widens each band slightly: x = 25.8 becomes 25
        /// and grabs index 1, and x = -5.9 becomes -5 and grabs index 0. A press between bands
        /// clears the held flag but leaves _grabbedIndex as it was.
        /// </summary>
        private void MouseButtonIsClicked(ScreenPoint position, LinearAxis xAxis, LinearAxis yAxis) {
            DataPoint DP = Axis.InverseTransform(position, xAxis, yAxis);

            int indexPos = (int)DP.X;
            if (-5 <= indexPos && indexPos <= 5) {
                _grabbedIndex = 0;
            }
            else if (15 <= indexPos && indexPos <= 25) {
                _grabbedIndex = 1;
            }
            else if (35 <= indexPos && indexPos <= 45) {
                _grabbedIndex = 2;
            }
            else if (55 <= indexPos && indexPos <= 65) {
                _grabbedIndex = 3;
            }
            else if (75 <= indexPos && indexPos <= 85) {
                _grabbedIndex = 4;
            }
            else if (95 <= indexPos && indexPos <= 105) {
                _grabbedIndex = 5;
            }
            else {
                _isMouseHeldDown = false;
                return;
            }
            _isMouseHeldDown = true;
            // A drag starts only if MouseEnter has been seen, so a press without it does not move
            // the point.
            _shouldFollowMouse = _isMouseInTarget;
        }

        /// <summary>
        /// Releasing the button ends any drag and hides both markers.
        /// </summary>
        private void MouseButtonIsLetGo() {
            _lineSeriesFour.MarkerSize = 0;
            _lineSeriesFive.MarkerSize = 0;
            _isMouseHeldDown = false;
            _shouldFollowMouse = false;
        }

        /// <summary>
        /// Either drags the grabbed point or highlights a point near the cursor, choosing between
        /// the two by _shouldFollowMouse.
        /// </summary>
        private void MouseMoved(ScreenPoint position, LinearAxis xAxis, LinearAxis yAxis) {
            DataPoint DP = Axis.InverseTransform(position, xAxis, yAxis);

            int indexPos = (int)DP.X;
            int indexValue = (int)DP.Y;

            if (_shouldFollowMouse) {
                if (_grabbedIndex < 0) {
                    return;
                }

                // Orange marks a drag, and the hover branch uses green.
                _lineSeriesFour.Color = OxyColor.FromArgb(255, 255, 85, 0);
                _lineSeriesFive.Color = OxyColor.FromArgb(75, 255, 85, 0);
                // For example, grabbed index 3 places the marker at x = 60.
                int xIndex = _grabbedIndex * 20;
                double yValue = DP.Y;
                // The property setters clamp and send this fraction; reading the property back
                // places the marker at the value the active profile then reports, not at the raw
                // mouse height.
                double percentage = yValue / 100.0;

                if (_grabbedIndex == 0) {
                    PedalOutputZeroInPercentage = percentage;

                    yValue = PedalOutputZeroInPercentage * 100;
                }
                else if (_grabbedIndex == 1) {
                    PedalOutputTwentyInPercentage = percentage;

                    yValue = PedalOutputTwentyInPercentage * 100;
                }
                else if (_grabbedIndex == 2) {
                    PedalOutputFourtyInPercentage = percentage;

                    yValue = PedalOutputFourtyInPercentage * 100;
                }
                else if (_grabbedIndex == 3) {
                    PedalOutputSixtyInPercentage = percentage;

                    yValue = PedalOutputSixtyInPercentage * 100;
                }
                else if (_grabbedIndex == 4) {
                    PedalOutputEightyInPercentage = percentage;

                    yValue = PedalOutputEightyInPercentage * 100;
                }
                else if (_grabbedIndex == 5) {
                    PedalOutputHundredInPercentage = percentage;

                    yValue = PedalOutputHundredInPercentage * 100;
                }

                _lineSeriesFour.MarkerSize = 5;
                _lineSeriesFive.MarkerSize = 10;
                _lineSeriesFour.Points[0] = new DataPoint(xIndex, yValue);
                _lineSeriesFive.Points[0] = new DataPoint(xIndex, yValue);
            }
            else {
                // Hover needs the cursor in a point's x band, from 5 below up to but not including
                // 5 above (the press test also accepts +5), and strictly within 5 of the point's y
                // value.
                _lineSeriesFour.Color = OxyColor.FromArgb(255, 78, 154, 6);
                _lineSeriesFive.Color = OxyColor.FromArgb(75, 78, 154, 6);
                if (indexPos < 5 && indexPos >= -5) {
                    // Example: with the 0% point at y 10, a cursor at y 14.9 truncates to 14 and
                    // highlights it, while y 15 does not.
                    if (indexValue < _lineSeriesOne.Points[0].Y + 5 && indexValue > _lineSeriesOne.Points[0].Y - 5) {
                        _lineSeriesFour.MarkerSize = 5;
                        _lineSeriesFour.Points[0] = new DataPoint(_lineSeriesOne.Points[0].X, _lineSeriesOne.Points[0].Y);
                        _lineSeriesFive.MarkerSize = 10;
                        _lineSeriesFive.Points[0] = new DataPoint(_lineSeriesOne.Points[0].X, _lineSeriesOne.Points[0].Y);
                        return;
                    }
                }
                else if (indexPos < 25 && indexPos >= 15) {
                    if (indexValue < _lineSeriesOne.Points[1].Y + 5 && indexValue > _lineSeriesOne.Points[1].Y - 5) {
                        _lineSeriesFour.MarkerSize = 5;
                        _lineSeriesFour.Points[0] = new DataPoint(_lineSeriesOne.Points[1].X, _lineSeriesOne.Points[1].Y);
                        _lineSeriesFive.MarkerSize = 10;
                        _lineSeriesFive.Points[0] = new DataPoint(_lineSeriesOne.Points[1].X, _lineSeriesOne.Points[1].Y);
                        return;
                    }
                }
                else if (indexPos < 45 && indexPos >= 35) {
                    if (indexValue < _lineSeriesOne.Points[2].Y + 5 && indexValue > _lineSeriesOne.Points[2].Y - 5) {
                        _lineSeriesFour.MarkerSize = 5;
                        _lineSeriesFour.Points[0] = new DataPoint(_lineSeriesOne.Points[2].X, _lineSeriesOne.Points[2].Y);
                        _lineSeriesFive.MarkerSize = 10;
                        _lineSeriesFive.Points[0] = new DataPoint(_lineSeriesOne.Points[2].X, _lineSeriesOne.Points[2].Y);
                        return;
                    }
                }
                else if (indexPos < 65 && indexPos >= 55) {
                    if (indexValue < _lineSeriesOne.Points[3].Y + 5 && indexValue > _lineSeriesOne.Points[3].Y - 5) {
                        _lineSeriesFour.MarkerSize = 5;
                        _lineSeriesFour.Points[0] = new DataPoint(_lineSeriesOne.Points[3].X, _lineSeriesOne.Points[3].Y);
                        _lineSeriesFive.MarkerSize = 10;
                        _lineSeriesFive.Points[0] = new DataPoint(_lineSeriesOne.Points[3].X, _lineSeriesOne.Points[3].Y);
                        return;
                    }
                }
                else if (indexPos < 85 && indexPos >= 75) {
                    if (indexValue < _lineSeriesOne.Points[4].Y + 5 && indexValue > _lineSeriesOne.Points[4].Y - 5) {
                        _lineSeriesFour.MarkerSize = 5;
                        _lineSeriesFour.Points[0] = new DataPoint(_lineSeriesOne.Points[4].X, _lineSeriesOne.Points[4].Y);
                        _lineSeriesFive.MarkerSize = 10;
                        _lineSeriesFive.Points[0] = new DataPoint(_lineSeriesOne.Points[4].X, _lineSeriesOne.Points[4].Y);
                        return;
                    }
                }
                else if (indexPos < 105 && indexPos >= 95) {
                    if (indexValue < _lineSeriesOne.Points[5].Y + 5 && indexValue > _lineSeriesOne.Points[5].Y - 5) {
                        _lineSeriesFour.MarkerSize = 5;
                        _lineSeriesFour.Points[0] = new DataPoint(_lineSeriesOne.Points[5].X, _lineSeriesOne.Points[5].Y);
                        _lineSeriesFive.MarkerSize = 10;
                        _lineSeriesFive.Points[0] = new DataPoint(_lineSeriesOne.Points[5].X, _lineSeriesOne.Points[5].Y);
                        return;
                    }
                }
                else {
                    // Only a cursor outside every x band hides the markers; a cursor inside a band
                    // but too far away in y leaves them at their last size and position.
                    _lineSeriesFour.MarkerSize = 0;
                    _lineSeriesFive.MarkerSize = 0;
                }
            }
        }
    }
}
