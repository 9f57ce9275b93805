using LibEvremex.Framework;
using System.Xml.Serialization;

namespace LibEvremex.Database.Model
{
    public enum ButtonState
    {
        Up,
        Down
    }

    /// <summary>
    /// Adds an up/down state per key. Each state change raises the inherited SettingsChanged.
    /// </summary>
    public class ButtonShortcut : KeyboardShortcut
    {
        /// <summary>
        /// Same composition as the base. The id ignores the button states, so "A" down and "A" up
        /// share one id.
        /// </summary>
        public override string Id { get { return this.FirstKey + this.SecondKey; } }

        /// <summary>
        /// Despite the name, this holds a ButtonState. The default value is Up, since Up is the
        /// first member.
        /// </summary>
        private ButtonState _isFirstKeyUp;
        private ButtonState _isSecondKeyUp;

        /// <summary>
        /// State of first button that should be pressed down or up
        /// </summary>
        public ButtonState IsFirstKeyUp
        {
            get => _isFirstKeyUp;
            set
            {
                _isFirstKeyUp = value;
                SettingsChanged.Raise(new object());
            }
        }

        /// <summary>
        /// State of seconda button that should be pressed down or up
        /// </summary>
        public ButtonState IsSecondKeyUp
        {
            get => _isSecondKeyUp;
            set
            {
                _isSecondKeyUp = value;
                SettingsChanged.Raise(new object());
            }
        }
    }
}
