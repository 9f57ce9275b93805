/*
 * Lets the user pick and edit a six-point output curve for one pedal and shows that curve on an
 * OxyPlot graph. Choosing a preset name sends its six values to the pedal through PedalBase. Each
 * of the six percentage properties reads the pedal's active profile and sends one value, after
 * clamping it between its neighbours. HandleProfileChanged maps the profile's current values back
 * to a preset name, or to Custom when none match. The graph is built once in the constructor, and
 * UpdatePedalGraph redraws the curve and crosshair from the profile and a reported output. The
 * mouse handlers share hover and drag flags, so a click near a point followed by mouse moves
 * rewrites that point's value.
 */
using LibEvremex.Sim_Pedals_Sprint;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using SmartControl.ViewModels.Framework;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SmartControl.Controller_Sprint_Pedal.ViewModels
{
    /// <summary>
    /// Drives the per-pedal settings view (throttle/brake/clutch). Handles
    /// setting curve presets, reading/writing the pedal profile, and
    /// rendering the interactive output-curve graph. Delegates communication
    /// with the pedal firmware to <see cref="PedalBase"/>, which wraps the
    /// USB message protocol.
    /// </summary>
    public class PedalSettingsBaseViewModel : ObservableObject
    {
        #region Const

        /// <summary>
        /// These strings serve as combobox entries, as dictionary keys and as switch labels in
        /// SetCurveForPedal, so a preset is only recognised if its text matches exactly in every
        /// one of those places.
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

        #endregion Const

        #region Public properties

        /// <summary>
        /// True while the mouse cursor is inside the graph area.
        /// </summary>
        protected bool IsMouseOnGraph { get { return _isMouseInTarget; } }

        #endregion Public properties

        #region Private fields

        /// <summary>
        /// Every curve value shown or edited here is read from this object's ActiveProfile, and
        /// every change is sent through its USB message methods.
        /// </summary>
        private PedalBase _pedal;                               // raw throttle/brake/clutch driver
        private string _selectedItemCombobox;                   // current preset name
        private PlotModel _plotModel;
        /// <summary>
        /// Roles: One is the draggable six-point curve, Two is a vertical line at the computed
        /// input position, Three is a horizontal line at the reported output, and Four and Five are
        /// the inner marker and wider halo that highlight a hovered or grabbed point.
        /// </summary>
        private LineSeries _lineSeriesOne, _lineSeriesTwo, _lineSeriesThree, _lineSeriesFour, _lineSeriesFive;
        private bool _isMouseHeldDown;                          // user dragging a control point
        private bool _isMouseInTarget;                          // cursor currently over graph
        /// <summary>
        /// Set by MouseButtonIsClicked and read by MouseMoved to choose which bucket property a
        /// drag writes; the value -1 makes the drag branch do nothing.
        /// </summary>
        private int _grabbedIndex = -1;                         // which control point (0..5) is held
        /// <summary>
        /// Set from _isMouseInTarget when a click lands in a point's column, and cleared on release
        /// or when the cursor leaves without dragging; while true, MouseMoved edits the curve
        /// instead of updating the hover highlight.
        /// </summary>
        private bool _shouldFollowMouse;                        // true only while over a grabbable point

        /// <summary>
        /// Combobox order; Custom is listed here but has no entry in _curveList and no case in
        /// SetCurveForPedal.
        /// </summary>
        private ObservableCollection<string> _curveName = new ObservableCollection<string>()
        {
            LINEAR, SENSE_PLUS_ONE, SENSE_PLUS_TWO, SENSE_MINUS_ONE, SENSE_MINUS_TWO, S_SHAPE, S_ON_SIDE, SLOW_START, SLOW_END, CUSTOM
        };

        /// <summary>
        /// Each preset holds six output percentages for inputs 0, 20, 40, 60, 80 and 100 %,
        /// starting at 0, ending at 100 and never decreasing. These lists are static and shared by
        /// every instance, and SetCurveValues sends them without passing them through
        /// CheckRangeForCurveValues.
        /// </summary>
        private static List<int> _curveLinear     = new List<int>() {   0,  20,  40,  60,  80, 100 };
        private static List<int> _curveSensPlusOne = new List<int>() {  0,  30,  55,  75,  90, 100 };
        private static List<int> _curveSensPlusTwo = new List<int>() {  0,  40,  70,  85,  95, 100 };
        private static List<int> _curveSensMinusOne = new List<int>() { 0,  10,  25,  45,  70, 100 };
        private static List<int> _curveSensMinusTwo = new List<int>() { 0,   5,  15,  30,  60, 100 };
        private static List<int> _curveSShape    = new List<int>() {   0,  10,  30,  70,  90, 100 };
        private static List<int> _curveSOnSide   = new List<int>() {   0,  30,  46,  54,  70, 100 };
        private static List<int> _curveSlowStart = new List<int>() {   0,   8,  25,  50,  75, 100 };
        private static List<int> _curveSlowEnd   = new List<int>() {   0,  25,  50,  75,  92, 100 };

        /// <summary>
        /// Only HandleProfileChanged reads this map, to look up a name from values;
        /// SetCurveForPedal uses its own switch, so a new preset has to be added in both places.
        /// </summary>
        private Dictionary<string, List<int>> _curveList = new Dictionary<string, List<int>>()
        {
            { LINEAR, _curveLinear }, { SENSE_PLUS_ONE, _curveSensPlusOne }, { SENSE_PLUS_TWO, _curveSensPlusTwo },
            { SENSE_MINUS_ONE, _curveSensMinusOne }, { SENSE_MINUS_TWO, _curveSensMinusTwo }, { S_SHAPE, _curveSShape },
            { S_ON_SIDE, _curveSOnSide }, { SLOW_START, _curveSlowStart }, { SLOW_END, _curveSlowEnd }
        };

        #endregion Private fields

        #region Constructor

        /// <param name="pedal">the throttle/brake/clutch pedal to control</param>
        public PedalSettingsBaseViewModel(PedalBase pedal)
        {
            // The graph below reads nothing from the pedal yet; curve points stay at 0 until
            // UpdatePedalGraph runs, and PedalGraph stays null until that first call.
            _pedal = pedal;
            IsCurveValueEditable = true;
            // Starts at -1 until a reading is stored.
            PedalOutputPercentageValue = -1;

            InintPedalGraph();
        }

        #endregion Constructor

        #region Private methods

        /// <summary>
        /// Clamps an output-in-percent value between 0 and the range left
        /// over after the given deadzone.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="usedDeadzone"></param>
        /// <returns></returns>
        protected int CheckRangeDeadZoneValue(int value, int usedDeadzone)
        {
            // Upper bound is whatever is left after the deadzone. For example, deadzone 15 gives a
            // bound of 85, so 90 returns 85 and -3 returns 0; a deadzone above 100 makes the bound
            // negative, and that bound is then returned.
            int adjustedPercentValue = (100 - usedDeadzone);

            // minimum must be 0
            if (value < 0)
            {
                value = 0;
            }

            // check if minimum is lower than the adjusted percent value
            if (value > adjustedPercentValue)
            {
                return adjustedPercentValue;
            }

            return value;
        }

        #endregion Private methods

        #region Public members

        /// <summary>
        /// Display name of the pedal (Throttle / Brake / Clutch),
        /// forwarded to the underlying <see cref="PedalBase"/>.
        /// </summary>
        public string PedalName { get { return _pedal.PedalName; } }

        /// <summary>
        /// Whether the curve values can be edited.
        /// </summary>
        public bool IsCurveValueEditable { get; private set; }

        /// <summary>
        /// Name of the curve preset currently displayed. Setting this fires
        /// <see cref="SetCurveForPedal"/>, which pushes the preset's six
        /// output values to the pedal firmware in one burst.
        /// </summary>
        public string SelectedItemCombobox
        {
            // Reads the field only. HandleProfileChanged writes the field directly, which leaves
            // the pedal alone.
            get { return _selectedItemCombobox; }
            set
            {
                _selectedItemCombobox = value;
                // The field is set first because SetCurveForPedal receives it through the getter.
                // Assigning the same name again sends the preset again; null and Custom send
                // nothing.
                SetCurveForPedal(SelectedItemCombobox);
            }
        }

        /// <summary>
        /// Last reported input position, good for displaying the output
        /// position of the pedal on the graph
        /// </summary>
        public int PedalOutputPercentageValue { get; set; }

        /// <summary>
        /// Last reported raw pedal value, in the hardware's native counts.
        /// </summary>
        public int PedalOutputRawValue { get; set; }

        /// <summary>
        /// List of all possible curve values used for the combobox
        /// </summary>
        public ObservableCollection<string> CurveNames { get { return _curveName; } }

        /// <summary>
        /// Curve output at 0 % input, as a fraction (0..1)
        /// </summary>
        public double PedalOutputZeroInPercentage
        {
            get
            {
                // Converts the profile's 0..100 integer into a 0..1 fraction for binding; both
                // branches give 0 when the stored value is 0.
                return _pedal.ActiveProfile.ZeroPercentage == 0
                     ? 0
                     : (_pedal.ActiveProfile.ZeroPercentage / 100.0);
            }

            set
            {
                // Rounds to the nearest whole percent, so 0.554 becomes 55; fractions finer than 1
                // % are dropped.
                int percentageValue = (int)Math.Round(value * 100);                                                 //set the percentage value in percentage between the given values
                // The lower bound is fixed at 0 and the upper bound is the profile's current 20 %
                // value, so this point can never rise above its right-hand neighbour.
                int newCheckedValue = CheckRangeForCurveValues(percentageValue, 0, _pedal.ActiveProfile.TwentyPercentage);  //now check for curve out of range error

                if (newCheckedValue != _pedal.ActiveProfile.ZeroPercentage)                                                //only set the value if its different from the original
                {
                    _pedal.SendUsbMessageOutputValueWhenInpuValueIsZeroProcent(newCheckedValue);
                }
            }
        }

        /// <summary>
        /// Curve output at 20 % input, same as <see cref="PedalOutputZeroInPercentage"/>
        /// </summary>
        public double PedalOutputTwentyInPercentage
        {
            get
            {
                return _pedal.ActiveProfile.TwentyPercentage == 0
                     ? 0
                     : (_pedal.ActiveProfile.TwentyPercentage / 100.0);
            }

            set
            {
                int percentageValue = (int)Math.Round(value * 100);                                                 //set the percentage value in percentage between the given values
                // Bounded by both neighbours read from the profile. For example, with a 0 % value
                // of 10 and a 40 % value of 40, setting 0.55 gives 55, which is clamped to 40.
                int newCheckedValue = CheckRangeForCurveValues(percentageValue, _pedal.ActiveProfile.ZeroPercentage, _pedal.ActiveProfile.FourtyPercentage);  //now check for curve out of range error

                if (newCheckedValue != _pedal.ActiveProfile.TwentyPercentage)                                              //only set the value if its different from the original
                {
                    _pedal.SendUsbMessageOutputValueWhenIputValueIsTwentyProcent(newCheckedValue);
                }
            }
        }

        /// <summary>
        /// Output at 40 % input, bounded by the 20 % and 60 % values; it works the same way as the
        /// properties above.
        /// </summary>
        public double PedalOutputFourtyInPercentage
        {
            get
            {
                return _pedal.ActiveProfile.FourtyPercentage == 0
                     ? 0
                     : (_pedal.ActiveProfile.FourtyPercentage / 100.0);
            }

            set
            {
                int percentageValue = (int)Math.Round(value * 100);                                                 //set the percentage value in percentage between the given values
                int newCheckedValue = CheckRangeForCurveValues(percentageValue, _pedal.ActiveProfile.TwentyPercentage, _pedal.ActiveProfile.SixtyPercentage);  //now check for curve out of range error

                if (newCheckedValue != _pedal.ActiveProfile.FourtyPercentage)                                              //only set the value if its different from the original
                {
                    _pedal.SendUsbMessageOutputValueWhenIputValueIsFourtyProcent(newCheckedValue);
                }
            }
        }

        /// <summary>
        /// Output at 60 % input, bounded by the 40 % and 80 % values.
        /// </summary>
        public double PedalOutputSixtyInPercentage
        {
            get
            {
                return _pedal.ActiveProfile.SixtyPercentage == 0
                     ? 0
                     : (_pedal.ActiveProfile.SixtyPercentage / 100.0);
            }

            set
            {
                int percentageValue = (int)Math.Round(value * 100);                                                 //set the percentage value in percentage between the given values
                int newCheckedValue = CheckRangeForCurveValues(percentageValue, _pedal.ActiveProfile.FourtyPercentage, _pedal.ActiveProfile.EightyPercentage);   //now check for curve out of range error

                if (newCheckedValue != _pedal.ActiveProfile.SixtyPercentage)                                               //only set the value if its different from the original
                {
                    _pedal.SendUsbMessageOutputValueWhenIputValueIsSixtyProcent(newCheckedValue);
                }
            }
        }

        /// <summary>
        /// Output at 80 % input, bounded by the 60 % and 100 % values.
        /// </summary>
        public double PedalOutputEightyInPercentage
        {
            get
            {
                return _pedal.ActiveProfile.EightyPercentage == 0
                     ? 0
                     : (_pedal.ActiveProfile.EightyPercentage / 100.0);
            }

            set
            {
                int percentageValue = (int)Math.Round(value * 100);                                                 //set the percentage value in percentage between the given values
                int newCheckedValue = CheckRangeForCurveValues(percentageValue, _pedal.ActiveProfile.SixtyPercentage, _pedal.ActiveProfile.HundredPercentage);   //now check for curve out of range error

                if (newCheckedValue != _pedal.ActiveProfile.EightyPercentage)                                              //only set the value if its different from the original
                {
                    _pedal.SendUsbMessageOutputValueWhenIputValueIsEightyProcent(newCheckedValue);
                }
            }
        }

        /// <summary>
        /// Output at 100 % input, bounded by the 80 % value and 100.
        /// </summary>
        public double PedalOutputHundredInPercentage
        {
            get
            {
                return _pedal.ActiveProfile.HundredPercentage == 0
                     ? 0
                     : (_pedal.ActiveProfile.HundredPercentage / 100.0);
            }

            set
            {
                int percentageValue = (int)Math.Round(value * 100);                                                 //set the percentage value in percentage between the given values
                // The upper bound is the literal 100 because this point has no right-hand
                // neighbour.
                int newCheckedValue = CheckRangeForCurveValues(percentageValue, _pedal.ActiveProfile.EightyPercentage, 100);   //now check for curve out of range error

                if (newCheckedValue != _pedal.ActiveProfile.HundredPercentage)                                             //only set the value if its different from the original
                {
                    _pedal.SendUsbMessageOutputValueWhenIputValueIsHundredProcent(newCheckedValue);
                }
            }
        }

        /// <summary>
        /// Oxyplot <see cref="PlotModel"/> binded to the pedal graph view
        /// </summary>
        public PlotModel PedalGraph { get; private set; }

        /// <summary>
        /// Pushes six pedal output values (one per 20 % input bucket) to the
        /// pedal firmware over USB.
        /// </summary>
        /// <param name="curveValues"></param>
        private void SetCurveValues(List<int> curveValues)
        {
            // Sends one message per bucket, from index 0 to 5, using the list as given; the list
            // must have at least six entries, or the indexing throws.
            _pedal.SendUsbMessageOutputValueWhenInpuValueIsZeroProcent(curveValues[0]);
            _pedal.SendUsbMessageOutputValueWhenIputValueIsTwentyProcent(curveValues[1]);
            _pedal.SendUsbMessageOutputValueWhenIputValueIsFourtyProcent(curveValues[2]);
            _pedal.SendUsbMessageOutputValueWhenIputValueIsSixtyProcent(curveValues[3]);
            _pedal.SendUsbMessageOutputValueWhenIputValueIsEightyProcent(curveValues[4]);
            _pedal.SendUsbMessageOutputValueWhenIputValueIsHundredProcent(curveValues[5]);
        }

        /// <summary>
        /// Selects the current curve preset
        /// </summary>
        /// <param name="curveName"></param>
        private void SetCurveForPedal(string curveName)
        {
            // A null name, for example when the combobox is cleared, must not reach the switch or
            // send anything.
            if (curveName == null)
            {
                return;
            }

            switch (curveName)
            {
                case LINEAR:
                    SetCurveValues(_curveLinear);
                    break;

                case SENSE_PLUS_ONE:
                    SetCurveValues(_curveSensPlusOne);
                    break;

                case SENSE_PLUS_TWO:
                    SetCurveValues(_curveSensPlusTwo);
                    break;

                case SENSE_MINUS_ONE:
                    SetCurveValues(_curveSensMinusOne);
                    break;

                case SENSE_MINUS_TWO:
                    SetCurveValues(_curveSensMinusTwo);
                    break;

                case S_SHAPE:
                    SetCurveValues(_curveSShape);
                    break;

                case S_ON_SIDE:
                    SetCurveValues(_curveSOnSide);
                    break;

                case SLOW_START:
                    SetCurveValues(_curveSlowStart);
                    break;

                case SLOW_END:
                    SetCurveValues(_curveSlowEnd);
                    break;

                default:
                    // CUSTOM and anything else: leave the firmware's current values alone.
                    break;
            }
        }

        /// <summary>
        /// Function for changing the combobox from linear to custom
        /// </summary>
        public void HandleProfileChanged()
        {
            // Snapshot of the six current profile values, compared as a whole against each preset.
            int i1 = _pedal.ActiveProfile.ZeroPercentage;
            int i2 = _pedal.ActiveProfile.TwentyPercentage;
            int i3 = _pedal.ActiveProfile.FourtyPercentage;
            int i4 = _pedal.ActiveProfile.SixtyPercentage;
            int i5 = _pedal.ActiveProfile.EightyPercentage;
            int i6 = _pedal.ActiveProfile.HundredPercentage;

            // The nine presets all differ, so at most one entry can match and dictionary order
            // does not change the result.
            foreach (var entry in _curveList)
            {
                // Every one of the six values must be equal; a single differing point means the
                // curve is not that preset.
                if (entry.Value[0] == i1 && entry.Value[1] == i2 && entry.Value[2] == i3 && entry.Value[3] == i4 && entry.Value[4] == i5 && entry.Value[5] == i6)
                {
                    // Set the field directly, so the curve won't be uploaded second time
                    _selectedItemCombobox = entry.Key;
                    return;
                }
            }

            // Set the field directly, so the curve won't be uploaded second time
            _selectedItemCombobox = CUSTOM;
        }

        /// <summary>
        /// Clamps a per-bucket curve value into its allowed range (between
        /// its neighbours' values and 0..100). Returns the clamped value.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="minimumPercentageValue"></param>
        /// <param name="maximumPercentageValue"></param>
        /// <returns></returns>
        private int CheckRangeForCurveValues(int value, int minimumPercentageValue, int maximumPercentageValue)
        {
            // by default is out of range
            if (value < minimumPercentageValue)
            {
                // The neighbour bounds are checked first. The 0 and 100 checks below only matter
                // when a bound passed in is itself outside 0..100. For example, with bounds 20 and
                // 60 and a value of -5, the result is 20, not 0.
                return minimumPercentageValue;
            }

            // by default is out of range
            if (value > maximumPercentageValue)
            {
                return maximumPercentageValue;
            }

            // minimum must be 0
            if (value < 0)
            {
                return 0;
            }

            //max can't be over 100 percent
            if (value > 100)
            {
                return 100;
            }
            return value;
        }

        #endregion Public members

        #region Graph methods

        /// <summary>
        /// Builds the OxyPlot model used by the pedal settings view: a 0-100
        /// curve, objective + actual lines, a draggable 6-point curve, and
        /// hover/drag handling.
        /// </summary>
        private void InintPedalGraph()
        {
            // Built once per instance. UpdatePedalGraph later rewrites point values in place and
            // never adds or removes series or points.
            _plotModel = new PlotModel();
            _plotModel.PlotAreaBorderColor = OxyColors.Transparent;
            _plotModel.PlotAreaBorderThickness = new OxyThickness(0, 0, 0, 0);

            // Both axes run from -0.1 to 100.1 with equal absolute limits and zoom off, so the
            // view cannot be panned or zoomed, and points at 0 and 100 sit just inside the plot
            // area.
            LinearAxis yaxis = new LinearAxis
            {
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

            LinearAxis xaxis = new LinearAxis
            {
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

            // The axes are captured in these handlers so that screen positions can be turned back
            // into data coordinates with Axis.InverseTransform.
            _plotModel.MouseEnter += (_, __) => MouseHasEntered();

            _plotModel.MouseLeave += (_, __) => MouseHasLeft();

            _plotModel.MouseDown += (_, e) =>
            {
                MouseButtonIsClicked(e.Position, xaxis, yaxis);
            };

            _plotModel.MouseUp += (_, __) => MouseButtonIsLetGo();

            _plotModel.MouseMove += (_, e) =>
            {
                MouseMoved(e.Position, xaxis, yaxis);
            };

            // The editable curve: six fixed x positions (0, 20, ..., 100), whose y values
            // UpdatePedalGraph overwrites from the profile. The mouse handlers index into
            // Points[0..5], so the count must stay six.
            _lineSeriesOne = new LineSeries
            {
                MarkerType = MarkerType.Circle,
                CanTrackerInterpolatePoints = false

            };
            _lineSeriesOne.Points.Add(new DataPoint(0, 0));
            _lineSeriesOne.Points.Add(new DataPoint(20, 0));
            _lineSeriesOne.Points.Add(new DataPoint(40, 0));
            _lineSeriesOne.Points.Add(new DataPoint(60, 0));
            _lineSeriesOne.Points.Add(new DataPoint(80, 0));
            _lineSeriesOne.Points.Add(new DataPoint(100, 0));

            // Vertical crosshair line; all six points share one x, which UpdatePedalGraph sets to
            // the computed input position.
            _lineSeriesTwo = new LineSeries
            {
                Color = OxyColor.FromArgb(65, 0, 0, 255),
                CanTrackerInterpolatePoints = false,
                StrokeThickness = 1.2,
            };

            _lineSeriesTwo.Points.Add(new DataPoint(0, 0));
            _lineSeriesTwo.Points.Add(new DataPoint(0, 20));
            _lineSeriesTwo.Points.Add(new DataPoint(0, 40));
            _lineSeriesTwo.Points.Add(new DataPoint(0, 60));
            _lineSeriesTwo.Points.Add(new DataPoint(0, 80));
            _lineSeriesTwo.Points.Add(new DataPoint(0, 100));

            // Horizontal crosshair line; all six points share one y, which UpdatePedalGraph sets
            // to the reported output.
            _lineSeriesThree = new LineSeries
            {
                Color = OxyColor.FromArgb(65, 0, 0, 255),
                CanTrackerInterpolatePoints = false,
                StrokeThickness = 1.2
            };

            _lineSeriesThree.Points.Add(new DataPoint(0, 0));
            _lineSeriesThree.Points.Add(new DataPoint(20, 0));
            _lineSeriesThree.Points.Add(new DataPoint(40, 0));
            _lineSeriesThree.Points.Add(new DataPoint(60, 0));
            _lineSeriesThree.Points.Add(new DataPoint(80, 0));
            _lineSeriesThree.Points.Add(new DataPoint(100, 0));

            _lineSeriesFour = new LineSeries
            {
                Color = OxyColor.FromArgb(255, 255, 0, 0),
                MarkerType = MarkerType.Circle,
                MarkerSize = 0,
                CanTrackerInterpolatePoints = false
            };

            // Single-point series placed outside the -0.1..100.1 axis range with a marker size of
            // 0, so nothing is drawn until a hover or drag moves it.
            _lineSeriesFour.Points.Add(new DataPoint(-10, -10));

            // Wider, half-transparent marker drawn at the same point as series four to form a
            // halo.
            _lineSeriesFive = new LineSeries
            {
                Color = OxyColor.FromArgb(127, 255, 0, 0),
                MarkerType = MarkerType.Circle,
                MarkerSize = 5,
                CanTrackerInterpolatePoints = false
            };

            _lineSeriesFive.Points.Add(new DataPoint(-10, -10));

            // The order in which series are added sets the drawing order, so the highlight markers
            // are drawn over the curve and the crosshair.
            _plotModel.Series.Add(_lineSeriesOne);
            _plotModel.Series.Add(_lineSeriesTwo);
            _plotModel.Series.Add(_lineSeriesThree);
            _plotModel.Series.Add(_lineSeriesFour);
            _plotModel.Series.Add(_lineSeriesFive);
        }

        /// <summary>
        /// Implementation to put the pedal output on the graph
        /// </summary>
        /// <param name="outputInPercentage"></param>
        protected void UpdatePedalGraph(int outputInPercentage)
        {
            // All six values come straight from the active profile, so the drawn curve shows
            // whatever the pedal last reported, even during a drag.
            int z = _pedal.ActiveProfile.ZeroPercentage;
            int t = _pedal.ActiveProfile.TwentyPercentage;
            int f = _pedal.ActiveProfile.FourtyPercentage;
            int s = _pedal.ActiveProfile.SixtyPercentage;
            int e = _pedal.ActiveProfile.EightyPercentage;
            int h = _pedal.ActiveProfile.HundredPercentage;

            _lineSeriesOne.Points[0] = new DataPoint(0, z);
            _lineSeriesOne.Points[1] = new DataPoint(20, t);
            _lineSeriesOne.Points[2] = new DataPoint(40, f);
            _lineSeriesOne.Points[3] = new DataPoint(60, s);
            _lineSeriesOne.Points[4] = new DataPoint(80, e);
            _lineSeriesOne.Points[5] = new DataPoint(100, h);

            // Stays 0 when no segment below matches, for example when the output lies outside z..h
            // or every segment it touches is flat.
            double yValue = 0;

            // Inverse interpolation: finds the segment whose output range holds the reported
            // output and maps it back to an input on the 0..100 axis. For example, with Sense +1
            // (t=30, f=55) an output of 40 falls in the second segment: 20/25*(40-30)+20 = 28.
            // Flat segments are skipped to avoid dividing by zero, and on a shared boundary the
            // earlier segment wins.
            if (t != z && outputInPercentage >= z && outputInPercentage <= t) { yValue = (20.0 / (t - z) * (outputInPercentage - z)) + 0; }
            else if (f != t && outputInPercentage >= t && outputInPercentage <= f) { yValue = (20.0 / (f - t) * (outputInPercentage - t)) + 20; }
            else if (s != f && outputInPercentage >= f && outputInPercentage <= s) { yValue = (20.0 / (s - f) * (outputInPercentage - f)) + 40; }
            else if (e != s && outputInPercentage >= s && outputInPercentage <= e) { yValue = (20.0 / (e - s) * (outputInPercentage - s)) + 60; }
            else if (h != e && outputInPercentage >= e && outputInPercentage <= h) { yValue = (20.0 / (h - e) * (outputInPercentage - e)) + 80; }

            // Despite its name, yValue is used as the x coordinate here, which places a vertical
            // line at the computed input.
            _lineSeriesTwo.Points[0] = new DataPoint(yValue, 0);
            _lineSeriesTwo.Points[1] = new DataPoint(yValue, 20);
            _lineSeriesTwo.Points[2] = new DataPoint(yValue, 40);
            _lineSeriesTwo.Points[3] = new DataPoint(yValue, 60);
            _lineSeriesTwo.Points[4] = new DataPoint(yValue, 80);
            _lineSeriesTwo.Points[5] = new DataPoint(yValue, 100);

            // Horizontal line at the output level, spanning the full input range.
            _lineSeriesThree.Points[0] = new DataPoint(0, outputInPercentage);
            _lineSeriesThree.Points[1] = new DataPoint(20, outputInPercentage);
            _lineSeriesThree.Points[2] = new DataPoint(40, outputInPercentage);
            _lineSeriesThree.Points[3] = new DataPoint(60, outputInPercentage);
            _lineSeriesThree.Points[4] = new DataPoint(80, outputInPercentage);
            _lineSeriesThree.Points[5] = new DataPoint(100, outputInPercentage);

            // Passing true makes OxyPlot re-read the changed points, not just repaint.
            _plotModel.InvalidatePlot(true);

            // Assigned on every call; this is the first moment PedalGraph stops being null.
            PedalGraph = _plotModel;
        }

        /// <summary>
        /// Mouse hover begin
        /// </summary>
        private void MouseHasEntered() { _isMouseInTarget = true; }

        /// <summary>
        /// Mouse hover end
        /// </summary>
        private void MouseHasLeft()
        {
            // Cleared first, even when the rest is skipped, so a later click outside the graph
            // will not start a drag.
            _isMouseInTarget = false;
            // While a drag is in progress the highlight and drag state are kept when the cursor
            // leaves, so the drag can go on.
            if (_shouldFollowMouse && _isMouseHeldDown) { return; }
            _lineSeriesFour.MarkerSize = 0;
            _lineSeriesFive.MarkerSize = 0;
            _shouldFollowMouse = false;
        }

        /// <summary>
        /// Mouse button push down
        /// </summary>
        /// <param name="position"></param>
        private void MouseButtonIsClicked(ScreenPoint position, LinearAxis xAxis, LinearAxis yAxis)
        {
            // Converts the screen position to data units using both axes, so the columns below are
            // in percent of input.
            DataPoint p = Axis.InverseTransform(position, xAxis, yAxis);

            // The cast truncates toward zero, so -5.9 becomes -5 and still counts as column 0.
            int x = (int)p.X;

            // Only x is tested, using inclusive ±5 bands around each 20 % column; the y value of
            // the click does not matter. A click between bands clears the drag flag and leaves
            // _grabbedIndex as it was.
            if (-5 <= x && x <= 5) { _grabbedIndex = 0; }
            else if (15 <= x && x <= 25) { _grabbedIndex = 1; }
            else if (35 <= x && x <= 45) { _grabbedIndex = 2; }
            else if (55 <= x && x <= 65) { _grabbedIndex = 3; }
            else if (75 <= x && x <= 85) { _grabbedIndex = 4; }
            else if (95 <= x && x <= 105) { _grabbedIndex = 5; }
            else { _isMouseHeldDown = false; return; }

            _isMouseHeldDown = true;

            // A drag only starts when the cursor is also known to be over the graph.
            _shouldFollowMouse = _isMouseInTarget;
        }

        /// <summary>
        /// Mouse button letting go
        /// </summary>
        private void MouseButtonIsLetGo()
        {
            // Hides both highlight markers and ends any drag; _grabbedIndex is left as it is, but
            // MouseMoved will not use it again until a new click sets _shouldFollowMouse.
            _lineSeriesFour.MarkerSize = 0;
            _lineSeriesFive.MarkerSize = 0;
            _isMouseHeldDown = false;
            _shouldFollowMouse = false;
        }

        /// <summary>
        /// Mouse moved on the graph
        /// </summary>
        /// <param name="position"></param>
        /// <param name="xAxis"></param>
        /// <param name="yAxis"></param>
        private void MouseMoved(ScreenPoint position, LinearAxis xAxis, LinearAxis yAxis)
        {
            DataPoint p = Axis.InverseTransform(position, xAxis, yAxis);

            // Both coordinates are truncated to whole units for the hover tests; the drag branch
            // uses the unrounded p.Y.
            int x = (int)p.X;
            int y = (int)p.Y;

            // Hover mode: highlights a curve point in green when the cursor is near it, without
            // changing any value.
            if (!_shouldFollowMouse)
            {
                _lineSeriesFour.Color = OxyColor.FromArgb(255, 78, 154, 6);
                _lineSeriesFive.Color = OxyColor.FromArgb(75, 78, 154, 6);

                // Hover columns are half-open, [-5, 5) and so on, unlike the inclusive click
                // bands, so x = 5 can start a grab that shows no hover highlight.
                if ((x < 5) && (x >= -5))
                {
                    // The cursor must also lie strictly within 5 units of the point's current y,
                    // taken from series one.
                    if (y < _lineSeriesOne.Points[0].Y + 5 && y > (_lineSeriesOne.Points[0].Y - 5))
                    {
                        _lineSeriesFour.MarkerSize = 5;
                        _lineSeriesFour.Points[0] = new DataPoint(_lineSeriesOne.Points[0].X, _lineSeriesOne.Points[0].Y);
                        _lineSeriesFive.MarkerSize = 10;
                        _lineSeriesFive.Points[0] = new DataPoint(_lineSeriesOne.Points[0].X, _lineSeriesOne.Points[0].Y);
                        // Returning early keeps the markers on the point; when the cursor is
                        // inside a column but not near its point, the markers keep their previous
                        // size and position.
                        return;
                    }
                }
                else if (x < 25 && x >= 15)
                {
                    if (y < _lineSeriesOne.Points[1].Y + 5 && y > (_lineSeriesOne.Points[1].Y - 5))
                    {
                        _lineSeriesFour.MarkerSize = 5;
                        _lineSeriesFour.Points[0] = new DataPoint(_lineSeriesOne.Points[1].X, _lineSeriesOne.Points[1].Y);
                        _lineSeriesFive.MarkerSize = 10;
                        _lineSeriesFive.Points[0] = new DataPoint(_lineSeriesOne.Points[1].X, _lineSeriesOne.Points[1].Y);
                        return;
                    }
                }
                else if (x < 45 && x >= 35)
                {
                    if (y < _lineSeriesOne.Points[2].Y + 5 && y > (_lineSeriesOne.Points[2].Y - 5))
                    {
                        _lineSeriesFour.MarkerSize = 5;
                        _lineSeriesFour.Points[0] = new DataPoint(_lineSeriesOne.Points[2].X, _lineSeriesOne.Points[2].Y);
                        _lineSeriesFive.MarkerSize = 10;
                        _lineSeriesFive.Points[0] = new DataPoint(_lineSeriesOne.Points[2].X, _lineSeriesOne.Points[2].Y);
                        return;
                    }
                }
                else if (x < 65 && x >= 55)
                {
                    if (y < _lineSeriesOne.Points[3].Y + 5 && y > (_lineSeriesOne.Points[3].Y - 5))
                    {
                        _lineSeriesFour.MarkerSize = 5;
                        _lineSeriesFour.Points[0] = new DataPoint(_lineSeriesOne.Points[3].X, _lineSeriesOne.Points[3].Y);
                        _lineSeriesFive.MarkerSize = 10;
                        _lineSeriesFive.Points[0] = new DataPoint(_lineSeriesOne.Points[3].X, _lineSeriesOne.Points[3].Y);
                        return;
                    }
                }
                else if (x < 85 && x >= 75)
                {
                    if (y < _lineSeriesOne.Points[4].Y + 5 && y > (_lineSeriesOne.Points[4].Y - 5))
                    {
                        _lineSeriesFour.MarkerSize = 5;
                        _lineSeriesFour.Points[0] = new DataPoint(_lineSeriesOne.Points[4].X, _lineSeriesOne.Points[4].Y);
                        _lineSeriesFive.MarkerSize = 10;
                        _lineSeriesFive.Points[0] = new DataPoint(_lineSeriesOne.Points[4].X, _lineSeriesOne.Points[4].Y);
                        return;
                    }
                }
                else if (x < 105 && x >= 95)
                {
                    if (y < _lineSeriesOne.Points[5].Y + 5 && y > (_lineSeriesOne.Points[5].Y - 5))
                    {
                        _lineSeriesFour.MarkerSize = 5;
                        _lineSeriesFour.Points[0] = new DataPoint(_lineSeriesOne.Points[5].X, _lineSeriesOne.Points[5].Y);
                        _lineSeriesFive.MarkerSize = 10;
                        _lineSeriesFive.Points[0] = new DataPoint(_lineSeriesOne.Points[5].X, _lineSeriesOne.Points[5].Y);
                        return;
                    }
                }
                else
                {
                    // The cursor is outside every column, so both highlight markers are hidden.
                    _lineSeriesFour.MarkerSize = 0;
                    _lineSeriesFive.MarkerSize = 0;
                }
            }
            else if (_grabbedIndex >= 0)
            {
                // Drag mode: the markers turn orange and follow the grabbed point.
                _lineSeriesFour.Color = OxyColor.FromArgb(255, 255, 85, 0);
                _lineSeriesFive.Color = OxyColor.FromArgb(75, 255, 85, 0);
                // The marker stays on the grabbed point's column and only moves vertically; for
                // example, index 3 maps to x = 60.
                int displayX = (_grabbedIndex * 20);
                double displayY = p.Y;

                // Converts the data-space y into a fraction for the percentage setters; values
                // outside 0..1 are handled by their clamping.
                double percentage = p.Y / 100;

                switch (_grabbedIndex)
                {
                    case 0:
                        // The setter rounds, clamps between the neighbours and sends a USB message
                        // only if the value changed.
                        PedalOutputZeroInPercentage = percentage;
                        // Read back through the getter, so the marker shows the profile's stored
                        // value rather than the raw cursor y.
                        displayY = PedalOutputZeroInPercentage * 100;
                        break;

                    case 1:
                        PedalOutputTwentyInPercentage = percentage;
                        displayY = PedalOutputTwentyInPercentage * 100;
                        break;

                    case 2:
                        PedalOutputFourtyInPercentage = percentage;
                        displayY = PedalOutputFourtyInPercentage * 100;
                        break;

                    case 3:
                        PedalOutputSixtyInPercentage = percentage;
                        displayY = PedalOutputSixtyInPercentage * 100;
                        break;

                    case 4:
                        PedalOutputEightyInPercentage = percentage;
                        displayY = PedalOutputEightyInPercentage * 100;
                        break;

                    case 5:
                        PedalOutputHundredInPercentage = percentage;
                        displayY = PedalOutputHundredInPercentage * 100;
                        break;
                }

                _lineSeriesFour.MarkerSize = 5;
                _lineSeriesFive.MarkerSize = 10;

                // Both markers are placed on the same point, so the halo surrounds the inner dot.
                _lineSeriesFour.Points[0] = new DataPoint(displayX, displayY);
                _lineSeriesFive.Points[0] = new DataPoint(displayX, displayY);
            }
        }
        #endregion Graph methods
    }
}
