/*
 * Implements behaviour shared by the numeric spin controls. UpDown declares the button and text
 * box handlers, and GenericUpDown<T> implements them for any comparable T. Subclasses supply
 * storage, parsing, character filtering and stepping. The numeric value leads: steps and committed
 * text pass through a clamping setter, and property callbacks queue text refreshes and button
 * enabling on the dispatcher. Typed text is committed only when the box loses focus, and coerce
 * callbacks keep Minimum at or below Maximum.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LibEvremexGui.View.UpDown
{
    public abstract partial class UpDown
    {
        /// <summary>
        /// GenericUpDown&lt;T&gt; overrides each of these handlers.
        /// </summary>
        protected abstract void IncrementButton_Click(object sender, RoutedEventArgs e);

        protected abstract void DecrementButton_Click(object sender, RoutedEventArgs e);

        protected abstract void ValueTextBox_GotFocus(object sender, RoutedEventArgs e);

        protected abstract void ValueTextBox_LostFocus(object sender, RoutedEventArgs e);

        protected abstract void ValueTextBox_PreviewKeyDown(object sender, KeyEventArgs e);

        protected abstract void ValueTextBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e);

        protected abstract void ValueTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e);
    }

    public abstract class GenericUpDown<T> : UpDown, INotifyPropertyChanged where T : IComparable
    {
        private string _textValue;
        public abstract string StringFormat { get; set; }
        public abstract T NumericValue { get; set; }
        public abstract T Minimum { get; set; }
        public abstract T Maximum { get; set; }
        public abstract T Increment { get; set; }
        public abstract bool Enabled { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// True while the value text box holds keyboard focus; refreshes are skipped then so text
        /// being typed is not replaced.
        /// </summary>
        protected bool UserIsTyping => ValueTextBox.IsKeyboardFocused && ValueTextBox.IsKeyboardFocusWithin;

        protected bool TextBoxIsEmpty => string.IsNullOrEmpty(ValueTextBox.Text);

        protected bool UserIsSelectingTextFromStart => ValueTextBox.SelectionLength > 0 && ValueTextBox.SelectionStart == 0;

        protected abstract Regex AllowedCharacters { get; }

        /// <summary>
        /// Matches a P, optionally followed by a digit, that comes after a non-letter, as in
        /// "{0:P1}"; subclasses then scale the value by 100 for editing.
        /// </summary>
        protected bool IsFormattedAsPercentage => Regex.IsMatch(StringFormat, @"[^A-z]P\d?");

        public string TextValue
        {
            get => _textValue;
            set
            {
                // An assignment equal to a non-empty current text is ignored; while the text is
                // null or empty, every assignment raises PropertyChanged, even a repeated one.
                if (string.IsNullOrEmpty(_textValue) == false && _textValue.Equals(value))
                {
                    return;
                }

                _textValue = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TextValue"));
            }
        }

        protected virtual T ConvertToUserEditable() => NumericValue;

        protected virtual T ConvertFromUserEdited(T editedValue) => editedValue;

        /// <summary>
        /// Compares only through CompareTo; with range 0 to 100, -3 gives 0 and 250 gives 100.
        /// </summary>
        protected T Clamp(T value)
        {
            if (value.CompareTo(Minimum) < 0)
            {
                return Minimum;
            }

            if (value.CompareTo(Maximum) > 0)
            {
                return Maximum;
            }

            return value;
        }

        protected void NumericValueSetterHelper(DependencyProperty numericValueProperty, T value)
        {
            // Stores only when the clamped value differs from the stored one, and rewrites the
            // text only when the request was clamped. That rewrite runs even while the user types,
            // unlike the one in the property-changed callback. With 80 stored and Maximum 100, a
            // request of 150 stores 100 and rewrites the text.
            var valueClamped = Clamp(value);

            // Need to compare values instead of references here. Otherwise setting a new (bigger) maximum value will not be able to explicitly set the old max value
            if (valueClamped.CompareTo(GetValue(numericValueProperty)) != 0)
            {
                SetValue(numericValueProperty, valueClamped);
                if (value.CompareTo(valueClamped) != 0)
                {
                    UpdateTextBoxText();
                }
            }
        }

        /// <summary>
        /// Runs later on the dispatcher, so it formats whatever NumericValue holds at that moment.
        /// </summary>
        protected void UpdateTextBoxText() => Dispatcher.InvokeAsync(() => TextValue = string.Format(StringFormat, NumericValue));

        protected void SyncCurrentNumericValueWithTextBoxText()
        {
            try
            {
                // A parse failure such as empty text lands in the catch, which rewrites the text
                // from the unchanged current value.
                NumericValue = ParseTextBoxValue();
            }
            catch (Exception)
            {
                UpdateTextBoxText();
            }
        }

        protected abstract T ParseTextBoxValue();

        protected void SyncIncrementDecrementButtonState()
        {
            // Compares with equality, so each button is disabled only while the value sits exactly
            // on its bound.
            IncrementButton.IsEnabled = NumericValue.CompareTo(Maximum) != 0;
            DecrementButton.IsEnabled = NumericValue.CompareTo(Minimum) != 0;
        }

        protected virtual void OnMinimumOrMaximumDependencyPropertyChanged() => Dispatcher.InvokeAsync(() =>
                                                                                                       {
                                                                                                           // The self-assignment reruns the clamping setter,
                                                                                                           // moving the value into the new range; 80 becomes 50
                                                                                                           // when Maximum drops to 50.
                                                                                                           NumericValue = NumericValue;
                                                                                                           SyncIncrementDecrementButtonState();
                                                                                                       });

        protected virtual void OnNumericValueDependencyPropertyChanged() => Dispatcher.InvokeAsync(() =>
                                                                                                   {
                                                                                                       // Skipped while the box has focus so partly typed
                                                                                                       // input is kept.
                                                                                                       if (UserIsTyping == false)
                                                                                                       {
                                                                                                           UpdateTextBoxText();
                                                                                                       }

                                                                                                       SyncIncrementDecrementButtonState();
                                                                                                   });

        protected abstract void Increase();

        protected abstract void Decrease();

        protected override void ValueTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var handled = true;
            if (e.Key == Key.Up)
            {
                Increase();
            }
            else if (e.Key == Key.Down)
            {
                Decrease();
            }
            else if (e.Key == Key.Enter || e.Key == Key.Return || e.Key == Key.Escape)
            {
                // Moving focus raises LostFocus, which commits the typed text; unmatched keys stay
                // unhandled so the text box still receives them.
                ValueTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
            else
            {
                handled = false;
            }

            e.Handled = handled;
        }

        protected override void ValueTextBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (UserIsTyping)
            {
                // Moving focus first commits the typed text, so the wheel step applies to the
                // committed value.
                ValueTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }

            if (e.Delta > 0)
            {
                Increase();
            }
            else
            {
                // A zero delta also counts as a downward step.
                Decrease();
            }

            e.Handled = true;
        }

        protected override void IncrementButton_Click(object sender, RoutedEventArgs e) => Increase();

        protected override void DecrementButton_Click(object sender, RoutedEventArgs e) => Decrease();

        /// <summary>
        /// A match against the rejected-character regex marks the input handled, so it never
        /// reaches the text box.
        /// </summary>
        protected override void ValueTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e) => e.Handled = AllowedCharacters.IsMatch(e.Text);

        protected override void ValueTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Replaces the formatted text with the raw editable number, such as 25 for a stored
            // 0.25 in percentage mode; the select-all is queued so it runs after focus handling
            // finishes.
            ValueTextBox.Text = Convert.ToString(ConvertToUserEditable());
            Dispatcher.InvokeAsync(ValueTextBox.SelectAll);
        }

        protected override void ValueTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Commits the typed text, then reformats the display unless the box has focus again.
            SyncCurrentNumericValueWithTextBoxText();
            if (UserIsTyping == false)
            {
                UpdateTextBoxText();
            }
        }

        protected static void MinimumMaximumPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (dependencyObject is GenericUpDown<T> genericUpDown)
            {
                genericUpDown.OnMinimumOrMaximumDependencyPropertyChanged();
            }
        }

        protected static void NumericValuePropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            if (dependencyObject is GenericUpDown<T> genericUpDown)
            {
                genericUpDown.OnNumericValueDependencyPropertyChanged();
            }
        }

        /// <summary>
        /// Returns the new Maximum unchanged but first lowers Minimum to it when needed; with range
        /// 10 to 100, setting Maximum to 5 also sets Minimum to 5.
        /// </summary>
        protected static object MaximumPropertyCoerceValueCallback(DependencyObject dependencyObject, object data)
        {
            var genericUpDown = dependencyObject as GenericUpDown<T>;
            var value = (T)data;
            // ReSharper disable PossibleNullReferenceException
            if (value.CompareTo(genericUpDown.Minimum) < 0)
            {
                genericUpDown.Minimum = value;
            }
            // ReSharper restore PossibleNullReferenceException

            return value;
        }

        /// <summary>
        /// Mirrors the Maximum callback: a new Minimum above Maximum raises Maximum to the same
        /// value.
        /// </summary>
        protected static object MinimumPropertyCoerceValueCallback(DependencyObject dependencyObject, object data)
        {
            var genericUpDown = dependencyObject as GenericUpDown<T>;
            var value = (T)data;
            // ReSharper disable PossibleNullReferenceException
            if (genericUpDown.Maximum.CompareTo(value) < 0)
            {
                genericUpDown.Maximum = value;
            }
            // ReSharper restore PossibleNullReferenceException

            return value;
        }
    }
}
