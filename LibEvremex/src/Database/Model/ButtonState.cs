/*
 * Two button positions; Up is 0 and so is the default.
 */
namespace LibEvremex.Database.Model
{
    public enum ButtonState
    {
        Up,
        Down
    }
}
