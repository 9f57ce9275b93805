/*
 * Adds a check that is true only for the FnHold and FnToggle values.
 */
namespace LibEvremex.Sim_Wheel_One.Enum
{
	public static class ESecondaryFunctionTypeExtensions
	{
		public static bool IsFnHoldOrToggle(this ESecondaryFunctionType value) => value == ESecondaryFunctionType.FnHold || value == ESecondaryFunctionType.FnToggle;
	}
}
