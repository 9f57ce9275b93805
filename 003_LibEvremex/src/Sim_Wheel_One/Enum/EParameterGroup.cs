namespace LibEvremex.Sim_Wheel_One.Enum;

public enum EParameterGroup : byte
{
    // Dongle control parameters.
    DONGLE_GENERIC                  = 0x00,   // Dongle generic parameters.
    
    // Peer management parameters.
    PEER_MANAGEMENT                 = 0x10,   // Peer management parameters.
    
    // Steer control parameters.
    STEER_GENERIC                   = 0x20,   // Steer generic parameters.
    /// <summary>
    /// Group codes put the high nibble as the area: 0x0 dongle, 0x1 peer management, 0x2 steer.
    /// </summary>
    STEER_CONFIG                    = 0x21,   // Steer configuration parameters.
    
    // Steer configuration parameters.
    STEER_CONFIG_DIGITAL_INPUT      = 0x22,   // Steer configuration parameters of digital input.
    /// <summary>
    /// Codes 0x22 to 0x27 are contiguous config subgroups; add new subgroups after 0x27.
    /// </summary>
    STEER_CONFIG_ENCODER            = 0x23,   // Steer configuration parameters of encoder.
    STEER_CONFIG_SHIFTER_CALIBRATION = 0x24,   // Steer configuration parameters of shifter calibration values.
    STEER_CONFIG_CLUTCH_CALIBRATION  = 0x25,   // Steer configuration parameters of clutch calibration values.
    STEER_CONFIG_CLUTCH             = 0x26,   // Steer configuration parameters of clutch.
    STEER_CONFIG_SPLINE             = 0x27,   // Steer configuration parameters of the splines.
}
