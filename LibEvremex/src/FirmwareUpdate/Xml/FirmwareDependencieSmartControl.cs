/*
 * Major, minor and revision numbers read from the SmartControl element inside a firmware version's
 * Dependencies; any number absent from the XML stays 0.
 */
using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace LibEvremex.FirmwareUpdate.Xml
{
    [Serializable]
    [XmlType(TypeName = "FirmwareDependencieSmartControl")]
    public class FirmwareDependencieSmartControl
    {
        [XmlElement(ElementName = "MajorVersionNumber")]
        public int MajorVersionNumber { get; set; }

        [XmlElement(ElementName = "MinorVersionNumber")]
        public int MinorVersionNumber { get; set; }

        [XmlElement(ElementName = "RevisionVersionNumber")]
        public int RevisionVersionNumber { get; set; }
    }
}
