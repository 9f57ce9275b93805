namespace LibEvremex.Interface
{
    /// <summary>
    /// Interface for the device under test object that was connected with GPIO to the
    /// host board.
    /// </summary>
    public interface IDeviceUnderTest
    {

        /// <summary>
        /// Major Version number of the firmware.
        /// </summary>
        int FirmwareVersionMajorNumber { get; }

        /// <summary>
        /// Minor Version number of the firmware.
        /// </summary>
        int FirmwareVersionMinorNumber { get; }

        /// <summary>
        /// Revision Version number of the firmware.
        /// </summary>
        int FirmwareVersionRevisionNumber { get; }

        /// <summary>
        /// Adc output value of the device
        /// </summary>
        int? ThrottleAdcOutputValue { get; }

        /// <summary>
        /// Adc output value of the device
        /// </summary>
        int BrakeAdcOutputValue { get; }

        /// <summary>
        /// Adc output value of the device
        /// </summary>
        int? ClutchAdcOutputValue { get; }

        /// <summary>
        /// Calibrates the sim device, so that it can stay alive and push buttons when throttle or brake
        /// are released.
        /// </summary>
        void SendCommandCalibrate();

        /// <summary>
        /// Sends command to enable the adc output values.
        /// </summary>
        void SendCommandCalibrateAdc();

        /// <summary>
        /// Closes an open connection.
        /// </summary>
        void CloseConnection();

        /// <summary>
        /// Number of commands still waiting to be sent to the device.
        /// </summary>
        int AmountOfMessagesInTransmitQueue { get; }

        #region Device specific Commands
        #region SendCommandXXXMax
        /// <summary>
        /// Each axis has its own deadzone command.
        /// </summary>
        void SendCommandClutchDeadzoneMax(int value);

        void SendCommandBrakeDeadzoneMax(int value);

        void SendCommandThrottleDeadzoneMax(int value);
        #endregion SendCommandXXXMax 

        #region SendCommandXXXMin
        void SendCommandClutchDeadzoneMin(int value);

        void SendCommandBrakeDeadzoneMin(int value);

        void SendCommandThrottleDeadzoneMin(int value);
        #endregion SendCommandXXXMin

        #region SaveSettings
        /// <summary>
        /// Save commands store the current settings on the device, and Load commands read them
        /// back.
        /// </summary>
        void SendCommandThrottleSave();

        void SendCommandBrakeSave();

        void SendCommandClutchSave();
        #endregion SaveSettings

        #region LoadSettings
        void SendCommandThrottleLoad();

        void SendCommandBrakeLoad();

        void SendCommandClutchLoad();
        #endregion LoadSettings

        /// <summary>
        /// The answer arrives through the firmware version properties.
        /// </summary>
        void SendCommandRequestFirmwareVersion();

        #region CommandRequestSettings
        void SendCommandThrottleRequestSettings();

        void SendCommandBrakeRequestSettings();

        void SendCommandClutchRequestSettings();
        #endregion CommandRequestSettings

        #region CommandSetDefaultSettings
        /// <summary>
        /// Restores the device's defaults for one axis.
        /// </summary>
        void SendCommandClutchSetDefaultSettings();

        void SendCommandBrakeSetDefaultSettings();

        void SendCommandThrottleSetDefaultSettings();
        #endregion CommandSetDefaultSettings

        /// <summary>
        /// Clutch deadzone top in percentage (0.0 -100.0).
        /// </summary>
        int? ClutchDeadZoneTopPercentage { get; }

        /// <summary>
        /// Brake force in kilogram.
        /// </summary>
        double BrakeForceInKilogram { get; }

        /// <summary>
        /// Throttle deadzone top in percentage (0.0 -100.0).
        /// </summary>
        int? ThrottleDeadzoneTopPercentage { get; }

        /// <summary>
        /// Clutch deadzone bottom in percentage (0.0 -100.0).
        /// </summary>
        int? ClutchDeadzoneBottomPercentage { get; }

        /// <summary>
        /// Brake deadzone bottom in percentage (0.0 -100.0).
        /// </summary>
        int? BrakeDeadzoneBottemPercentage { get; }

        /// <summary>
        /// Throttle deadzone bottom in percentage (0.0 -100.0).
        /// </summary>
        int? ThrottleDeadzoneBottemPercentage { get; }
        #endregion Device specific commands
    }
}
