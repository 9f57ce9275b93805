/*
 * Pedal port names; unlike the Racecenter and Ultimate enums, Throttle is 1 and Clutch is 2 here.
 */
namespace SmartControl.Controller_Sprint_Pedal.Models.Enums
{
    public enum EControllerPorts
    {
        Brake,
        Throttle,
        Clutch,
        None,
    }
}
