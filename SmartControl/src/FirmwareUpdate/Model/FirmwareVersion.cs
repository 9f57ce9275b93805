/*
 * An XML-serializable description of one firmware build in a package. FirmwareUpdater sorts these
 * builds by the three version numbers to pick the newest. It then loads the FileName binary and
 * checks it against Sha512Hash. InfoViewModel formats the version, release date and notes for
 * display.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SmartControl.FirmwareUpdate.Model
{
    [XmlType(TypeName = "FirmwareVersion")]
    [Serializable]
    public class FirmwareVersion
    {
        /// <summary>
        /// Creating the collections here means an entry with no ReleaseNote or Dependencies
        /// elements still has non-null values.
        /// </summary>
        public FirmwareVersion()
        {
            ReleaseNote = new List<string>();
            Dependencies = new FirmwareDependencies();
        }

        [XmlElement(ElementName = "MajorVersionNumber")]
        public int MajorVersionNumber { get; set; }

        [XmlElement(ElementName = "MinorVersionNumber")]
        public int MinorVersionNumber { get; set; }

        [XmlElement(ElementName = "RevisionVersionNumber")]
        public int RevisionVersionNumber { get; set; }

        /// <summary>
        /// This name is looked up inside the package to read the binary.
        /// </summary>
        [XmlElement(ElementName = "FileName")]
        public String FileName { get; set; }

        [XmlElement(ElementName = "ReleaseDateDay")]
        public int ReleaseDateDay { get; set; }

        [XmlElement(ElementName = "ReleaseDateMonth")]
        public int ReleaseDateMonth { get; set; }

        [XmlElement(ElementName = "ReleaseDateYear")]
        public int ReleaseDateYear { get; set; }

        /// <summary>
        /// Each ReleaseNote element becomes one list item. InfoViewModel shows each item as a
        /// separate line.
        /// </summary>
        [XmlElement(ElementName = "ReleaseNote")]
        public List<string> ReleaseNote { get; set; }

        /// <summary>
        /// Compared ordinally against an uppercase hex digest, so only uppercase hex without
        /// separators matches.
        /// </summary>
        [XmlElement(ElementName = "Sha512Hash")]
        public string Sha512Hash { get; set; }

        [XmlElement(ElementName = "Dependencies")]
        public FirmwareDependencies Dependencies { get; set; }
    }
}
