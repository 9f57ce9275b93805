/*
 * Declares the handlers that the UpDown markup wires to its increment and decrement buttons and
 * its value text box, and leaves their behaviour to subclasses; this partial class joins the part
 * generated from the markup.
 */
using System.Windows;
using System.Windows.Input;

namespace LibEvremexGui.View.UpDown
{
    /// <summary>
    /// Interaction logic for UpDown.xaml
    /// </summary>
    public abstract partial class UpDown
    {
        protected abstract void IncrementButton_Click(object sender, RoutedEventArgs e);
        protected abstract void DecrementButton_Click(object sender, RoutedEventArgs e);

        protected abstract void ValueTextBox_GotFocus(object sender, RoutedEventArgs e);
        protected abstract void ValueTextBox_LostFocus(object sender, RoutedEventArgs e);
        protected abstract void ValueTextBox_PreviewKeyDown(object sender, KeyEventArgs e);
        protected abstract void ValueTextBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e);
        /// <summary>
        /// Preview text input arrives before the text box changes, so a handler here can reject
        /// typed characters.
        /// </summary>
        protected abstract void ValueTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e);
    }
}
