/*
 * Plain data record tying an action type and value to a first and second button name.
 */
using LibEvremex.Database.Enum;

namespace LibEvremex.Database.Model
{
    public class JoystickBinding
    {
        public EActionType ActionType { get; set; }
        public string ActionValue { get; set; }
        public string FirstButton { get; set; }
        public string SecondButton { get; set; }
    }
}
