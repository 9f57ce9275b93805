/*
 * Data holder for an input device's identity, with vendor and product IDs kept as decimal strings.
 */
namespace SmartControlLive.Model
{
    public class InputDevice
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string VendorId { get; set; }
        public string ProductId { get; set; }
        public string DeviceId { get; set; }
    }
}
