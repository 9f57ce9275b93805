/*
 * Sets up the shared firmware-update wizard for the Ultimate+ pedals by assigning the step-one and
 * step-two instruction texts and the instruction image path, then calling the base class's
 * UpdateWizardStateMachine. That call comes last, after all three device-specific values are set.
 */
using System.Linq;

using LibEvremex.Sim_Pedals_Ultimate;
using SmartControl.FirmwareUpdate.ViewModel;

namespace SmartControl.Controller_Ultimate.ViewModels
{
    public class FirmwareUpdateWizardViewModel : FirmwareUpdateWizardBaseViewModel
    {
        public FirmwareUpdateWizardViewModel(FirmwareUpdate.Model.FirmwareUpdater firmwareUpdater, SimPedalsUltimateController simPedalsUltimateController) : base(firmwareUpdater, simPedalsUltimateController)
        {
            InstructionsForStepOne = @"This wizard will guide you through the steps for updating the firmware on your Evremex Ultimate+ pedals. Press the ""Next Step"" button to continue.";
            // Step two is one string built from concatenated lines with Windows CRLF breaks, so
            // the view shows it as a numbered, multi-line list.
            InstructionsForStepTwo = "1. Disconnect the Ultimate+ controller from the PC.\r\n" +
                                     "2. Press and hold the button on the Ultimate+ controller while connecting the Ultimate+ controller\r\n" +
                                     "   to the PC.\r\n" +
                                     "3. When connected, release the button on the Ultimate+ controller.\r\n" +
                                     "4. Press the Next step button to start the firmware update.";
            ImageDeviceSpecificFirmwareUpdateInstructions = @"/Views/Images/Firmware Update Sim Pedals Ultimate+.png";
            // Runs only after the texts and image path above are assigned, so the state-machine
            // update sees the device-specific values.
            UpdateWizardStateMachine();
        }
    }
}
