/*
 * Describes a joystick by name, vendor id, product id and an identifier string, and holds its list
 * of bindings.
 */
namespace LibEvremex.Database.Model
{
    using System.Collections.Generic;

    public class JoystickDevice
    {
        public JoystickDevice(string name, string vendorId, string productId, string identifiers)
        {
            this.Name = name;
            this.VendorId = vendorId;
            this.ProductId = productId;
            this.Identifiers = identifiers;
            // Bindings starts as an empty list rather than null, so callers can add to it at once.
            this.Bindings = new List<JoystickBinding>();
        }

        public string Name { get; set; }

        /// <summary>
        /// Only the constructor sets the ids; Name is the only property that stays writable from
        /// outside.
        /// </summary>
        public string VendorId { get; private set; }

        public string ProductId { get; private set; }

        public string Identifiers { get; private set; }

        public List<JoystickBinding> Bindings;
    }
}
