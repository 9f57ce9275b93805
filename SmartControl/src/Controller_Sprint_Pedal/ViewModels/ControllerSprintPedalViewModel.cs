/*
 * Gives the sprint pedal device one view model that hands the same controller to its base class
 * and to three child view models for calibration, profiles and device info, each created once in
 * the constructor and exposed read-only.
 */
using LibEvremex.Sim_Pedals_Sprint;
using SmartControl.Common.ViewModels;
using SmartControl.Controller_Sprint_Pedal.Views;
using SmartControl.Profile.Models;

namespace SmartControl.Controller_Sprint_Pedal.ViewModels
{
    public class ControllerSprintPedalViewModel : EvremexDeviceViewModelBase
    {
        public ControllerSprintPedalViewModel(
            SimPedalsSprintController controller,
            SmartControlProfileController smartControlProfileController) : base(controller)
        {
            CalibrationViewModel = new CalibrationViewModel(controller);
            ProfileViewModel = new ProfileViewModel(controller, smartControlProfileController);
            // Device info uses the manual-reboot variant, with RebootInstructionsPageView as its
            // page type.
            InfoViewModel = LegacyDeviceInfoViewModel.CreateWithManualReboot<RebootInstructionsPageView>(controller);
        }

        public CalibrationViewModel CalibrationViewModel { get; }
        public ProfileViewModel ProfileViewModel { get; }
        public LegacyDeviceInfoViewModel InfoViewModel { get; }
    }
}
