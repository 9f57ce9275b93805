/*
 * XML-mapped version triples of major, minor and revision, given for SmartControl and
 * SmartControlLive under one FirmwareDependencies element. The two triples are held in separate
 * classes with identical fields, so each serializes under its own XML type name.
 */
using System;
using System.Xml.Serialization;

namespace SmartControl.FirmwareUpdate.Model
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

    /// <summary>
    /// Version of SmartControl named in the dependencies; each part is an int read from its own
    /// element.
    /// </summary>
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

    /// <summary>
    /// Same three-part layout as the SmartControl class, kept separate for the SmartControlLive
    /// element.
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "FirmwareDependencieSmartControlLive")]
    public class FirmwareDependencieSmartControlLive
    {
        [XmlElement(ElementName = "MajorVersionNumber")]
        public int MajorVersionNumber { get; set; }

        [XmlElement(ElementName = "MinorVersionNumber")]
        public int MinorVersionNumber { get; set; }

        [XmlElement(ElementName = "RevisionVersionNumber")]
        public int RevisionVersionNumber { get; set; }
    }
}
