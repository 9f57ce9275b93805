/*
 * Wraps a controller button number as a Button-type output and displays it as "Button" followed by
 * that number.
 */
namespace SmartControl.Controller_MagShift_Shared.Models
{
    public class ButtonOutput : Output
    {
        public override OutputType Type => OutputType.Button;

        public ButtonOutput(byte button)
        {
            Value = button;
        }

        public override string ToString()
        {
            return $"Button {Value}";
        }
    }
}
