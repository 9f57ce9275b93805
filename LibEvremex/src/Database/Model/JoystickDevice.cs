/*
 * Holds a device's name, vendor id, product id and identifier string, together with a list of
 * bindings that the constructor starts empty.
 */
using System.Collections.Generic;

namespace LibEvremex.Database.Model
{
    public class JoystickDevice
    {
        /// <summary>
        /// Starts as an empty list from the constructor, but as a public field callers may replace
        /// it.
        /// </summary>
        public List < JoystickBinding > Bindings;

        public JoystickDevice(string name, string vendorId, string productId, string identifiers)
        {
            Name = name;
            VendorId = vendorId;
            ProductId = productId;
            Identifiers = identifiers;
            Bindings = new List < JoystickBinding >();
        }

        public string Name { get; set; }

        public string VendorId { get; private set; }

        public string ProductId { get; private set; }

        public string Identifiers { get; private set; }
    }
}
