/*
 * Byte device kinds from 0 to 6, with None last; XmlType sets the enum's XML namespace.
 */
using System.Xml.Serialization;

namespace LibEvremex.Sim_Wheel_One.Enum;

[XmlType(Namespace = "http://schemas.evremex.com/wheelone")]
public enum EInputDeviceType : byte
{
    JoystickButton,
    JoystickHatswitch,
    Keyboard,
    Consumer,
    MouseButton,
    MouseMove,
    None
}
