/*
 * Describes one device entry in a firmware package's XML: its name, USB vendor and product ids,
 * product number and type, the bootloader ids listed for it, and its firmware versions. Each
 * property reads from the element of the same name.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SmartControl.FirmwareUpdate.Model
{
	[Serializable]
    [XmlType(TypeName = "Device")]
	public class Device
	{
		public Device()
		{
			// Starts as an empty list, so a device with no Firmware elements has zero entries
			// rather than null.
			Firmware = new List<FirmwareVersion>();
		}

		[XmlElement(ElementName = "Name")]
		public string Name { get; set; }

		[XmlElement(ElementName = "UsbVendorId")]
		public int UsbVendorId { get; set; }

		[XmlElement(ElementName = "UsbProductId")]
		public int UsbProductId { get; set; }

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
