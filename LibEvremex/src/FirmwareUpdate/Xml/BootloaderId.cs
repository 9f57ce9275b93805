/*
 * XML element holding one bootloader id; LegacyFirmwareUpdater maps each Id to the device section
 * that lists it.
 */
using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace LibEvremex.FirmwareUpdate.Xml
{
    [Serializable]
    [XmlType(TypeName = "BootloaderId")]
    public class BootloaderId
    {
        [XmlElement(ElementName = "Id")]
        public string Id { get; set; }
    }
}
