/*
 * Drives the peer-management group of a dongle protocol in both directions. Public commands build
 * a message with DongleInterface for group 0x10 plus a parameter id and send it through the shared
 * controller. Replies and events come back through ReadReport, which dispatches on the parameter
 * byte at offset 2. The parsed results go out through the PeerDiscoveryStatus and Peer observables
 * and the DeviceDiscoveryEvent wrapper, and Dispose releases all three.
 */
using LibEvremex.Framework;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.Models;
using LibEvremex.Sim_Wheel_One.Protocol.Common;
using LibEvremex.Sim_Wheel_One.Protocol.Contracts;
using LibEvremex.Sim_Wheel_One.Protocol.Models;
using System;
using System.IO;
using System.Linq;
using Version = LibEvremex.Sim_Wheel_One.Models.Version;

namespace LibEvremex.Sim_Wheel_One.Protocol.Versions
{
    public class PeerManagementInterfaceV1 : IPeerManagementInterface, IDongleInterface, IDisposable
    {
        /// <summary>
        /// Parameter byte sent with GroupId; Status, DiscoveryInfoEvent and PeerInfo are also the
        /// ids ReadReport recognises in incoming reports.
        /// </summary>
        protected enum EParameterId : byte
        {
            DiscoveryStart = 0x01,
            DiscoveryStop = 0x02,
            Connect = 0x03,
            Disconnect = 0x04,
            PeerName = 0x06,
            DiscoveryInfoEvent = 0x07,
            Status = 0x08,
            PeerInfo = 0x09
        }

        protected const byte GroupId = 0x10;
        protected readonly SimWheelOneController Controller;


        #region IInterface

        public ObservableValue<EPeerDiscoveryStatus> PeerDiscoveryStatus { get; }
        public ObservableValue<Peer> Peer { get; }
        public EventWrapper<BluetoothDevice> DeviceDiscoveryEvent { get; }

        #endregion
        
        #region ctor

        /// <summary>
        /// Creates fresh observables and an event wrapper for this instance; the other constructor
        /// lets a caller supply and share its own.
        /// </summary>
        public PeerManagementInterfaceV1(SimWheelOneController controller) : this(
            controller,
            new ObservableValue<EPeerDiscoveryStatus>(),
            new ObservableValue<Peer>(),
            new EventWrapper<BluetoothDevice>()
        )
        {
        }

        public PeerManagementInterfaceV1(
            SimWheelOneController controller,
            ObservableValue<EPeerDiscoveryStatus> peerDiscoveryStatus,
            ObservableValue<Peer> peer,
            EventWrapper<BluetoothDevice> deviceDiscoveryEvent
        )
        {
            Controller = controller;
            PeerDiscoveryStatus = peerDiscoveryStatus;
            Peer = peer;
            DeviceDiscoveryEvent = deviceDiscoveryEvent;
        }

        #endregion

        public void Init()
        {
        }

        /// <summary>
        /// Seeks to absolute position 2, so the reader's stream must be seekable and start at the
        /// first byte of the report. After the id is read the stream sits at offset 3. Ids not
        /// listed in the switch are silently ignored.
        /// </summary>
        public void ReadReport(in BinaryReader reader)
        {
            reader.BaseStream.Position = 2;
            var parameterId = (EParameterId) reader.ReadByte();

            switch (parameterId)
            {
                case EParameterId.Status:
                    ReadStatusReport(in reader);
                    break;
                case EParameterId.DiscoveryInfoEvent:
                    ReadDiscoveryInfoEventReport(in reader);
                    break;
                case EParameterId.PeerInfo:
                    ReadPeerInfoReport(in reader);
                    break;
                default:
                    break;
            }
        }

        #region PeerManagementInterface

        /// <summary>
        /// Sends durationInSeconds as the payload, with a default of 0 when the caller gives none.
        /// </summary>
        public virtual void StartDiscovery(ushort durationInSeconds = 0)
        {
            byte[] command = DongleInterface.CreateCommand(GroupId, (byte) EParameterId.DiscoveryStart,
                payload => { payload.Write(durationInSeconds); });

            Controller.SendReport(in command);
        }

        public virtual void StopDiscovery()
        {
            byte[] command = DongleInterface.CreateCommand(GroupId, (byte) EParameterId.DiscoveryStop);

            Controller.SendReport(in command);
        }

        /// <summary>
        /// Sends the address bytes as a raw array payload, in the order that address.Bytes yields
        /// them.
        /// </summary>
        public virtual void Connect(MacAddress address)
        {
            byte[] command = DongleInterface.CreateCommand(GroupId, (byte) EParameterId.Connect,
                payload => { payload.Write(address.Bytes.ToArray()); });

            Controller.SendReport(in command);
        }

        public virtual void Disconnect()
        {
            byte[] command = DongleInterface.CreateCommand(GroupId, (byte) EParameterId.Disconnect);

            Controller.SendReport(in command);
        }

