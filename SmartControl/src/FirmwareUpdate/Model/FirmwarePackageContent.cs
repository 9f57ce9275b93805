/*
 * Root object that Contents.xml deserializes into: the package version as major, minor and
 * revision, plus one Device per repeated Device element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SmartControl.FirmwareUpdate.Model
{
	[Serializable]
    [XmlType(TypeName = "FirmwarePackageContent")]
	public class FirmwarePackageContent
	{
		public FirmwarePackageContent()
		{
			// Empty rather than null when the XML holds no Device elements.
			this.Device = new List<Device>();
		}

		[XmlElement(ElementName = "Major")]
		public int Major { get; set; }

        [XmlElement(ElementName = "Minor")]
		public int Minor { get; set; }

        [XmlElement(ElementName = "Revision")]
        public int Revision { get; set; }

		[XmlElement(ElementName = "Device")]
		public List<Device> Device { get; set; }
    }
}
