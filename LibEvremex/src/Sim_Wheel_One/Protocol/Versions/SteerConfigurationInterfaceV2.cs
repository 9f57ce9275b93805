/*
 * Implements the second version of the steering configuration protocol on top of the V1 interface.
 * Incoming steer-config reports are dispatched on a parameter byte. Encoder configuration is read
 * through EncoderConfigurationMessageV2 and written with a packed 16-bit word that combines the
 * pulse duration and two flags. Outgoing encoder commands always carry both the primary and the Fn
 * layer, so changing one layer takes the other from the active profile. Incoming encoder reports
 * update both layers in the active profile before any change event is raised. Raw clutch and
 * shifter output switching is a no-op in this version.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using LibEvremex.Framework;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.Models;
using LibEvremex.Sim_Wheel_One.Protocol.Common;
using LibEvremex.Sim_Wheel_One.Protocol.Models;

namespace LibEvremex.Sim_Wheel_One.Protocol.Versions
{
    public class SteerConfigurationInterfaceV2 : SteerConfigurationInterfaceV1
    {
        /// <summary>
        /// These are the parameter ids this class uses for its own dispatch and requests. No value
        /// 2 is defined, so a report with that byte falls through the switch and is ignored.
        /// </summary>
        private enum EParameterId : byte
        {
            Apply = 0,
            RequestAll = 1,
            Guid = 3,
            LedBrightness = 4,
            DeviceShutdown = 5,
            ConfigDatabaseStatus = 6
        }

        public SteerConfigurationInterfaceV2(
            SimWheelOneDongleController dongleController
        ) : base(
            dongleController
        )
        {
        }

        /// <summary>
        /// The second constructor takes existing correlation-id state, a wait handle, observables
        /// and events, and forwards them all to V1 unchanged.
        /// </summary>
        public SteerConfigurationInterfaceV2(
            SimWheelOneDongleController dongleController,
            ICorrelationIdProvider cidProvider,
            HashSet<byte> unconfirmedCorrelationIds,
            EventWaitHandle messagesConfirmedWaitHandle,
            ObservableValue<ESteerConfigDbStatus> steerConfigDbStatus,
            ObservableValue<LedBrightness> ledBrightness,
            ObservableValue<System.Guid> guid,
            EventWrapper settingsApplied,
            EventWrapper<EClutchId, ClutchCalibration> clutchCalibrationReceived,
            EventWrapper<EShifterId, ShifterCalibration> shifterCalibrationReceived,
            EventWrapper<EClutchId, bool> clutchRawDataPublishingChanged,
            EventWrapper<EShifterId, bool> shifterRawDataPublishingChanged)
            : base(
                dongleController,
                cidProvider,
                unconfirmedCorrelationIds,
                messagesConfirmedWaitHandle,
                steerConfigDbStatus,
                ledBrightness,
                guid,
                settingsApplied,
                clutchCalibrationReceived,
                shifterCalibrationReceived,
                clutchRawDataPublishingChanged,
                shifterRawDataPublishingChanged)
        {
        }

        public override void Init()
        {
            // Do nothing
        }

        /// <summary>
        /// The next unread byte must be the parameter id. Ids not handled by the switch, including
        /// 2, are dropped without reading the rest of the report.
        /// </summary>
        protected override void ReadSteerConfigReport(in BinaryReader reader)
        {
            switch ((EParameterId) reader.ReadByte())
            {
                case EParameterId.Guid:
                    ReadGuidReport(in reader);
                    return;
                case EParameterId.Apply:
                    // An Apply report has no payload, so the event is raised without further
                    // reads.
                    SettingsApplied.Raise();
                    return;
                case EParameterId.LedBrightness:
                    ReadLedBrightnessReport(in reader);
                    return;
                // Both of these ids are consumed with no action and no payload read.
                case EParameterId.DeviceShutdown:
                case EParameterId.RequestAll:
                    return;
                case EParameterId.ConfigDatabaseStatus:
                    ReadConfigDatabaseStatusReport(in reader);
                    return;
            }
        }

        /// <summary>
        /// Asks the device for its configuration database status. The answer comes back through
        /// ReadSteerConfigReport as ConfigDatabaseStatus and updates SteerConfigDbStatus.
        /// </summary>
        public override void RequestConfigDatabaseStatus()
        {
            DongleController.SendReport(ReportHelpers.CreateRequest(
                (byte) 33,
                (byte) EParameterId.ConfigDatabaseStatus));
        }

        private void ReadConfigDatabaseStatusReport(in BinaryReader reader)
        {
            // The byte is cast to the enum without a range check, so an unknown status value
            // reaches observers unchanged.
            var status = (ESteerConfigDbStatus) reader.ReadByte();
            SteerConfigDbStatus.Update(in status);
        }

        /// <summary>
        /// Decodes an encoder report and copies both layers into the active profile's matching
        /// encoders.
        /// </summary>
        protected override void ReadEncoderConfigurationReport(in BinaryReader reader)
        {
            var config = EncoderConfigurationMessageV2.Deserialize(in reader);
            // The correlation id is handled before the profile is touched.
            HandleCorrelationId(config);

            // The message's ParameterId is the encoder id, used to find the matching profile
            // entries for both layers.
            var encoderId = (EEncoderId) config.ParameterId;

            DongleController.ActiveProfile
                            .GetRotaryEncoder(in encoderId, ELayer.Primary)
                            .Update(
                                in config.PrimaryLayer.Active,
                                in config.PrimaryLayer.RateLimitEnabled,
                                in config.PrimaryLayer.PulseDuration,
                                (EInputDeviceType) config.PrimaryLayer.IncrementInputDeviceType,
                                in config.PrimaryLayer.IncrementInputDeviceValue,
                                (EInputDeviceType) config.PrimaryLayer.DecrementInputDeviceType,
                                in config.PrimaryLayer.DecrementInputDeviceValue
                            );

            DongleController.ActiveProfile
                            .GetRotaryEncoder(in encoderId, ELayer.Fn)
                            .Update(
                                in config.FnLayer.Active,
                                in config.FnLayer.RateLimitEnabled,
                                in config.FnLayer.PulseDuration,
                                (EInputDeviceType) config.FnLayer.IncrementInputDeviceType,
                                in config.FnLayer.IncrementInputDeviceValue,
                                (EInputDeviceType) config.FnLayer.DecrementInputDeviceType,
                                in config.FnLayer.DecrementInputDeviceValue
                            );

            // Both change events are raised only after both layers are updated, so a handler for
            // either layer sees both in their new state.
            DongleController.ActiveProfile.RaiseEncoderChangedEvent(ELayer.Primary, encoderId);
            DongleController.ActiveProfile.RaiseEncoderChangedEvent(ELayer.Fn, encoderId);
        }

        /// <summary>
        /// The encoder's layer is replaced by the given object and the other layer is taken from
        /// the active profile. Any layer value other than Primary is treated as Fn. The command
        /// always carries both layers.
        /// </summary>
        public override ISteerConfigurationInterface SetEncoderConfiguration(
            RotaryEncoder encoder,
            ELayer layer)
        {
            RotaryEncoder primary;
            RotaryEncoder fn;

            if (layer == ELayer.Primary)
            {
                primary = encoder;
                fn = DongleController.ActiveProfile.GetRotaryEncoder(encoder.EncoderId, ELayer.Fn);
            }
            else
            {
                primary = DongleController.ActiveProfile.GetRotaryEncoder(encoder.EncoderId, ELayer.Primary);
                fn = encoder;
            }

            SendCommand(
                EParameterGroup.SteerConfigEncoder,
                (byte) encoder.EncoderId,
                report =>
                {
                    // This packs bit 0 as Active, bit 1 as RateLimitEnabled, and bits 2 to 15 as
                    // PulseDuration. For example, PulseDuration 10 with Active true and rate limit
                    // off gives 10<<2 | 1 = 41 (0x0029). The ushort cast keeps only the low 14
                    // bits of PulseDuration.
                    report.Write(
                        (ushort) (primary.PulseDuration << 2 | (primary.Active
                                                                    ? 1
                                                                    : 0) | (primary.RateLimitEnabled ? 1 : 0) << 1)
                    );

                    // Each direction is written as a device-type byte followed by its value,
                    // increment before decrement. The Fn block below repeats this layout.
                    report.Write((byte) primary.IncrementInputDeviceType);
                    report.Write(primary.IncrementInputDeviceValue);
                    report.Write((byte) primary.DecrementInputDeviceType);
                    report.Write(primary.DecrementInputDeviceValue);

                    // Uses the same bit packing as the primary word above.
                    report.Write(
                        (ushort) (fn.PulseDuration << 2 | (fn.Active ? 1 : 0) | (fn.RateLimitEnabled ? 1 : 0) << 1)
                    );

                    report.Write((byte) fn.IncrementInputDeviceType);
                    report.Write(fn.IncrementInputDeviceValue);
                    report.Write((byte) fn.DecrementInputDeviceType);
                    report.Write(fn.DecrementInputDeviceValue);
                }
            );

            return this;
        }

        /// <summary>
        /// The command is addressed by primary.EncoderId only; fn's EncoderId is not checked
        /// against it. The payload layout matches the single-layer overload.
        /// </summary>
        public override ISteerConfigurationInterface SetEncoderConfiguration(
            RotaryEncoder primary,
            RotaryEncoder fn)
        {
            SendCommand(
                EParameterGroup.SteerConfigEncoder,
                (byte) primary.EncoderId,
                report =>
                {
                    report.Write(
                        (ushort) (primary.PulseDuration << 2 | (primary.Active
                                                                    ? 1
                                                                    : 0) | (primary.RateLimitEnabled ? 1 : 0) << 1)
                    );

                    report.Write((byte) primary.IncrementInputDeviceType);
                    report.Write(primary.IncrementInputDeviceValue);
                    report.Write((byte) primary.DecrementInputDeviceType);
                    report.Write(primary.DecrementInputDeviceValue);

                    report.Write(
                        (ushort) (fn.PulseDuration << 2 | (fn.Active ? 1 : 0) | (fn.RateLimitEnabled ? 1 : 0) << 1)
                    );

                    report.Write((byte) fn.IncrementInputDeviceType);
                    report.Write(fn.IncrementInputDeviceValue);
                    report.Write((byte) fn.DecrementInputDeviceType);
                    report.Write(fn.DecrementInputDeviceValue);
                }
            );

            return this;
        }

        /// <summary>
        /// No report is sent; the method only returns this so calls can still be chained.
        /// </summary>
        public override ISteerConfigurationInterface SetRawClutchOutput(EClutchId clutchId, bool enabled)
        {
            // Unsupported
            return this;
        }

        /// <summary>
        /// No report is sent; the method only returns this so calls can still be chained.
        /// </summary>
        public override ISteerConfigurationInterface SetRawShifterOutput(EShifterId shifterId, bool enabled)
        {
            // Unsupported
            return this;
        }
    }
}
