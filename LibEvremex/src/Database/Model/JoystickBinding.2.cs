/*
 * Pairs an action type and its string value with two button names.
 */
namespace LibEvremex.Database.Model
{
    using LibEvremex.Database.Enum;

    public class JoystickBinding
    {
        public EActionType ActionType { get; set; }

        public string ActionValue { get; set; }

        public string FirstButton { get; set; }

        public string SecondButton { get; set; }
    }
}
