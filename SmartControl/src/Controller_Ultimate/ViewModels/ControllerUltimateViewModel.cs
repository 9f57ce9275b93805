using LibEvremex.Sim_Pedals_Ultimate;
using SmartControl.Common.ViewModels;
using SmartControl.Controller_Ultimate.Views;
using SmartControl.Profile.Models;

namespace SmartControl.Controller_Ultimate.ViewModels
{
    /// <summary>
    /// Viewmodel for the Controller Ultimate.
    /// </summary>
    public class ControllerUltimateViewModel : EvremexDeviceViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ControllerUltimateViewModel"/> class.
        /// </summary>
        /// <param name="controller">Unit implementation of ControllerUltimate.</param>
        /// <param name="smartControlProfileController">Controller for the user profiles.</param>
        public ControllerUltimateViewModel(SimPedalsUltimateController controller, SmartControlProfileController smartControlProfileController)
            : base(controller)
        {
            // All three pages are built once here against the same controller and share its device
            // status. The calibration page starts its 30 ms polling timer at construction, before
            // any page is shown. The info page is created for a device rebooted by hand.
            CalibrationViewModel = new CalibrationViewModel(controller);
            ProfileViewModel = new ProfileViewModel(controller, smartControlProfileController);
            InfoViewModel = LegacyDeviceInfoViewModel.CreateWithManualReboot<RebootInstructionsPageView>(controller);
        }

        /// <summary>
        /// Gets the ViewModel for the calibration view.
        /// </summary>
        public CalibrationViewModel CalibrationViewModel { get; }

        /// <summary>
        /// Gets the ViewModel for the profiles.
        /// </summary>
        public ProfileViewModel ProfileViewModel { get; }

        /// <summary>
        /// Gets the device info ViewModel.
        /// </summary>
        public LegacyDeviceInfoViewModel InfoViewModel { get; }
    }
}
