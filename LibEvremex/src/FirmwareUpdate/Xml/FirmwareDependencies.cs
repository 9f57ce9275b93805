/*
 * Holds the two dependency version elements of one firmware version; FirmwareVersion creates an
 * empty instance, so Dependencies is non-null even when the XML omits it.
 */
using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace LibEvremex.FirmwareUpdate.Xml
{
    [Serializable]
    [XmlType(TypeName = "FirmwareDependencies")]
    public class FirmwareDependencies
    {
        [XmlElement(ElementName = "SmartControl")]
        public FirmwareDependencieSmartControl SmartControl { get; set; }

        [XmlElement(ElementName = "SmartControlLive")]
        public FirmwareDependencieSmartControlLive SmartControlLive { get; set; }
    }
}
