/*
 * Connects the generic firmware-update window to the Sim Wheel One wheel controller, giving the
 * base both the controller and an updater built from it; on opening, it shows connection
 * instructions and then waits for the device application.
 */
namespace SmartControl.Controller_Wheel_One.ViewModels
{

public class WheelFirmwareUpdateWindowViewModel : SmartControl.FirmwareUpdate.ViewModel.GenericFirmwareUpdateWindowViewModel
{

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="wheelController">Sim Wheel One wheel controller.</param>
    public
    WheelFirmwareUpdateWindowViewModel(
        LibEvremex.Sim_Wheel_One.SimWheelOneWheelController wheelController
    ) : base(
        wheelController,
        new LibEvremex.Sim_Wheel_One.FirmwareUpdate.SimWheelOneFirmwareUpdater(wheelController)
    ) {

    }

    /// <inheritdoc/>
    protected override void
    OnOpened() {
        ChangePage<Controller_Wheel_One.Views.ConnectWheelInstructionsPageView>();
        // Only Cancel is enabled while the instructions page is shown, so Previous and Next cannot
        // be used from it.
        SetButtonControlsToCancelPreviousNext(isCancelEnabled: true, isPreviousStepEnabled: false, isNextStepEnabled: false);
        
        // Gets IsDeviceApplicationOnline with one-second and five-minute spans; the first callback
        // goes to the landing step, the second to the detection-timeout step.
        Await(
            IsDeviceApplicationOnline,
            System.TimeSpan.FromSeconds(1),
            System.TimeSpan.FromMinutes(5),
            () => {
                Goto(FirmwareUpdate.ViewModel.EFirmwareUpdateStep.Landing);
            },
            () => {
                Goto(FirmwareUpdate.ViewModel.EFirmwareUpdateStep.DeviceApplicationDetectionTimedOut);
            }
        );
    }

}

}
