/*
 * Adapts the shared firmware update wizard to any SimMagShiftControllerBase. Step one names the
 * device through controller.DeviceName, the failure text asks the user to reconnect and restart
 * SmartControl, and UpdateWizardStateMachine runs once both are set. No step-two text or image is
 * set here.
 */
#region

using LibEvremex.Sim_MagShift_Shared;
using SmartControl.Controller_MagShift_Shared.ViewModels;
using SmartControl.FirmwareUpdate.ViewModel;

#endregion

namespace SmartControl.Controller_MagShift_Shared.ViewModels
{
  public class FirmwareUpdateWizardViewModel : FirmwareUpdateWizardBaseViewModel
  {
    #region Constructors and Destructors

    public FirmwareUpdateWizardViewModel(SmartControl.FirmwareUpdate.Model.FirmwareUpdater firmwareUpdater, SimMagShiftControllerBase controller) : base(firmwareUpdater, controller)
    {
      InstructionsForStepOne = "This wizard will guide you through the steps for updating the firmware for the " + controller.DeviceName +
                               ". Press the \"Next Step\" button to continue.";
      TextFailure =
          "Firmware update failed. If SmartControl does not detect your device:\r\nReconnect the device, then restart SmartControl and retry the firmware update";

      UpdateWizardStateMachine();
    }

    #endregion
  }
}
