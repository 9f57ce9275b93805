/*
 * An empty model type used as the value held by DeviceInfoGroup's DeviceStatus observable.
 */
namespace LibEvremex.Sim_DisplayDash.Protocol.Models
{
    public class DeviceStatus
    {
    }
}
