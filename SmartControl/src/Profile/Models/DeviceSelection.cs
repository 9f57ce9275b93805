/*
 * Records which of seven device kinds a profile action targets, as one independent flag per kind.
 * A selection can be built from what is currently available on a SimController or from the runtime
 * type of a single controller. It can be turned back into that SimController's device objects or
 * into a bracketed list of the set flag names.
 */
using System.Collections.Generic;
using System.Linq;
using LibEvremex;
using LibEvremex.Interface;
using LibEvremex.Sim_MagShift;
using LibEvremex.Sim_MagShift_Mini;
using LibEvremex.Sim_Handbrake_V2;
using LibEvremex.Sim_Pedals_Racecenter;
using LibEvremex.Sim_Pedals_Sprint;
using LibEvremex.Sim_Pedals_Ultimate;
using LibEvremex.Sim_Wheel_One;

namespace SmartControl.Profile.Models
{
    public class DeviceSelection
    {
        /// <summary>
        /// Every flag defaults to false, so a newly constructed selection selects nothing and
        /// AnySelected is false.
        /// </summary>
        public bool SimPedalsSprint     { get; set; }
        public bool SimHandbrakeV2      { get; set; }
        public bool SimPedalsUltimate   { get; set; }
        public bool SimPedalsRacecenter { get; set; }
        public bool SimMagShift         { get; set; }
        public bool SimMagShiftMini     { get; set; }
        public bool SimWheelOne         { get; set; }

        /// <summary>
        /// True as soon as at least one of the seven flags is set.
        /// </summary>
        public bool AnySelected => SimPedalsSprint   || SimHandbrakeV2  || SimPedalsUltimate || SimPedalsRacecenter || SimMagShift   || SimMagShiftMini || SimWheelOne;
        
        public List<IProfileDevice> GetSelectedDeviceControllers(SimController simController)
        {
            // Builds a fixed seven-entry list with null for each unset flag, then drops the nulls.
            // The result keeps the order written here. Example: with SimHandbrakeV2 and
            // SimWheelOne set, it returns the handbrake controller followed by the wheel's dongle
            // controller. A device property that is itself null on the controller is dropped as
            // well.
            return new List<IProfileDevice>
            {
                SimPedalsSprint     ? simController.SimPedalsSprint      : null,
                SimHandbrakeV2      ? simController.SimHandbrakeV2       : null,
                SimPedalsUltimate   ? simController.SimPedalsUltimate    : null,
                SimPedalsRacecenter ? simController.SimPedalsRacecenter  : null,
                SimMagShift         ? simController.SimMagShift          : null,
                SimMagShiftMini     ? simController.SimMagShiftMini      : null,
                SimWheelOne         ? simController.SimWheelOneDongle    : null,
            }.Where(device => device != null).ToList();
        }

        // Convenience method to get a device selection
        // based on which devices are physically connected
        public static DeviceSelection OfAllConnectedDevices(SimController simController)
        {
          // Each flag copies the IsNormallyAvailable value of the matching device. The wheel flag
          // reads the dongle. Every one of the seven device properties is dereferenced, so none
          // may be null.
          return new DeviceSelection { SimPedalsSprint      = simController.SimPedalsSprint.IsNormallyAvailable,
                                       SimHandbrakeV2       = simController.SimHandbrakeV2.IsNormallyAvailable,
                                       SimPedalsUltimate    = simController.SimPedalsUltimate.IsNormallyAvailable,
                                       SimPedalsRacecenter  = simController.SimPedalsRacecenter.IsNormallyAvailable,
                                       SimMagShift          = simController.SimMagShift.IsNormallyAvailable,
                                       SimMagShiftMini      = simController.SimMagShiftMini.IsNormallyAvailable,
                                       SimWheelOne          = simController.SimWheelOneDongle.IsNormallyAvailable };
        }

        public static DeviceSelection OfController(IProfileDevice controller)
        {
            // Each flag is true when the controller is an instance of the matching controller
            // class, derived types included. A null controller or an unrelated type gives an
            // all-false selection.
            return new DeviceSelection { SimPedalsSprint   = controller is SimPedalsSprintController,
                                         SimHandbrakeV2    = controller is SimHandbrakeV2Controller,
                                         SimPedalsUltimate = controller is SimPedalsUltimateController,
                                         SimPedalsRacecenter = controller is SimPedalsRacecenterController,
                                         SimMagShift       = controller is SimMagShiftController,
                                         SimMagShiftMini   = controller is SimMagShiftMiniController,
                                         SimWheelOne       = controller is SimWheelOneDongleController };
        }
        
public override string ToString()
{
    // Pairs each flag's name with its value and keeps only the pairs whose flag is set.
    var enabledPairs = new Dictionary<string, bool>
    {
        { "SimPedalsSprint", SimPedalsSprint },
        { "SimHandbrakeV2", SimHandbrakeV2 },
        { "SimPedalsUltimate", SimPedalsUltimate },
        { "SimPedalsRacecenter", SimPedalsRacecenter },
        { "SimMagShift", SimMagShift },
        { "SimMagShiftMini", SimMagShiftMini },
        { "SimWheelOne", SimWheelOne }
    }.Where(pair => pair.Value);

    // DefaultIfEmpty supplies a single empty string when no flag is set, because Aggregate without
    // a seed would throw on an empty sequence. Names are joined with ", ". Example: SimMagShift
    // and SimWheelOne give "SimMagShift, SimWheelOne".
    var str = enabledPairs.Select(pair => pair.Key)
                          .DefaultIfEmpty(string.Empty)
                          .Aggregate((acc, next) => acc + $", {next}");

    // Produces "[SimMagShift, SimWheelOne]" for the example above, or "[]" when nothing is
    // selected.
    return $"[{str}]";
}
    }
}
