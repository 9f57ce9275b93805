/*
 * A spin box for int values, built on GenericUpDown. Dependency properties hold the value, bounds,
 * step, display format and enabled flag, and inherited callbacks named in their metadata react to
 * changes and coerce the bounds. AllowedCharacters filters each keystroke, ParseTextBoxValue turns
 * the text back into an int, and Increase and Decrease step NumericValue by Increment.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace LibEvremexGui.View.UpDown
{
    public class IntegerUpDown : GenericUpDown<int>
    {
        public static DependencyProperty EnabledProperty = DependencyProperty.Register(
            "Enabled",
            typeof(bool),
            typeof(IntegerUpDown),
            new PropertyMetadata { DefaultValue = true }
        );

        /// <summary>
        /// Binds two-way and updates the source on every change; each change runs the inherited
        /// value callback.
        /// </summary>
        public static DependencyProperty NumericValueProperty = DependencyProperty.Register(
            "NumericValue",
            typeof(int),
            typeof(IntegerUpDown),
            new FrameworkPropertyMetadata
            {
                DefaultValue = int.MinValue,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                BindsTwoWayByDefault = true,
                PropertyChangedCallback = NumericValuePropertyChangedCallback
            }
        );

        /// <summary>
        /// Shares its change callback with Maximum, but each bound coerces through its own
        /// inherited callback; the defaults give a 0 to 100 range.
        /// </summary>
        public static DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum",
            typeof(int),
            typeof(IntegerUpDown),
            new FrameworkPropertyMetadata
            {
                DefaultValue = 0,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                PropertyChangedCallback = MinimumMaximumPropertyChangedCallback,
                BindsTwoWayByDefault = true,
                CoerceValueCallback = MinimumPropertyCoerceValueCallback,
            }
        );

        public static DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum",
            typeof(int),
            typeof(IntegerUpDown),
            new FrameworkPropertyMetadata
            {
                DefaultValue = 100,
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                PropertyChangedCallback = MinimumMaximumPropertyChangedCallback,
                BindsTwoWayByDefault = true,
                CoerceValueCallback = MaximumPropertyCoerceValueCallback
            }
        );

        public static DependencyProperty IncrementProperty = DependencyProperty.Register(
            "Increment",
            typeof(int),
            typeof(IntegerUpDown),
            new PropertyMetadata { DefaultValue = 1 }
        );

        /// <summary>
        /// The default "{0}" shows the number unpadded, so 7 displays as "7".
        /// </summary>
        public static DependencyProperty StringFormatProperty = DependencyProperty.Register(
            "StringFormat",
            typeof(string),
            typeof(IntegerUpDown),
            new PropertyMetadata { DefaultValue = "{0}" }
        );

        public override string StringFormat
        {
            get => (string)GetValue(StringFormatProperty);
            set => SetValue(StringFormatProperty, value);
        }

        public override int Minimum
        {
            get => (int)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public override int Maximum
        {
            get => (int)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public override int Increment
        {
            get => (int)GetValue(IncrementProperty);
            set => SetValue(IncrementProperty, value);
        }

        public override bool Enabled
        {
            get => (bool)GetValue(EnabledProperty);
            set => SetValue(EnabledProperty, value);
        }

        public override int NumericValue
        {
            get => (int)GetValue(NumericValueProperty);
            // Assignments pass through the inherited NumericValueSetterHelper, including the ones
            // Increase and Decrease make.
            set => NumericValueSetterHelper(NumericValueProperty, value);
        }

        public IntegerUpDown()
        {
            InitializeComponent();
            // Setting the DataContext on the inner root rather than on the control lets the markup
            // bind to this control's own properties, while the control's DataContext stays
            // whatever the host gives it.
            LayoutRoot.DataContext = this;
        }

        protected override System.Text.RegularExpressions.Regex AllowedCharacters
        {
            get
            {
                // Each pattern matches a disallowed first character: '-' is accepted only in an
                // empty box or over a selection from the start, and otherwise only digits pass.
                if (TextBoxIsEmpty || UserIsSelectingTextFromStart)
                {
                    return new System.Text.RegularExpressions.Regex(@"^[^\d-]");
                }
                else
                {
                    return new System.Text.RegularExpressions.Regex(@"^[^\d]");
                }
            }
        }

        protected override int ParseTextBoxValue()
        {
            try
            {
                // Parsed with the current culture; a number beyond the int range, such as
                // 99999999999, raises OverflowException and yields Maximum.
                return int.Parse(ValueTextBox.Text);
            }
            catch (OverflowException)
            {
                return Maximum;
            }
        }

        /// <summary>
        /// Steps by Increment, which defaults to 1, so 41 becomes 42 or 40.
        /// </summary>
        protected override void Increase() => NumericValue += Increment;
        protected override void Decrease() => NumericValue -= Increment;
    }
}
