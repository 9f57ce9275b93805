/*
 * Runs peer discovery and connection through a dongle. Every outgoing report uses group id 16 and
 * goes out through the dongle controller's SendReport. ReadReport sends each incoming report, by
 * the message id byte at offset 2, to a parser. The parser either updates PeerDiscoveryStatus,
 * replaces the Peer value, or raises DeviceDiscoveryEvent with a BluetoothDevice. The commands and
 * parsers are virtual, so a later protocol version can subclass this and change single messages.
 */
using LibEvremex.Framework;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.Models;
using LibEvremex.Sim_Wheel_One.Protocol.Common;
using LibEvremex.Sim_Wheel_One.Protocol.Models;
using System;
using System.IO;
using System.Linq;

namespace LibEvremex.Sim_Wheel_One.Protocol.Versions;

public class PeerManagementInterfaceV1 : IPeerManagementInterface
{
    protected enum EParameterId : byte
    {
        DiscoveryStart = 1,
        DiscoveryStop = 2,
        Connect = 3,
        Disconnect = 4,
        PeerName = 6,
        DiscoveryInfoEvent = 7,
        Status = 8,
        PeerInfo = 9
    }

    /// <summary>
    /// Passed as the first argument of every ReportHelpers call in this class; the generic device
    /// interface passes 0 instead.
    /// </summary>
    protected const byte GroupId = 16;
    protected readonly SimWheelOneDongleController DongleController;

    public PeerManagementInterfaceV1(SimWheelOneDongleController dongleController) : this(dongleController, new ObservableValue<EPeerDiscoveryStatus>(), new ObservableValue<Peer>(), new EventWrapper<BluetoothDevice>()) { }
    public PeerManagementInterfaceV1(SimWheelOneDongleController dongleController, ObservableValue<EPeerDiscoveryStatus> peerDiscoveryStatus, ObservableValue<Peer> peer, EventWrapper<BluetoothDevice> deviceDiscoveryEvent)
    {
        DongleController = dongleController;

        PeerDiscoveryStatus = peerDiscoveryStatus;
        Peer = peer;
        DeviceDiscoveryEvent = deviceDiscoveryEvent;
    }

    public ObservableValue<EPeerDiscoveryStatus> PeerDiscoveryStatus { get; }
    public ObservableValue<Peer> Peer { get; }
    public EventWrapper<BluetoothDevice> DeviceDiscoveryEvent { get; }

    public void Init() { }

