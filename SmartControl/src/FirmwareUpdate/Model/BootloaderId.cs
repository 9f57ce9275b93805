/*
 * XML-mapped holder for one bootloader identifier listed under a package device.
 */
using System;
using System.Xml.Serialization;

namespace SmartControl.FirmwareUpdate.Model
{
	[Serializable]
    [XmlType(TypeName = "BootloaderId")]
	public class BootloaderId
	{

		[XmlElement(ElementName = "Id")]
		public string Id { get; set; }
	}
}
