/*
 * Builds the handbrake device page from three child view models on the same controller:
 * calibration, profile settings tied to the application's profile controller, and a device info
 * page with manual reboot instructions, while the base class also receives the controller.
 */
using LibEvremex.Sim_Handbrake_V2;
using SmartControl.Controller_Handbrake_V2.Views;
using SmartControl.Common.ViewModels;
using SmartControl.Profile.Models;

namespace SmartControl.Controller_Handbrake_V2.ViewModels
{
  public class ControllerHandBrakeV2ViewModel : EvremexDeviceViewModelBase
  {
    public ControllerHandBrakeV2ViewModel(SimHandbrakeV2Controller controller, SmartControlProfileController smartControlProfileController) : base(controller)
    {
      CalibrationViewModel = new CalibrationViewModel(controller);
      ProfileViewModel = new ProfileViewModel(controller, smartControlProfileController);
      InfoViewModel = LegacyDeviceInfoViewModel.CreateWithManualReboot<RebootInstructionPageView>(controller);
    }

    public CalibrationViewModel CalibrationViewModel { get; }
    public ProfileViewModel ProfileViewModel { get; }
    public LegacyDeviceInfoViewModel InfoViewModel { get; }
  }
}
