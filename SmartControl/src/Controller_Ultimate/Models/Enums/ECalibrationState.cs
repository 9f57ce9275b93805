/*
 * Pedal calibration stages in the same order as the Racecenter enum: an axis-detect step and a
 * max-value step per pedal, then sending the values, then Done or Aborted.
 */
namespace SmartControl.Controller_Ultimate.Models.Enums
{
    public enum ECalibrationState
    {
        SelectPedalsToCalibrate,
        Initialization,
        PedalsInRestPosition,
        DetectThrottleAxis,
        DetermineMaxValueThrottle,
        DetectBrakeAxis,
        DetermineMaxValueBrake,
        DetectClutchAxis,
        DetermineMaxValueClutch,
        SendCalibrationValuesToPedalController,
        Done,
        Aborted,
    }
}
