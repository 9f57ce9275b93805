/*
 * Adds a check on ESecondaryFunctionType that is true only for FnHold and FnToggle.
 */
namespace LibEvremex.Sim_Wheel_One.Enum;

public static class ESecondaryFunctionTypeExtensions
{
    #region Methods

    public static bool IsFnHoldOrToggle(this ESecondaryFunctionType value) =>
        value == ESecondaryFunctionType.FnHold ||
        value == ESecondaryFunctionType.FnToggle;

    #endregion
}
