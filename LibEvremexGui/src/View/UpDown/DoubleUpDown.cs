/*
 * A spin box for double values, built on GenericUpDown. Dependency properties hold the value,
 * bounds, step, display format and enabled flag, and inherited callbacks named in their metadata
 * react to changes and coerce the bounds. AllowedCharacters filters each keystroke, and
 * ParseTextBoxValue reads text that uses either a comma or a dot as the decimal separator. When
 * IsFormattedAsPercentage is set, values are scaled by 100 in both directions between the stored
 * value and what the user edits.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LibEvremexGui.View.UpDown
{
    public class DoubleUpDown : GenericUpDown<Double>
    {
        public static DependencyProperty EnabledProperty = DependencyProperty.Register(
            "Enabled",
            typeof(bool),
            typeof(DoubleUpDown),
            new PropertyMetadata { DefaultValue = true }
        );

        /// <summary>
        /// Binds two-way and updates the source on every change, so each step or parsed entry
        /// reaches the bound view model at once; each change runs the inherited value callback.
        /// </summary>
        public static DependencyProperty NumericValueProperty = DependencyProperty.Register(
            "NumericValue",
            typeof(Double),
            typeof(DoubleUpDown),
            new FrameworkPropertyMetadata
            {
                DefaultValue = Double.MinValue,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                BindsTwoWayByDefault = true,
                PropertyChangedCallback = NumericValuePropertyChangedCallback
            }
        );

        /// <summary>
        /// Minimum and Maximum share one change callback but coerce through separate inherited
        /// callbacks; the defaults give a 0 to 100 range.
        /// </summary>
        public static DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum",
            typeof(Double),
            typeof(DoubleUpDown),
            new FrameworkPropertyMetadata
            {
                DefaultValue = 0.0,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                PropertyChangedCallback = MinimumMaximumPropertyChangedCallback,
                BindsTwoWayByDefault = true,
                CoerceValueCallback = MinimumPropertyCoerceValueCallback,
            }
        );

        public static DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum",
            typeof(Double),
            typeof(DoubleUpDown),
            new FrameworkPropertyMetadata
            {
                DefaultValue = 100.0,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                PropertyChangedCallback = MinimumMaximumPropertyChangedCallback,
                BindsTwoWayByDefault = true,
                CoerceValueCallback = MaximumPropertyCoerceValueCallback
            }
        );

        public static DependencyProperty IncrementProperty = DependencyProperty.Register(
            "Increment",
            typeof(Double),
            typeof(DoubleUpDown),
            new PropertyMetadata { DefaultValue = 1.0 }
        );

        /// <summary>
        /// With the default "{0:00}", 5.3 displays as "05" and 12.7 as "13": at least two integer
        /// digits and no decimals, unless another format is set.
        /// </summary>
        public static DependencyProperty StringFormatProperty = DependencyProperty.Register(
            "StringFormat",
            typeof(string),
            typeof(DoubleUpDown),
            new PropertyMetadata { DefaultValue = "{0:00}" }
        );


        public override string StringFormat
        {
            get => (string)GetValue(StringFormatProperty);
            set => SetValue(StringFormatProperty, value);
        }

        public override Double Minimum
        {
            get => (Double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public override Double Maximum
        {
            get => (Double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }
        
        public override Double Increment
        {
            get => (Double)GetValue(IncrementProperty);
            set => SetValue(IncrementProperty, value);
        }

        public override bool Enabled
        {
            get => (bool)GetValue(EnabledProperty);
            set => SetValue(EnabledProperty, value);
        }

        public override Double NumericValue
        {
            get => (Double)GetValue(NumericValueProperty);
            // Writes go through the inherited NumericValueSetterHelper instead of SetValue, so
            // every assignment takes that path, including those from Increase and Decrease.
            set => NumericValueSetterHelper(NumericValueProperty, value);
        }

        protected override System.Text.RegularExpressions.Regex AllowedCharacters
        {
            get
            {
                // Each pattern matches input whose first character is disallowed. An empty box, or
                // a selection running from the start, accepts digits and '-', so a minus can only
                // lead.
                if (TextBoxIsEmpty || UserIsSelectingTextFromStart)
                {
                    return new System.Text.RegularExpressions.Regex(@"^[^\d-]");
                }
                else if (TextValue.Contains(".") || TextValue.Contains(","))
                {
                    return new System.Text.RegularExpressions.Regex(@"^[^\d]");
                }
                else
                {
                    return new System.Text.RegularExpressions.Regex(@"^[^\d.,]");
                }
            }
        }

        public DoubleUpDown()
        {
            InitializeComponent();
            LayoutRoot.DataContext = this;
        }

        /// <summary>
        /// With percentage formatting the stored fraction is shown scaled, so 0.25 is edited as 25.
        /// </summary>
        protected override Double ConvertToUserEditable()
        {
            if (IsFormattedAsPercentage)
            {
                return NumericValue * 100;
            }

            return NumericValue;
        }

        /// <summary>
        /// Inverse of ConvertToUserEditable: with percentage formatting, a typed 25 becomes 0.25.
        /// </summary>
        protected override Double ConvertFromUserEdited(Double editedValue)
        {
            if (IsFormattedAsPercentage)
            {
                return editedValue / 100.0;
            }

            return editedValue;
        }

        protected override Double ParseTextBoxValue()
        {
            // Commas become dots and the invariant culture is used, so "2,5" and "2.5" both parse
            // as 2.5 whatever the system locale.
            string intermediateValue = ValueTextBox.Text.Replace(',', '.');

            try
            {
                var retVal = Double.Parse(intermediateValue, CultureInfo.InvariantCulture);

                return ConvertFromUserEdited(retVal);
            }
            catch (OverflowException)
            {
                return Maximum;
            }
        }

        protected override void Increase() => NumericValue += Increment;
        protected override void Decrease() => NumericValue -= Increment;
    }
}
