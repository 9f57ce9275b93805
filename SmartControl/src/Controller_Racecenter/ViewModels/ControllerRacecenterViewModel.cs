/*
 * Builds the Racecenter pedal device page: it hands the controller to the base view model and
 * creates calibration, profile and info child view models bound to that same controller.
 */
using LibEvremex.Sim_Pedals_Racecenter;
using SmartControl.Common.ViewModels;
using SmartControl.Profile.Models;

namespace SmartControl.Controller_Racecenter.ViewModels
{
    public class ControllerRacecenterViewModel : EvremexDeviceViewModelBase
    {
        /// <summary>
        /// Only the profile view model also receives the profile controller.
        /// </summary>
        public ControllerRacecenterViewModel(SimPedalsRacecenterController controller, SmartControlProfileController smartControlProfileController) : base(controller)
        {
            this.CalibrationViewModel = new CalibrationViewModel(controller);
            this.ProfileViewModel = new ProfileViewModel(controller,  smartControlProfileController);

            InfoViewModel = new LegacyDeviceInfoViewModel(controller);
        }

        public CalibrationViewModel CalibrationViewModel { get; }

        public ProfileViewModel ProfileViewModel { get; }

        public LegacyDeviceInfoViewModel InfoViewModel { get; }

    }
}
