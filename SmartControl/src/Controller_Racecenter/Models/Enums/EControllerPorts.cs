/*
 * Names the pedal ports; here Brake is 0, Clutch is 1, Throttle is 2 and None is 3.
 */
namespace SmartControl.Controller_Racecenter.Models.Enums
{
    public enum EControllerPorts
    {
        Brake,
        Clutch,
        Throttle,
        None,
    }
}
