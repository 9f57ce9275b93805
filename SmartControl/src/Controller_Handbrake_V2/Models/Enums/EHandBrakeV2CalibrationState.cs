/*
 * Names the stages of handbrake calibration, ending in Done or Aborted; the members take implicit
 * values 0 to 5 in declaration order.
 */
namespace SmartControl.Controller_Handbrake_V2.Models.Enums
{
    public enum EHandBrakeV2CalibrationState
    {
        Initialization,
        HandBrakeInRestPosition,
        DetermineMaxValueHandBrake,
        SendCalibrationValuesToControler,
        Done,
        Aborted,
    }
}
