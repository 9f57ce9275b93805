/*
 * Declares the contracts a client uses to talk to a steering wheel through a dongle: one to read
 * and write wheel configuration, one for battery, device information and output switches, and one
 * to drive the wheel LEDs. Each extends IDongleInterface and IDisposable. Request methods return
 * nothing, and most have a matching observable value or event named after what they ask for. Set
 * methods return their own interface type, so several settings can be chained in one expression.
 */
using System;
using LibEvremex.Framework;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.Models;
using LibEvremex.Sim_Wheel_One.Protocol.Models;

namespace LibEvremex.Sim_Wheel_One.Protocol
{
    /// <summary>
    /// ObservableValue members expose single current values, while the EventWrapper members raise
    /// notifications keyed by a clutch or shifter id.
    /// </summary>
    public interface ISteerConfigurationInterface : IDongleInterface, IDisposable
    {
        ObservableValue<ESteerConfigDbStatus> SteerConfigDbStatus { get; }
        ObservableValue<LedBrightness> LedBrightness { get; }
        ObservableValue<Guid> Guid { get; }
        EventWrapper SettingsApplied { get; }
        EventWrapper<EClutchId, ClutchCalibration> ClutchCalibrationReceived { get; }
        EventWrapper<EShifterId, ShifterCalibration> ShifterCalibrationReceived { get; }
        EventWrapper<EClutchId, bool> ClutchRawDataPublishingChanged { get; }
        EventWrapper<EShifterId, bool> ShifterRawDataPublishingChanged { get; }

        void Apply();
        void RequestAll();
        void RequestConfigDatabaseStatus();
        void DisposePendingMessageConfirmations();
        void ShutdownToShippingMode();

        /// <summary>
        /// The timeout bounds how long a caller waits for the wheel to confirm outstanding
        /// messages; DisposePendingMessageConfirmations drops those pending confirmations instead.
        /// </summary>
        void AwaitMessageConfirmation(TimeSpan timeout);
        void RequestGuid();
        ISteerConfigurationInterface SetGuid(Guid guid);

        /// <summary>
        /// This method requests the LED brightness configuration from the SteerDongle.
        /// </summary>
        void RequestLedBrightness();

        /// <summary>
        /// This method sets the LED brightness configuration for the SteerDongle.
        /// </summary>
        ISteerConfigurationInterface SetLedBrightness(LedBrightness ledBrightness);

        /// <summary>
        /// Digital inputs are requested per input id and per layer, whereas encoders and clutches
        /// are requested by id alone but written per layer.
        /// </summary>
        void RequestDigitalInputConfiguration(EDigitalInputId inputId, ELayer layer);

        ISteerConfigurationInterface SetDigitalInputConfiguration(DigitalInput input,
            ELayer layer);

        void RequestEncoderConfiguration(EEncoderId encoderId);

        ISteerConfigurationInterface SetEncoderConfiguration(RotaryEncoder encoder, ELayer layer);
        /// <summary>
        /// This overload writes both layers in one call, taking the primary and the fn variant of
        /// the same encoder.
        /// </summary>
        ISteerConfigurationInterface SetEncoderConfiguration(RotaryEncoder primary, RotaryEncoder fn);

        void RequestClutchConfiguration(EClutchId clutchId);

        ISteerConfigurationInterface SetClutchConfiguration(Clutch clutch, ELayer layer);
        ISteerConfigurationInterface SetClutchConfiguration(Clutch primary, Clutch fn);
        /// <summary>
        /// The matching notification is ClutchRawDataPublishingChanged, which carries a clutch id
        /// and an enabled flag.
        /// </summary>
        ISteerConfigurationInterface SetRawClutchOutput(EClutchId clutchId, bool enabled);

        /// <summary>
        /// A spline is addressed by clutch, layer and segment index, so reading a whole curve takes
        /// one request per segment.
        /// </summary>
        void RequestSplineConfiguration(EClutchId clutchId, ELayer layer,
            ESplineSegmentIndex segmentIndex);

        /// <summary>
        /// Unlike the request, no segment index is passed here; only the ClutchSpline.Segment value
        /// is given.
        /// </summary>
        ISteerConfigurationInterface SetSplineConfiguration(EClutchId clutchId, ELayer layer,
            ClutchSpline.Segment segment);

        void RequestShifterCalibration(EShifterId shifterId);

        /// <summary>
        /// ShifterCalibrationReceived carries a shifter id with a ShifterCalibration, the same pair
        /// this method takes.
        /// </summary>
        ISteerConfigurationInterface SetShifterCalibration(EShifterId shifterId,
            ShifterCalibration calibration);
        
        ISteerConfigurationInterface SetRawShifterOutput(EShifterId shifterId, bool enabled);
 
        void RequestClutchCalibration(EClutchId clutchId);

        ISteerConfigurationInterface SetClutchCalibration(EClutchId clutchId,
            ClutchCalibration calibration);
    }

    /// <summary>
    /// Outputs are set through a disabled flag, so passing true turns the primary or secondary
    /// outputs off; PrimaryOutputsDisabled and SecondaryOutputsDisabled hold the same sense.
    /// </summary>
    public interface ISteerGenericInterface : IDongleInterface, IDisposable
    {
        ObservableValue<BatteryInfo> BatteryInfo { get; }
        ObservableValue<DeviceInformationMessage> DeviceInformation { get; }
        ObservableValue<bool> PrimaryOutputsDisabled { get; }
        ObservableValue<bool> SecondaryOutputsDisabled { get; }

        /// <summary>
        /// Read current battery capacity and status.
        /// </summary>
        void RequestBatteryInfo();

        void RequestDeviceInformation();

        /// <summary>
        /// Request the current primary & secondary outputs enabled state.
        /// </summary>
        void RequestPrimarySecondaryOutputsEnabled();

        /// <summary>
        /// Enable/disable the primary outputs.
        /// </summary>
        ISteerGenericInterface SetPrimaryOutputsDisabled(bool disablePrimaryOutput);

        /// <summary>
        /// Enable/disable the secondary outputs.
        /// </summary>
        ISteerGenericInterface SetSecondaryOutputsDisabled(bool disableSecondaryOutput);
    }


    /// <summary>
    /// Every SetLeds argument has a default, so a call with none sets brightness 0 and all seven
    /// RPM LEDs and both status LEDs to Off.
    /// </summary>
    public interface ITelemetryInterface : IDongleInterface, IDisposable
    {
        /// <summary>
        /// Sets the brightness and colors of the LEDs of the wheel.
        /// </summary>
        void SetLeds(byte brightness = 0,
            ELedColor rpm1 = ELedColor.Off, ELedColor rpm2 = ELedColor.Off,
            ELedColor rpm3 = ELedColor.Off, ELedColor rpm4 = ELedColor.Off,
            ELedColor rpm5 = ELedColor.Off, ELedColor rpm6 = ELedColor.Off,
            ELedColor rpm7 = ELedColor.Off,
            ELedColor statusLeft = ELedColor.Off, ELedColor statusRight = ELedColor.Off);
    }
}
