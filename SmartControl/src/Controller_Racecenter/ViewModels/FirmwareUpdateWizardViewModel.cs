/*
 * Adapts the shared firmware update wizard to RaceCenter pedals. The base gets the updater and
 * controller, and the constructor sets a RaceCenter step-one text and a failure text asking to
 * reconnect and restart SmartControl, then calls UpdateWizardStateMachine. No step-two text or
 * image is set, so those stay as the base leaves them.
 */
#region

using LibEvremex.Sim_Pedals_Racecenter;
using SmartControl.Controller_Racecenter.ViewModels;
using SmartControl.FirmwareUpdate.Model;
using SmartControl.FirmwareUpdate.ViewModel;

#endregion

namespace SmartControl.Controller_Racecenter.ViewModels
{
  public class FirmwareUpdateWizardViewModel : FirmwareUpdateWizardBaseViewModel
  {
    #region Constructors and Destructors

    public FirmwareUpdateWizardViewModel(FirmwareUpdater firmwareUpdater, SimPedalsRacecenterController simPedalsRacecenterController) : base(firmwareUpdater, simPedalsRacecenterController)
    {
      InstructionsForStepOne =
          "This wizard will guide you through the steps for updating the firmware on your Evremex RaceCenter pedals. " +
          "Press the \"Next Step\" button to continue.";
      TextFailure =
          "Firmware update failed. If SmartControl does not detect your device:\r\nReconnect the device, then restart SmartControl and retry the firmware update";

      UpdateWizardStateMachine();
    }

    #endregion
  }
}
