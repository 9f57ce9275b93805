/*
 * Pedal calibration stages; only throttle has an axis-detect step, while brake and clutch go
 * straight to their max-value steps.
 */
namespace SmartControl.Controller_Sprint_Pedal.Models.Enums
{
    public enum ECalibrationState
    {
        SelectPedalsToCalibrate,
        Initialization,
        PedalsInRestPosition,
        DetectThrottleAxis,
        DetermineMaxValueThrottle,
        DetermineMaxValueBrake,
        DetermineMaxValueClutch,
        SendCalibrationValuesToPedalController,
        Done,
        Aborted,
    }
}
