/*
 * Provides the double-valued spin control by registering the dependency properties behind the
 * abstract members of GenericUpDown<double>. It limits typed characters to digits, a leading minus
 * and at most one decimal separator. It converts between the stored value and the number the user
 * edits, so a percentage format stores 0.25 but edits 25. Stepping goes through the NumericValue
 * setter, which clamps the result to the Minimum to Maximum range.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;

namespace LibEvremexGui.View.UpDown
{
    public class DoubleUpDown : GenericUpDown<double>
    {
        public static DependencyProperty EnabledProperty = DependencyProperty.Register("Enabled", typeof(bool), typeof(DoubleUpDown)
                                                                                      , new PropertyMetadata {DefaultValue = true});
        /// <summary>
        /// Defaults to double.MinValue, below the default Minimum of 0, so the first in-range write
        /// through the setter always differs from the stored value; setting 0 compares 0 with
        /// double.MinValue and stores it.
        /// </summary>
        public static DependencyProperty NumericValueProperty = DependencyProperty.Register("NumericValue", typeof(double), typeof(DoubleUpDown)
                                                                                          , new FrameworkPropertyMetadata
                                                                                            {
                                                                                                DefaultValue = double.MinValue
                                                                                              , DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                                                                                              , BindsTwoWayByDefault = true
                                                                                              , PropertyChangedCallback = NumericValuePropertyChangedCallback
                                                                                            });
        /// <summary>
        /// Minimum and Maximum bind two-way and push every change to their source. The coerce
        /// callback moves the opposite bound so Minimum never ends above Maximum. The changed
        /// callback re-clamps the current value to the new range.
        /// </summary>
        public static DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(DoubleUpDown)
                                                                                     , new FrameworkPropertyMetadata
                                                                                       {
                                                                                           DefaultValue = 0D
                                                                                         , DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                                                                                         , PropertyChangedCallback = MinimumMaximumPropertyChangedCallback
                                                                                         , BindsTwoWayByDefault = true
                                                                                         , CoerceValueCallback = MinimumPropertyCoerceValueCallback
                                                                                       });
        public static DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(DoubleUpDown)
                                                                                     , new FrameworkPropertyMetadata
                                                                                       {
                                                                                           DefaultValue = 100D
                                                                                         , DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                                                                                         , PropertyChangedCallback = MinimumMaximumPropertyChangedCallback
                                                                                         , BindsTwoWayByDefault = true
                                                                                         , CoerceValueCallback = MaximumPropertyCoerceValueCallback
                                                                                       });
        public static DependencyProperty IncrementProperty = DependencyProperty.Register("Increment", typeof(double), typeof(DoubleUpDown)
                                                                                       , new PropertyMetadata {DefaultValue = 1D});

        /// <summary>
        /// The default "{0:00}" shows at least two integer digits and no fraction, so 7.25 displays
        /// as "07"; a format such as "{0:P1}" switches the control to percentage editing.
        /// </summary>
        public static DependencyProperty StringFormatProperty = DependencyProperty.Register("StringFormat", typeof(string), typeof(DoubleUpDown)
                                                                                          , new PropertyMetadata {DefaultValue = "{0:00}"});

        public override string StringFormat
        {
            get => (string)GetValue(StringFormatProperty);
            set => SetValue(StringFormatProperty, value);
        }

        public override double Minimum
        {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public override double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public override double Increment
        {
            get => (double)GetValue(IncrementProperty);
            set => SetValue(IncrementProperty, value);
        }

        public override bool Enabled
        {
            get => (bool)GetValue(EnabledProperty);
            set => SetValue(EnabledProperty, value);
        }

        public override double NumericValue
        {
            get => (double)GetValue(NumericValueProperty);
            // Writes go through the clamping helper, so a value outside the range is stored as the
            // nearest bound.
            set => NumericValueSetterHelper(NumericValueProperty, value);
        }

        /// <summary>
        /// The regex matches characters to reject, and a match blocks the input. With the box empty
        /// or the selection starting at position 0, a digit or minus passes. Otherwise digits pass,
        /// and '.' or ',' pass only while the text holds neither.
        /// </summary>
        protected override Regex AllowedCharacters
        {
            get
            {
                if (TextBoxIsEmpty || UserIsSelectingTextFromStart)
                {
                    return new Regex("^[^\\d-]");
                }

                if (TextValue.Contains(".") == false && TextValue.Contains(",") == false)
                {
                    return new Regex("^[^\\d.,]");
                }

                return new Regex("^[^\\d]");
            }
        }

        public DoubleUpDown()
        {
            InitializeComponent();
            // Only the inner layout root binds to the control itself, leaving the control's own
            // inherited DataContext untouched.
            LayoutRoot.DataContext = this;
        }

        /// <summary>
        /// In percentage mode the editor shows the fraction times 100; ConvertFromUserEdited
        /// divides by 100 again.
        /// </summary>
        protected override double ConvertToUserEditable() => IsFormattedAsPercentage
                                                                 ? 100 * NumericValue
                                                                 : NumericValue;

        protected override double ConvertFromUserEdited(double editedValue) => IsFormattedAsPercentage
                                                                                   ? editedValue / 100
                                                                                   : editedValue;

        protected override double ParseTextBoxValue()
        {
            try
            {
                // A comma becomes a point before invariant parsing, so "12,5" and "12.5" both give
                // 12.5, or 0.125 in percentage mode; a FormatException reaches the caller, which
                // restores the text.
                var parsed = double.Parse(ValueTextBox.Text.Replace(',', '.'), CultureInfo.InvariantCulture);

                return ConvertFromUserEdited(parsed);
            }
            catch (OverflowException)
            {
                // A number too large to parse counts as the Maximum.
                return Maximum;
            }
        }

        /// <summary>
        /// The sum passes through the clamping setter, so 99.5 plus 1 with Maximum 100 stores 100.
        /// </summary>
        protected override void Increase() => NumericValue += Increment;

        protected override void Decrease() => NumericValue -= Increment;
    }
}
