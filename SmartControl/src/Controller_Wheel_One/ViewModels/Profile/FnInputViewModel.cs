/*
 * Turns a profile's Fn input into a read-only display row: the input id, a label made of the
 * physical input's name with its action description, and a text saying whether the Fn function is
 * held or toggled.
 */
using LibEvremex.Framework;
using LibEvremex.Sim_Wheel_One;
using LibEvremex.Sim_Wheel_One.Enum;

namespace SmartControl.Controller_Wheel_One.ViewModels.Profile
{
    public struct FnInputViewModel
    {
        public FnInputViewModel(SimWheelOneProfile.FnInput fnInput)
        {
            InputId              = fnInput.InputId;
            DisplayName          = $"{fnInput.PhysicalInput.Name} ({fnInput.PhysicalInput.Action.GetDescription()})";
            // Every type other than FnHold is shown as a toggle.
            FnType = fnInput.SecondaryFunctionType == ESecondaryFunctionType.FnHold
                    ? "Fn (hold)"
                    : "Fn (toggle)";
        }

        public EDigitalInputId InputId         { get; }
        public string          DisplayName     { get; }
        public string          FnType { get; }
    }
}
