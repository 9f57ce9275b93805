/*
 * Peer management on top of IDongleInterface: observable discovery status and peer, a discovery
 * event, and commands to discover, connect, disconnect and rename. Every command returns void;
 * among its members, only the observables and the event carry data back.
 */
using LibEvremex.Framework;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.Models;

namespace LibEvremex.Sim_Wheel_One.Protocol;

public interface IPeerManagementInterface : IDongleInterface
{
    ObservableValue<EPeerDiscoveryStatus> PeerDiscoveryStatus { get; }
    ObservableValue<Peer> Peer { get; }
    EventWrapper<BluetoothDevice> DeviceDiscoveryEvent { get; }
    void RequestDiscoveryStatus();
    void RequestPeerInfo();
    void StartDiscovery(ushort durationInSeconds = 0);
    void StopDiscovery();
    void Connect(MacAddress address);
    void Disconnect();
    void SetPeerName(PeerName peerName);
}
