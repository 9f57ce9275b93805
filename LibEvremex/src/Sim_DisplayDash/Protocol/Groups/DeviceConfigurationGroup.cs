/*
 * Keeps the controller it is given and defines no messages, requests or report handling.
 */
namespace LibEvremex.Sim_DisplayDash.Protocol.Groups
{
    public class DeviceConfigurationGroup
    {
        private readonly SimDisplayDashController _controller;

        public DeviceConfigurationGroup(SimDisplayDashController controller)
        {
            _controller = controller;
        }
    }
}
