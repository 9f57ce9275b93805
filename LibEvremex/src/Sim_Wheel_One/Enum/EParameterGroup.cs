namespace LibEvremex.Sim_Wheel_One.Enum;

public enum EParameterGroup : byte
{
    // Dongle control parameters.
    DeviceGeneric = 0x00,   // Dongle generic parameters.
    
    // Peer management parameters.
    PeerManagement = 0x10,   // Peer management parameters.
    
    // Steer control parameters.
    SteerGeneric = 0x20,   // Steer generic parameters.
    /// <summary>
    /// Group codes put the high nibble as the area: 0x0 dongle, 0x1 peer management, 0x2 steer.
    /// </summary>
    SteerConfig = 0x21,   // Steer configuration parameters.
    
    // Steer configuration parameters.
    SteerConfigDigitalInput = 0x22,   // Steer configuration parameters of digital input.
    /// <summary>
    /// Codes 0x22 to 0x27 are contiguous config subgroups; add new subgroups after 0x27.
    /// </summary>
    SteerConfigEncoder = 0x23,   // Steer configuration parameters of encoder.
    SteerConfigShifterCalibration = 0x24,   // Steer configuration parameters of shifter calibration values.
    SteerConfigClutchCalibration = 0x25,   // Steer configuration parameters of clutch calibration values.
    SteerConfigClutch = 0x26,   // Steer configuration parameters of clutch.
    SteerConfigSpline = 0x27,   // Steer configuration parameters of the splines.
}
