/*
 * An XML-serializable settings tree: a version number with a description, and a Profiles wrapper
 * whose list is written as repeated Profile elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SmartControlLive
{
    [System.Serializable]
    [XmlType(TypeName = "Configuration")]
    public class Configuration
    {
        public int Minor;
        /// <summary>
        /// Major starts at 1 and Minor and Patch at 0, so a new instance reads as version 1.0.0.
        /// </summary>
        public int Major = 1;
        public int Patch;
        public string Description;
        [XmlElement(ElementName = "Profiles")]
        public Profiles Profiles;
        public Configuration()
        {
            // The constructors create empty containers, so a new object, or one read from XML
            // without these elements, has no null Profiles or list.
            Profiles = new Profiles();
        }
    }
    public class Profiles
    {
        [XmlElement(ElementName = "Profile")]
        public List<Profile> Profile;
        public Profiles()
        {
            Profile = new List<Profile>();
        }
    }
    public class Profile
    {
        public string Name { get; set; }

        public int KeyBinding { get; set; }

        public string Path { get; set; }

        public string AudioPath { get; set; }
    }
}
