/*
 * XML shape of one device section in a package: USB ids compared with the device's application
 * ids, product number and type, the bootloader ids it accepts and its firmware versions.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LibEvremex.FirmwareUpdate.Xml
{
    [Serializable]
    [XmlType(TypeName = "Device")]
    public class Device
    {
        public Device()
        {
            Firmware = new List<FirmwareVersion>();
        }

        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }

        [XmlElement(ElementName = "UsbVendorId")]
        public int UsbVendorId { get; set; }

        [XmlElement(ElementName = "UsbProductId")]
        public int UsbProductId { get; set; }

        /// <summary>
        /// ProductNummber and ProductType are compared with an ExtendedIdentifier's product number
        /// and type to prefer one section among several with the same USB ids.
        /// </summary>
        [XmlElement(ElementName = "ProductNummber")]
        public int ProductNummber { get; set; }

        [XmlElement(ElementName = "ProductType")]
        public int ProductType { get; set; }

        [XmlElement(ElementName = "Bootloader")]
        public List<BootloaderId> Bootloader { get; set; }

        [XmlElement(ElementName = "Firmware")]
        public List<FirmwareVersion> Firmware { get; set; }
    }
}
