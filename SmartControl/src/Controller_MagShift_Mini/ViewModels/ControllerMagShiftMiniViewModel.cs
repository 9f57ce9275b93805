/*
 * Builds the view model for a MagShift Mini device page. It passes the controller to the shared
 * device base and creates a profile view model and a legacy device info view model from it.
 */
using System.Collections.Immutable;
using LibEvremex.Sim_MagShift_Mini;
using SmartControl.Common.ViewModels;
using SmartControl.Controller_MagShift.ViewModels;
using SmartControl.Controller_MagShift_Mini.Models;
using SmartControl.Models;
using SmartControl.Profile.Models;

namespace SmartControl.Controller_MagShift_Mini.ViewModels
{
    public class ControllerMagShiftMiniViewModel : EvremexDeviceViewModelBase
    {
        public ControllerMagShiftMiniViewModel(SimMagShiftMiniController controller, SmartControlProfileController smartControlProfileController)
            : base(controller)
        {
            // The profile view model gets the same controller plus the shared profile controller.
            // Both children are created once here and exposed through get-only properties, so they
            // live as long as this view model.
            this.ProfileViewModel = new ProfileViewModel(controller, smartControlProfileController);
            this.InfoViewModel = new LegacyDeviceInfoViewModel(controller);
        }

        public ProfileViewModel ProfileViewModel { get; }

        public LegacyDeviceInfoViewModel InfoViewModel { get; }
    }
}
