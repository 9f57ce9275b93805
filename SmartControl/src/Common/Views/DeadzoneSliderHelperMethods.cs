using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SmartControl
{
    /// <summary>
    /// Shared handlers of the deadzone sliders on the pedal and brake settings views.
    /// </summary>
    public static class DeadzoneSliderHelperMethods
    {
        /// <summary>
        /// A click gives the slider the keyboard focus, so the arrow keys move it afterwards.
        /// </summary>
        public static void MouseDownEventHandler(object sender, MouseButtonEventArgs e)
        {
            (sender as UIElement)?.Focus();
        }

        /// <summary>
        /// The arrow keys move the slider by its SmallChange, within its range.
        /// </summary>
        public static void KeyDownEventHandler(object sender, KeyEventArgs e)
        {
            if (sender is not Slider slider)
            {
                return;
            }

            switch (e.Key)
            {
                case Key.Left:
                case Key.Down:
                    slider.Value = System.Math.Max(slider.Minimum, slider.Value - slider.SmallChange);
                    e.Handled = true;
                    break;
                case Key.Right:
                case Key.Up:
                    slider.Value = System.Math.Min(slider.Maximum, slider.Value + slider.SmallChange);
                    e.Handled = true;
                    break;
            }
        }
    }
}
