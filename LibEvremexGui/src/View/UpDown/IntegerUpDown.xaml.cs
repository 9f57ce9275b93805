/*
 * Provides the integer-valued spin control by registering the dependency properties behind the
 * abstract members of GenericUpDown<int>. It accepts only digits and a leading minus as typed
 * input, and it reads the text with int.Parse. Clamping, formatting, focus and key handling come
 * from the shared base class. This class supplies only storage, the character filter, parsing and
 * the step operations.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;

namespace LibEvremexGui.View.UpDown
{
    public class IntegerUpDown : GenericUpDown<int>
    {
        public static DependencyProperty EnabledProperty = DependencyProperty.Register("Enabled", typeof(bool), typeof(IntegerUpDown)
                                                                                      , new PropertyMetadata {DefaultValue = true});
        /// <summary>
        /// Defaults to int.MinValue, below the default Minimum of 0, so the first in-range value
        /// written through the setter always differs from the stored one and gets stored.
        /// </summary>
        public static DependencyProperty NumericValueProperty = DependencyProperty.Register("NumericValue", typeof(int), typeof(IntegerUpDown)
                                                                                          , new FrameworkPropertyMetadata
                                                                                            {
                                                                                                DefaultValue = int.MinValue
                                                                                              , DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                                                                                              , BindsTwoWayByDefault = true
                                                                                              , PropertyChangedCallback = NumericValuePropertyChangedCallback
                                                                                            });
        /// <summary>
        /// Raising Minimum above Maximum drags Maximum along, and the value is then re-clamped.
        /// With value 50 in 0 to 100, setting Minimum to 120 moves Maximum to 120, then the value
        /// to 120.
        /// </summary>
        public static DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(int), typeof(IntegerUpDown)
                                                                                     , new FrameworkPropertyMetadata
                                                                                       {
                                                                                           DefaultValue = 0
                                                                                         , DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                                                                                         , PropertyChangedCallback = MinimumMaximumPropertyChangedCallback
                                                                                         , BindsTwoWayByDefault = true
                                                                                         , CoerceValueCallback = MinimumPropertyCoerceValueCallback
                                                                                       });
        public static DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(int), typeof(IntegerUpDown)
                                                                                     , new FrameworkPropertyMetadata
                                                                                       {
                                                                                           DefaultValue = 100
                                                                                         , DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                                                                                         , PropertyChangedCallback = MinimumMaximumPropertyChangedCallback
                                                                                         , BindsTwoWayByDefault = true
                                                                                         , CoerceValueCallback = MaximumPropertyCoerceValueCallback
                                                                                       });
        public static DependencyProperty IncrementProperty = DependencyProperty.Register("Increment", typeof(int), typeof(IntegerUpDown)
                                                                                       , new PropertyMetadata {DefaultValue = 1});
        /// <summary>
        /// "{0}" shows the plain integer with no padding.
        /// </summary>
        public static DependencyProperty StringFormatProperty = DependencyProperty.Register("StringFormat", typeof(string), typeof(IntegerUpDown)
                                                                                          , new PropertyMetadata {DefaultValue = "{0}"});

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
            // Writes go through the shared helper, which clamps to the Minimum to Maximum range
            // before storing.
            set => NumericValueSetterHelper(NumericValueProperty, value);
        }

        /// <summary>
        /// Matching characters are rejected. A minus passes only when the box is empty or the
        /// selection starts at position 0, so it can only go in front; otherwise only digits pass.
        /// </summary>
        protected override Regex AllowedCharacters => TextBoxIsEmpty || UserIsSelectingTextFromStart
                                                          ? new Regex("^[^\\d-]")
                                                          : new Regex("^[^\\d]");

        public IntegerUpDown()
        {
            InitializeComponent();
            // Only the inner layout root binds to the control itself, so bindings set on the
            // control from outside still see the inherited DataContext.
            LayoutRoot.DataContext = this;
        }

        protected override int ParseTextBoxValue()
        {
            try
            {
                // Parses with the current culture. Empty text or a lone "-" throws
                // FormatException, and the caller answers by restoring the text from the current
                // value.
                return int.Parse(ValueTextBox.Text);
            }
            catch (OverflowException)
            {
                // Text beyond the int range, such as "99999999999", counts as the Maximum.
                return Maximum;
            }
        }

        /// <summary>
        /// The sum passes through the clamping setter, so 98 plus an Increment of 5 with Maximum
        /// 100 stores 100.
        /// </summary>
        protected override void Increase() => NumericValue += Increment;

        protected override void Decrease() => NumericValue -= Increment;
    }
}
