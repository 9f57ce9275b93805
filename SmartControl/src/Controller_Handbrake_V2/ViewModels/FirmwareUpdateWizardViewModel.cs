/*
 * Adapts the shared firmware update wizard to the handbrake. The base class gets the updater and
 * the handbrake controller, and the constructor then replaces the step-one text, the step-two
 * instructions and the instruction image with handbrake-specific ones.
 */
#region

using LibEvremex.Sim_Handbrake_V2;
using SmartControl.Controller_Handbrake_V2.ViewModels;
using SmartControl.FirmwareUpdate.Model;
using SmartControl.FirmwareUpdate.ViewModel;

#endregion

namespace SmartControl.Controller_Handbrake_V2.ViewModels
{
  public class FirmwareUpdateWizardViewModel : FirmwareUpdateWizardBaseViewModel
  {
    #region Constructors and Destructors

    public FirmwareUpdateWizardViewModel(FirmwareUpdater firmwareUpdater,
                                         SimHandbrakeV2Controller simHandbrakeV2Controller)
        : base(firmwareUpdater, simHandbrakeV2Controller)
    {
      InstructionsForStepOne =
          "This wizard will guide you through the steps for updating the firmware on your Evremex Handbrake. " +
          "Press the \"Next Step\" button to continue.";
      // Four numbered steps joined by \r\n; step 2 wraps onto an indented continuation line.
      InstructionsForStepTwo =
          "1. Disconnect the Handbrake from the PC.\r\n"                                            +
          "2. Press and hold the button on the Handbrake while connecting the Handbrake\r\n"        +
          "   to the PC.\r\n"                                                                       +
          "3. When connected, release the button on the Handbrake.\r\n" +
          "4. Press the Next step button to start the firmware update.";
      ImageDeviceSpecificFirmwareUpdateInstructions = "/Views/Images/Firmware Update Sim Handbrake V2.png";

      // Called last, once every text and the image path have been assigned.
      UpdateWizardStateMachine();
    }

    #endregion
  }
}