    /// <summary>
    /// Only discovery events, peer info and status are handled. Ids that appear only in outgoing
    /// commands (start, stop, connect, disconnect, peer name) fall through to the default and are
    /// ignored.
    /// </summary>
    public void ReadReport(in BinaryReader reader)
    {
        reader.BaseStream.Position = 2;

        EParameterId msgId = (EParameterId)reader.ReadByte();
        switch (msgId)
        {
            case EParameterId.DiscoveryInfoEvent:
                ReadDiscoveryInfoEventReport(in reader);
                break;
            case EParameterId.PeerInfo:
                ReadPeerInfoReport(in reader);
                break;
            case EParameterId.Status:
                ReadStatusReport(in reader);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Writes the duration as a ushort. What the default of 0 means is decided on the device side.
    /// </summary>
    public virtual void StartDiscovery(ushort durationInSeconds = 0)
    {
        byte[] report = ReportHelpers.CreateCommand(GroupId, (byte)EParameterId.DiscoveryStart,
        (payload) =>
        {
            payload.Write(durationInSeconds);
        });
        DongleController.SendReport(report);
    }

    public virtual void StopDiscovery()
    {
        byte[] report = ReportHelpers.CreateCommand(GroupId, (byte)EParameterId.DiscoveryStop);
        DongleController.SendReport(report);
    }

    public virtual void Connect(MacAddress address)
    {
        byte[] report = ReportHelpers.CreateCommand(GroupId, (byte)EParameterId.Connect, (payload) =>
        {
            payload.Write(address.Bytes.ToArray());
        });
        DongleController.SendReport(report);
    }
    public virtual void Disconnect()
    {
        byte[] report = ReportHelpers.CreateCommand(GroupId, (byte)EParameterId.Disconnect);
        DongleController.SendReport(report);
    }

    /// <summary>
    /// Array.Resize pads a short name with zeros up to 32 bytes and cuts a longer one down. Setting
    /// byte 31 to zero then leaves at most 31 name bytes before a terminating zero. For example, a
    /// 40-byte name keeps only its first 31 bytes.
    /// </summary>
    public virtual void SetPeerName(PeerName peerName)
    {
        byte[] report = ReportHelpers.CreateCommand(GroupId, (byte)EParameterId.PeerName, (payload) =>
        {
            byte[] bytes = peerName.Bytes;
            Array.Resize(ref bytes, 32);

            bytes[31] = 0;

            payload.Write(bytes);
        });
        DongleController.SendReport(report);
    }

    public virtual void RequestDiscoveryStatus()
    {
        byte[] report = ReportHelpers.CreateRequest(GroupId, (byte)EParameterId.Status);
        DongleController.SendReport(report);
    }

    public virtual void RequestPeerInfo()
    {
        byte[] report = ReportHelpers.CreateRequest(GroupId, (byte)EParameterId.PeerInfo);
        DongleController.SendReport(report);
    }

    /// <summary>
    /// Null-conditional calls, so disposing works even if a constructor argument was null.
    /// </summary>
    public void Dispose()
    {
        PeerDiscoveryStatus?.Dispose();
        Peer?.Dispose();
        DeviceDiscoveryEvent?.Dispose();
    }

    /// <summary>
    /// Moves to offset 3, just past the id byte, and reads the fields in this fixed order:
    /// connected flag, 6-byte address, 32-byte name, signed RSSI, 4-byte device version, 3-byte
    /// protocol version, ushort product number, then the product type and hardware revision fields.
    /// Each ReadChar reads as many bytes as the reader's encoding needs for one character, so the
    /// offsets after it depend on that encoding.
    /// </summary>
    protected virtual void ReadPeerInfoReport(in BinaryReader reader)
    {
        reader.BaseStream.Position = 3;

        PeerInfo peerInfo = new PeerInfo()
        {
            Connected = reader.ReadBoolean(),
            Address = new MacAddress(reader.ReadBytes(6)),
            Name = new PeerName(reader.ReadBytes(32)),
            Rssi = reader.ReadSByte(),

            DeviceVersion = new VersionInformationMessage((reader.ReadBytes(4))),
            ProtocolVersion = new VersionInformationMessage((reader.ReadBytes(3))),

            ProductNumber = reader.ReadUInt16(),
            ProductType = reader.ReadChar(),
            ProductTypeNumber = reader.ReadByte(),
            HardwareRevisionMajor = reader.ReadChar(),
            HardwareRevisionMinor = reader.ReadByte(),
            HardwarePatchLevel = reader.ReadByte(),
        };

        // Each peer info report replaces the whole Peer value with a new object. The version
        // messages are copied field by field into Models.Version.
        Peer.Update(new Peer(
            peerInfo.Connected,
            peerInfo.Name.AsString,
            peerInfo.Address,
            peerInfo.Rssi,
            new Sim_Wheel_One.Models.Version(peerInfo.DeviceVersion.Major, peerInfo.DeviceVersion.Minor, peerInfo.DeviceVersion.Patch,
                peerInfo.DeviceVersion.PreRelease),
            new Sim_Wheel_One.Models.Version(peerInfo.ProtocolVersion.Major, peerInfo.ProtocolVersion.Minor, peerInfo.ProtocolVersion.Patch,
                peerInfo.ProtocolVersion.PreRelease),
            peerInfo.ProductNumber,
            peerInfo.ProductType,
            peerInfo.ProductTypeNumber,
            peerInfo.HardwareRevisionMajor,
            peerInfo.HardwareRevisionMinor,
            peerInfo.HardwarePatchLevel
        ));
    }
    /// <summary>
    /// Only the status code from the message is kept; any other fields are dropped.
    /// </summary>
    protected virtual void ReadStatusReport(in BinaryReader reader)
    {
        PeerDiscoveryStatusMessage message = PeerDiscoveryStatusMessage.Deserialize(in reader);
        PeerDiscoveryStatus.Update(message.StatusCode);
    }
    /// <summary>
    /// Nothing is stored for discovery results. Each report raises the event once with a new
    /// BluetoothDevice, so subscribers have to collect the devices themselves.
    /// </summary>
    protected virtual void ReadDiscoveryInfoEventReport(in BinaryReader reader)
    {
        PeerDiscoveryInfoEventMessage message = PeerDiscoveryInfoEventMessage.Deserialize(in reader);
        DeviceDiscoveryEvent.Raise(new BluetoothDevice(
            message.Name.AsString,
            message.Address,
            message.RSSI,
            new Sim_Wheel_One.Models.Version(message.DeviceVersion.Major, message.DeviceVersion.Minor, message.DeviceVersion.Patch,
                message.DeviceVersion.PreRelease),
            new Sim_Wheel_One.Models.Version(message.ProtocolVersion.Major, message.ProtocolVersion.Minor, message.ProtocolVersion.Patch,
                message.ProtocolVersion.PreRelease)
        ));
    }
}