        public virtual void SetPeerName(PeerName peerName)
        {
            // Always sends exactly 32 name bytes. Array.Resize pads a short name with zeros or
            // truncates a long one, and byte 31 is then forced to 0, so at most 31 name bytes
            // survive and a terminator is guaranteed. For example, a 5-byte name gets 27 zero
            // bytes, and a 40-byte name keeps its first 31 bytes.
            byte[] command = DongleInterface.CreateCommand(GroupId, (byte) EParameterId.PeerName, payload =>
            {
                byte[] arr = peerName.Bytes;
                Array.Resize(ref arr, 32);
                arr[31] = 0;
                payload.Write(arr);
            });

            Controller.SendReport(in command);
        }

        public virtual void RequestDiscoveryStatus()
        {
            // Sends a request rather than a command; the answer arrives later as a Status report
            // through ReadReport.
            byte[] command = DongleInterface.CreateRequest(GroupId, (byte) EParameterId.Status);

            Controller.SendReport(in command);
        }

        public virtual void RequestPeerInfo()
        {
            // The reply is handled by ReadPeerInfoReport, which updates Peer.
            byte[] command = DongleInterface.CreateRequest(GroupId, (byte) EParameterId.PeerInfo);

            Controller.SendReport(in command);
        }

        #endregion

        /// <summary>
        /// Re-seeks to offset 3 on its own, so it does not depend on where the caller left the
        /// stream. The reads run strictly in wire order: connected flag, 6-byte address, 32-byte
        /// name, RSSI, 4-byte and 3-byte version blocks, then product and hardware fields.
        /// Reordering them would shift every later field. ReadUInt16 reads little-endian.
        /// </summary>
        protected virtual void ReadPeerInfoReport(in BinaryReader reader)
        {
            reader.BaseStream.Position = 3;

            PeerInfo proto = new PeerInfo
            {
                Connected = reader.ReadBoolean(), 
                Address = new MacAddress(reader.ReadBytes(6)),
                Name = new PeerName(reader.ReadBytes(32)), 
                Rssi = reader.ReadSByte(),
                DeviceVersion = new VersionInformationMessage(reader.ReadBytes(4)),
                ProtocolVersion = new VersionInformationMessage(reader.ReadBytes(3)),
                ProductType = reader.ReadChar(), 
                ProductNumber = reader.ReadUInt16(),
                ProductTypeNumber = reader.ReadByte(),
                HardwareRevisionMajor = reader.ReadChar(),
                HardwareRevisionMinor = reader.ReadByte(),
                HardwarePatchLevel = reader.ReadByte()
            };

            // Turns the protocol structs into a Peer, copying each version block into a Version,
            // and publishes it through the observable.
            Peer.Update(new Peer(
                proto.Connected,
                proto.Name.AsString,
                proto.Address,
                proto.Rssi,
                new Version(proto.DeviceVersion.Major, proto.DeviceVersion.Minor, proto.DeviceVersion.Patch,
                    proto.DeviceVersion.PreRelease),
                new Version(proto.ProtocolVersion.Major, proto.ProtocolVersion.Minor, proto.ProtocolVersion.Patch,
                    proto.ProtocolVersion.PreRelease),
                proto.ProductNumber,
                proto.ProductType,
                proto.ProductTypeNumber,
                proto.HardwareRevisionMajor,
                proto.HardwareRevisionMinor,
                proto.HardwarePatchLevel
            ));
        }

        /// <summary>
        /// Deserialize starts at the reader's current position, which ReadReport leaves just after
        /// the parameter byte.
        /// </summary>
        protected virtual void ReadStatusReport(in BinaryReader reader)
        {
            PeerDiscoveryStatusMessage proto = PeerDiscoveryStatusMessage.Deserialize(in reader);

            PeerDiscoveryStatus.Update(proto.StatusCode);
        }

        /// <summary>
        /// Each discovered device raises one event. Nothing is cached, so listeners must subscribe
        /// before StartDiscovery to see every device.
        /// </summary>
        protected virtual void ReadDiscoveryInfoEventReport(in BinaryReader reader)
        {
            PeerDiscoveryInfoEventMessage proto = PeerDiscoveryInfoEventMessage.Deserialize(in reader);

            DeviceDiscoveryEvent.Raise(new BluetoothDevice(
                proto.Name.AsString,
                proto.Address,
                proto.RSSI,
                new Version(proto.DeviceVersion.Major, proto.DeviceVersion.Minor, proto.DeviceVersion.Patch,
                    proto.DeviceVersion.PreRelease),
                new Version(proto.ProtocolVersion.Major, proto.ProtocolVersion.Minor, proto.ProtocolVersion.Patch,
                    proto.ProtocolVersion.PreRelease)
            ));
        }

        /// <summary>
        /// Null-conditional calls are used because the four-argument constructor stores whatever
        /// the caller passes, including null.
        /// </summary>
        public void Dispose()
        {
            PeerDiscoveryStatus?.Dispose();
            Peer?.Dispose();
            DeviceDiscoveryEvent?.Dispose();
        }
    }
}
