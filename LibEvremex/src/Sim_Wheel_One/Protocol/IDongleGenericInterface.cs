/*
 * Extends IDongleInterface, so implementers also parse reports, initialise and dispose. It adds
 * observable device information and the last response, plus a request for information and two
 * reboot commands.
 */
using LibEvremex.Framework;
using LibEvremex.Sim_Wheel_One.Protocol.Models;

namespace LibEvremex.Sim_Wheel_One.Protocol;

public interface IDongleGenericInterface : IDongleInterface
{ 
    ObservableValue<DongleDeviceInformationMessage> DongleDeviceInformation { get; }
    ObservableValue<GenericResponseMessage> LastResponse { get; }
    void RequestDeviceInformation();
    void RebootDongleIntoFirmware();
    void RebootDongleIntoBootloader();
}
