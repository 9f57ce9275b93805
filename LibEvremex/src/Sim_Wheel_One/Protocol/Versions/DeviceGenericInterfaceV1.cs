/*
 * Turns the device's generic reports into observable state and sends reboot and information
 * requests. ReadReport reads the message id byte at offset 2. It parses a GenericResponseMessage
 * or DeviceInformationMessage and pushes it into LastResponse or DeviceInformation. The outgoing
 * methods build a report with ReportHelpers, passing 0 as the first argument, and hand it to the
 * controller's SendReport.
 */
using LibEvremex.Framework;
using LibEvremex.Sim_Wheel_One.Protocol.Common;
using LibEvremex.Sim_Wheel_One.Protocol.Models;
using System.IO;
using System.Timers;

namespace LibEvremex.Sim_Wheel_One.Protocol.Versions;

public class DeviceGenericInterfaceV1 : IDeviceGenericInterface
{
    protected enum EParameterId : byte
    {
        GenericResponse = 1,
        DeviceInformation = 2,
        DeviceReboot = 3
    }

    private readonly SimWheelOneControllerBase _deviceController;

    /// <summary>
    /// Creates fresh, empty observables; use the other constructor to supply shared instances.
    /// </summary>
    public DeviceGenericInterfaceV1(SimWheelOneControllerBase deviceController)
        : this(deviceController, new ObservableValue<DeviceInformationMessage>(), new ObservableValue<GenericResponseMessage>()) { }

    public DeviceGenericInterfaceV1(SimWheelOneControllerBase deviceController, ObservableValue<DeviceInformationMessage> deviceInformation, ObservableValue<GenericResponseMessage> lastResponse)
    {
        _deviceController = deviceController;
        DeviceInformation = deviceInformation;
        LastResponse = lastResponse;
    }

    public ObservableValue<DeviceInformationMessage> DeviceInformation { get; protected set; }
    public ObservableValue<GenericResponseMessage> LastResponse { get; protected set; }

    public void Init() { }

    /// <summary>
    /// Moves the stream to offset 2 no matter where the reader was left, so the message readers
    /// start at offset 3. Reboot ids and unknown ids are read but ignored.
    /// </summary>
    public void ReadReport(in BinaryReader reader)
    {
        reader.BaseStream.Position = 2;

        EParameterId msgId = (EParameterId)reader.ReadByte();
        switch (msgId)
        {
            case EParameterId.GenericResponse:
                GenericResponseMessage response = GenericResponseMessage.Read(in reader);
                LastResponse.Update(in response);
                break;
            case EParameterId.DeviceInformation:
                DeviceInformationMessage deviceInformation = DeviceInformationMessage.Read(in reader);
                DeviceInformation.Update(in deviceInformation);
                break;
            case EParameterId.DeviceReboot:
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Reboot and RebootToBootloader share one parameter id and differ only in the int written to
    /// the payload: 0 here, 1 for the bootloader.
    /// </summary>
    public void Reboot()
    {
        byte[] report = ReportHelpers.CreateCommand(0, (byte)EParameterId.DeviceReboot, (payload) =>
        {
            payload.Write((int)0);
        });
        _deviceController.SendReport(report);
    }
    public void RebootToBootloader() 
    {
        byte[] report = ReportHelpers.CreateCommand(0, (byte)EParameterId.DeviceReboot, (payload) =>
        {
            payload.Write((int)1);
        });
        _deviceController.SendReport(report);
    }

    public void RequestDeviceInformation()
    {
        byte[] report = ReportHelpers.CreateRequest(0, (byte)EParameterId.DeviceInformation);
        _deviceController.SendReport(report);
    }

    /// <summary>
    /// Disposes both observables, including any passed to the constructor.
    /// </summary>
    public void Dispose()
    {
        DeviceInformation.Dispose();
        LastResponse.Dispose();
    }
}
