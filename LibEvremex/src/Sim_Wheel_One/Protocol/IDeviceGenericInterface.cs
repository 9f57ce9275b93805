using LibEvremex.Framework;
using LibEvremex.Sim_Wheel_One.Protocol.Models;

namespace LibEvremex.Sim_Wheel_One.Protocol;

/// <summary>
/// Device information, responses and reboots of a Wheel One dongle or wheel.
/// </summary>
public interface IDeviceGenericInterface : IDongleInterface
{
    ObservableValue<DeviceInformationMessage> DeviceInformation { get; }
    ObservableValue<GenericResponseMessage> LastResponse { get; }
    void Reboot();
    void RebootToBootloader();
    void RequestDeviceInformation();
}
