/*
 * Test-facing view of a pedal device. It exposes the firmware version, the ADC reading of each
 * axis, the brake force and the deadzone percentages. SendCommand methods calibrate, set
 * deadzones, save, load, reset to defaults or request the firmware version and settings.
 */
namespace LibEvremex.Interface
{
    public interface IDeviceUnderTest
    {
        int FirmwareVersionMajorNumber { get; }
        int FirmwareVersionMinorNumber { get; }
        int FirmwareVersionRevisionNumber { get; }
        /// <summary>
        /// Throttle and clutch ADC values are nullable while BrakeAdcOutputValue is a plain int, so
        /// a caller must check throttle and clutch for null before using them.
        /// </summary>
        int? ThrottleAdcOutputValue { get; }
        int BrakeAdcOutputValue { get; }
        int? ClutchAdcOutputValue { get; }
        void SendCommandCalibrate();
        void SendCommandCalibrateAdc();
        void CloseConnection();
        /// <summary>
        /// The number of messages still waiting in the transmit queue.
        /// </summary>
        int AmountOfMessagesInTransmitQueue { get; }
        /// <summary>
        /// Each deadzone setter takes a plain int; the interface itself sets no range for the
        /// value.
        /// </summary>
        void SendCommandClutchDeadzoneMax(int value);
        void SendCommandBrakeDeadzoneMax(int value);
        void SendCommandThrottleDeadzoneMax(int value);
        void SendCommandClutchDeadzoneMin(int value);
        void SendCommandBrakeDeadzoneMin(int value);
        void SendCommandThrottleDeadzoneMin(int value);
        void SendCommandThrottleSave();
        void SendCommandBrakeSave();
        void SendCommandClutchSave();
        void SendCommandThrottleLoad();
        void SendCommandBrakeLoad();
        void SendCommandClutchLoad();
        void SendCommandRequestFirmwareVersion();
        void SendCommandThrottleRequestSettings();
        void SendCommandBrakeRequestSettings();
        void SendCommandClutchRequestSettings();
        void SendCommandClutchSetDefaultSettings();
        void SendCommandBrakeSetDefaultSettings();
        void SendCommandThrottleSetDefaultSettings();
        /// <summary>
        /// All the deadzone percentages here are nullable, the brake ones included, so each needs a
        /// null check; BrakeForceInKilogram is a non-nullable double.
        /// </summary>
        int? ClutchDeadZoneTopPercentage { get; }
        double BrakeForceInKilogram { get; }
        int? ThrottleDeadzoneTopPercentage { get; }
        int? ClutchDeadzoneBottomPercentage { get; }
        int? BrakeDeadzoneBottemPercentage { get; }
        int? ThrottleDeadzoneBottemPercentage { get; }
    }
}
