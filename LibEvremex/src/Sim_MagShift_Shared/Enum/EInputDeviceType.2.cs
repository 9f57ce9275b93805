/*
 * Byte-sized device kinds, numbered 0 to 2; XmlType gives the enum its own XML namespace.
 */
using System.Xml.Serialization;

namespace LibEvremex.Sim_MagShift_Shared.Enum;

[XmlType(Namespace = "http://schemas.evremex.com/magshift")]
public enum EInputDeviceType : byte
{
    Gamepad,
    Keyboard,
    ConsumerMedia
}
