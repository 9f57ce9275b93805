using System;
using System.Xml.Serialization;
using LibEvremex.Framework;

namespace SmartControl.Models
{
    /// <summary>
    /// The public properties form the XML file format.
    /// </summary>
    [Serializable]
    [XmlType(TypeName = "Settings")]
    public class SmartControlSettings
    {
        public string DatabasePath { get; set; } = SettingsBase.DefaultDatabasePath;

        /// <summary>
        /// When true, the tab of a device is selected as soon as the device is detected.
        /// </summary>
        public bool AutomaticallyActivateConnectedDeviceTab { get; set; } = true;
    }
}
