/*
 * One firmware release in a device section: version numbers that decide which release is newest,
 * the package entry holding the binary, its expected SHA-512 hash, release date parts, notes and
 * dependencies.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace LibEvremex.FirmwareUpdate.Xml
{
    [Serializable]
    [XmlType(TypeName = "FirmwareVersion")]
    public class FirmwareVersion
    {
        public FirmwareVersion()
        {
            ReleaseNote = new List<string>();
            Dependencies = new FirmwareDependencies();
        }

        /// <summary>
        /// Major, minor and revision are compared in that order by GetLatestFirmwareVersion;
        /// elements missing from the XML read as 0.
        /// </summary>
        [XmlElement(ElementName = "MajorVersionNumber")]
        public int MajorVersionNumber { get; set; }

        [XmlElement(ElementName = "MinorVersionNumber")]
        public int MinorVersionNumber { get; set; }

        [XmlElement(ElementName = "RevisionVersionNumber")]
        public int RevisionVersionNumber { get; set; }

        /// <summary>
        /// Entry path inside the package zip, passed unchanged to the extractor and reduced to its
        /// file name when written to a temporary file.
        /// </summary>
        [XmlElement(ElementName = "FileName")]
        public string FileName { get; set; }

        [XmlElement(ElementName = "ReleaseDateDay")]
        public int ReleaseDateDay { get; set; }

        [XmlElement(ElementName = "ReleaseDateMonth")]
        public int ReleaseDateMonth { get; set; }

        [XmlElement(ElementName = "ReleaseDateYear")]
        public int ReleaseDateYear { get; set; }

        [XmlElement(ElementName = "ReleaseNote")]
        public List<string> ReleaseNote { get; set; }

        /// <summary>
        /// Compared case-sensitively with the upper-case hex from ComputeSha512Hash, so it matches
        /// only as 128 upper-case hex digits.
        /// </summary>
        [XmlElement(ElementName = "Sha512Hash")]
        public string Sha512Hash { get; set; }

        [XmlElement(ElementName = "Dependencies")]
        public FirmwareDependencies Dependencies { get; set; }

        /// <summary>
        /// The fourth part is fixed at 0, e.g. 2.5.13 becomes (2, 5, 13, 0).
        /// </summary>
        public Model.Version GetVersion()
        {
            return new Model.Version(MajorVersionNumber, MinorVersionNumber, RevisionVersionNumber, 0);
        }
    }
}
