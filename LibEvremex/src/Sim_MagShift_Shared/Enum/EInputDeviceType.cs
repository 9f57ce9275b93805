/*
 * Input device types stored as bytes, serialized to XML under the namespace given in the
 * attribute.
 */
using System.Xml.Serialization;

namespace LibEvremex.Sim_MagShift_Shared.Enum
{
    [XmlType(Namespace = "http://schemas.evremex.com/magshift")]
    public enum EInputDeviceType: byte
    {
        Gamepad,
        Keyboard,
        ConsumerMedia
    }
}
