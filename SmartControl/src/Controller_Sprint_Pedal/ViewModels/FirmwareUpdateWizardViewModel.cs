/*
 * Adapts the shared firmware update wizard to the Sprint pedals. After the base gets the updater
 * and controller, the constructor sets a Sprint step-one text, four numbered reconnect-with-button
 * steps for step two and the Sprint instruction image.
 */
#region

using LibEvremex.Sim_Pedals_Sprint;
using SmartControl.Controller_Sprint_Pedal.ViewModels;
using SmartControl.FirmwareUpdate.Model;
using SmartControl.FirmwareUpdate.ViewModel;

#endregion

namespace SmartControl.Controller_Sprint_Pedal.ViewModels
{
  public class FirmwareUpdateWizardViewModel : FirmwareUpdateWizardBaseViewModel
  {
    #region Constructors and Destructors

    public FirmwareUpdateWizardViewModel(FirmwareUpdater firmwareUpdater,
                                         SimPedalsSprintController simPedalsSprintController)
        : base(firmwareUpdater, simPedalsSprintController)
    {
      InstructionsForStepOne =
          "This wizard will guide you through the steps for updating the firmware on your Evremex Sprint pedals. " +
          "Press the \"Next Step\" button to continue.";
      // Step 2 wraps onto an indented continuation line.
      InstructionsForStepTwo =
          "1. Disconnect the Sprint pedals from the PC.\r\n"                                            +
          "2. Press and hold the button on the Sprint pedals while connecting the Sprint pedals\r\n"    +
          "   to the PC.\r\n"                                                                           +
          "3. When connected, release the button on the Sprint pedals\n" +
          "4. Press the Next step button to start the firmware update.";
      ImageDeviceSpecificFirmwareUpdateInstructions = "/Views/Images/Firmware Update Sim Pedals Sprint.png";

      // Called last, after both texts and the image path are in place.
      UpdateWizardStateMachine();
    }

    #endregion
  }
}
