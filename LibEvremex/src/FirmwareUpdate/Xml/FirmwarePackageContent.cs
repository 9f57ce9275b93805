/*
 * Root object deserialized from a package's Contents.xml: a package version number plus the device
 * sections that OpenFirmwarePackageFile filters by USB ids. The Device list starts empty, so a
 * package without sections yields no candidates and opening it fails.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace LibEvremex.FirmwareUpdate.Xml
{
    [Serializable]
    [XmlType(TypeName = "FirmwarePackageContent")]
    public class FirmwarePackageContent
    {
        public FirmwarePackageContent()
        {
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
