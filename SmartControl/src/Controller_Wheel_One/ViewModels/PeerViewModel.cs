/*
 * Wraps the connected peer for display, together with a signal strength bar. The constructor
 * starts the bar at an RSSI of 0. Update merges new data into the held Peer, passes its filtered
 * RSSI to the bar, and raises a change for every property.
 */
using System.ComponentModel;
using LibEvremex.Sim_Wheel_One.Models;
using SmartControl.Controller_Wheel_One.ViewModels.Controls;

namespace SmartControl.Controller_Wheel_One.ViewModels
{
    public class PeerViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public SignalStrengthBarViewModel SignalStrengthBarViewModel { get; }

        public Peer Peer { get; private set; }

        public PeerViewModel(Peer peer)
        {
            Peer = peer;
            SignalStrengthBarViewModel = new SignalStrengthBarViewModel();
            SignalStrengthBarViewModel.UpdateRssi(rssi: 0);
        }

        public void Update(Peer updatedPeer)
        {
            Peer.UpdateFrom(updatedPeer);
            SignalStrengthBarViewModel.UpdateRssi(Peer.FilteredRssi);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }
    }
}
