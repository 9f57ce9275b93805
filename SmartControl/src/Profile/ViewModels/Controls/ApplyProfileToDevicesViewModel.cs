/*
 * Wraps each of the seven devices of a SimController in its own ApplyProfileToDeviceViewModel and
 * merges their change notifications into one SelectionChanged event. The current ticks can be read
 * back at any time as a DeviceSelection. SelectAllDevices resets every tick to whether its device
 * is available.
 */
using System;
using LibEvremex;
using SmartControl.Profile.Models;

namespace SmartControl.Profile.ViewModels.Controls
{
    /// <summary>
    /// The ViewModel backing the <see cref="ApplyProfileToDevices" /> control.
    /// </summary>
    public class ApplyProfileToDevicesViewModel
    {
        // Event handler to notify the parent this control is embedded in that
        // the selection in this control has changed.
        public event Action SelectionChanged;

        public ApplyProfileToDevicesViewModel(SimController simController)
        {
            // Each child ticks itself if its device is available inside its own constructor. This
            // happens before the handlers below are attached, so the initial selection raises no
            // SelectionChanged.
            SimPedalsSprint        = new ApplyProfileToDeviceViewModel(simController.SimPedalsSprint);
            SimPedalsUltimate      = new ApplyProfileToDeviceViewModel(simController.SimPedalsUltimate);
            SimPedalsRacecenter    = new ApplyProfileToDeviceViewModel(simController.SimPedalsRacecenter);
            SimHandbrakeV2         = new ApplyProfileToDeviceViewModel(simController.SimHandbrakeV2);
            SimMagShift            = new ApplyProfileToDeviceViewModel(simController.SimMagShift);
            SimMagShiftMini        = new ApplyProfileToDeviceViewModel(simController.SimMagShiftMini);
            // The wheel entry wraps the dongle controller, matching the mapping in
            // DeviceSelection.
            SimWheelOne            = new ApplyProfileToDeviceViewModel(simController.SimWheelOneDongle);

            // Any property change of a child is forwarded, not only IsSelected. A device reaching
            // Normal status raises IsSelected, if it changed, and then IsAvailable. One status
            // change can therefore fire SelectionChanged twice, even though the selection did not
            // change the second time.
            SimPedalsSprint.PropertyChanged     += (_, __) => SelectionChanged?.Invoke();
            SimPedalsUltimate.PropertyChanged   += (_, __) => SelectionChanged?.Invoke();
            SimPedalsRacecenter.PropertyChanged += (_, __) => SelectionChanged?.Invoke();
            SimHandbrakeV2.PropertyChanged      += (_, __) => SelectionChanged?.Invoke();
            SimMagShift.PropertyChanged         += (_, __) => SelectionChanged?.Invoke();
            SimMagShiftMini.PropertyChanged     += (_, __) => SelectionChanged?.Invoke();
            SimWheelOne.PropertyChanged         += (_, __) => SelectionChanged?.Invoke();
        }

        // The public properties are used within the bindings with the 
        // Control defined in the corresponding XAML file.
        public ApplyProfileToDeviceViewModel SimPedalsSprint    { get; }
        public ApplyProfileToDeviceViewModel SimPedalsUltimate  { get; }
        public ApplyProfileToDeviceViewModel SimPedalsRacecenter  { get; }
        public ApplyProfileToDeviceViewModel SimHandbrakeV2     { get; }
        public ApplyProfileToDeviceViewModel SimMagShift        { get; }
        public ApplyProfileToDeviceViewModel SimMagShiftMini    { get; }
        public ApplyProfileToDeviceViewModel SimWheelOne        { get; }
        
        public DeviceSelection DeviceSelection
        {
            get
            {
                // A new snapshot is built on every read, so later ticks never alter a
                // DeviceSelection that was already returned.
                return new DeviceSelection { SimPedalsSprint    = SimPedalsSprint.IsSelected,
                                             SimPedalsUltimate  = SimPedalsUltimate.IsSelected,
                                             SimPedalsRacecenter    = SimPedalsRacecenter.IsSelected,
                                             SimHandbrakeV2     = SimHandbrakeV2.IsSelected,
                                             SimMagShift        = SimMagShift.IsSelected,
                                             SimMagShiftMini    = SimMagShiftMini.IsSelected,
                                             SimWheelOne        = SimWheelOne.IsSelected };
            }
        }

        /// <summary>
        /// This also unticks devices that are unavailable. Each child whose tick actually changes
        /// raises SelectionChanged, so one call can fire it up to seven times.
        /// </summary>
        public void SelectAllDevices()
        {
            SimPedalsSprint.SelectIfAvailable();
            SimPedalsUltimate.SelectIfAvailable();
            SimPedalsRacecenter.SelectIfAvailable();
            SimHandbrakeV2.SelectIfAvailable();
            SimMagShift.SelectIfAvailable();
            SimMagShiftMini.SelectIfAvailable();
            SimWheelOne.SelectIfAvailable();
        }
    }
}
