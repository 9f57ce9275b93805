/*
 * Implements the version-2 steering-configuration protocol on top of the V1 handler. Incoming
 * steer-config and encoder reports are read from a BinaryReader. Their values go into observables,
 * events and the active profile, all of which the base class holds. Outgoing encoder settings are
 * encoded into a STEER_CONFIG_ENCODER command that always carries both the Primary and Fn layers,
 * so setting one layer rereads the other from the active profile. Incoming encoder reports
 * overwrite both layers before any change event is raised.
 */
using System;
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
        /// Sub-parameter ids read from the byte after the group in a steer-config report;
        /// ReadSteerConfigReport acts only on Apply, Guid, LedBrightness and ConfigDatabaseStatus.
        /// </summary>
        private enum EParameterId : byte
        {
            Apply                = 0x00,
            RequestAll           = 0x01,
            Guid                 = 0x03,
            LedBrightness        = 0x04,
            DeviceShutdown       = 0x05,
            ConfigDatabaseStatus = 0x06
        }

        public SteerConfigurationInterfaceV2(SimWheelOneController controller)
            : base(controller)
        {
        }

        /// <summary>
        /// Passes every argument unchanged to the base, letting the caller supply the
        /// correlation-id set, wait handle, observables and events instead of leaving them to the
        /// single-argument constructor.
        /// </summary>
        public SteerConfigurationInterfaceV2(SimWheelOneController controller,
            ICorrelationIdProvider                                 cidProvider,
            HashSet<byte>                                          unconfirmedCorrelationIds,
            EventWaitHandle                                        messagesConfirmedWaitHandle,
            ObservableValue<ESteerConfigDbStatus>                  steerConfigDbStatus,
            ObservableValue<LedBrightness>                         ledBrightness,
            ObservableValue<Guid>                                  guid,
            EventWrapper                                           settingsApplied,
            EventWrapper<EClutchId, ClutchCalibration>             clutchCalibrationReceived,
            EventWrapper<EShifterId, ShifterCalibration>           shifterCalibrationReceived,
            EventWrapper<EClutchId, bool>                          clutchRawDataPublishingChanged,
            EventWrapper<EShifterId, bool>                         shifterRawDataPublishingChanged) : base(controller,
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
        }

        /// <summary>
        /// The reader must be positioned on the sub-parameter byte; any id without a case, such as
        /// RequestAll or DeviceShutdown, consumes only that byte and changes nothing.
        /// </summary>
        protected override void ReadSteerConfigReport(in BinaryReader reader)
        {
            var psp = (EParameterId) reader.ReadByte();
            
            switch (psp)
            {
                case EParameterId.Apply:
                    SettingsApplied.Raise();
                    break;

                case EParameterId.Guid:
                    ReadGuidReport(in reader);
                    break;

                case EParameterId.LedBrightness:
                    ReadLedBrightnessReport(in reader);
                    break;

                case EParameterId.ConfigDatabaseStatus:
                    // The status is the single byte following the sub-parameter id, cast directly
                    // to ESteerConfigDbStatus.
                    SteerConfigDbStatus.Update(
                        (ESteerConfigDbStatus) reader.ReadByte()
                    );
                    break;
            }
        }


        /// <summary>
        /// The V2 message holds both layers at once; HandleCorrelationId is given the parsed
        /// message before the profile is modified.
        /// </summary>
        protected override void ReadEncoderConfigurationReport(in BinaryReader reader)
        {
            var parsed     = EncoderConfigurationMessageV2.Deserialize(reader);
            var encoderId  = (EEncoderId) parsed.ParameterId;
            
            HandleCorrelationId(parsed);

            // The message's parameter id is the encoder id; each layer's RotaryEncoder is fetched
            // from the active profile and updated in place, with raw device-type bytes cast to
            // EInputDeviceType.
            var primary = Controller.ActiveProfile.GetRotaryEncoder(encoderId, ELayer.Primary);
            primary.Update(
                parsed.PrimaryLayer.Active,
                parsed.PrimaryLayer.RateLimitEnabled,
                parsed.PrimaryLayer.PulseDuration,
                (EInputDeviceType) parsed.PrimaryLayer.IncrementInputDeviceType,
                parsed.PrimaryLayer.IncrementInputDeviceValue,
                (EInputDeviceType) parsed.PrimaryLayer.DecrementInputDeviceType,
                parsed.PrimaryLayer.DecrementInputDeviceValue
            );

            // Both layers are written before either change event fires, so a handler reacting to
            // the Primary event already sees the new Fn values.
            var fn = Controller.ActiveProfile.GetRotaryEncoder(encoderId, ELayer.Fn);
            fn.Update(
                parsed.FnLayer.Active,
                parsed.FnLayer.RateLimitEnabled,
                parsed.FnLayer.PulseDuration,
                (EInputDeviceType) parsed.FnLayer.IncrementInputDeviceType,
                parsed.FnLayer.IncrementInputDeviceValue,
                (EInputDeviceType) parsed.FnLayer.DecrementInputDeviceType,
                parsed.FnLayer.DecrementInputDeviceValue
            );

            // notify subscribers
            Controller.ActiveProfile.RaiseEncoderChangedEvent(ELayer.Primary, encoderId);
            Controller.ActiveProfile.RaiseEncoderChangedEvent(ELayer.Fn, encoderId);
        }

        /// <summary>
        /// Only one layer is supplied, but the command needs both, so the other layer is taken from
        /// the active profile by the same encoder id and resent with its current values.
        /// </summary>
        public override ISteerConfigurationInterface SetEncoderConfiguration(RotaryEncoder encoder, ELayer layer)
        {
            RotaryEncoder primary, fn;

            if (layer == ELayer.Primary)
            {
                primary = encoder;
                fn      = Controller.ActiveProfile.GetRotaryEncoder(encoder.EncoderId, ELayer.Fn);
            }
            else
            {
                primary = Controller.ActiveProfile.GetRotaryEncoder(encoder.EncoderId, ELayer.Primary);
                fn      = encoder;
            }

            SendCommand(EParameterGroup.STEER_CONFIG_ENCODER, (byte) encoder.EncoderId, report =>
            {
                // The first word packs bit 0 Active, bit 1 RateLimitEnabled and PulseDuration from
                // bit 2 up; e.g. PulseDuration 10, Active true, rate limit off gives (10<<2)|1 =
                // 41. Bits shifted past 15 are lost by the ushort cast.
                report.Write((ushort) ((primary.PulseDuration << 2)
                                    | (primary.Active ? 1 : 0) | ((primary.RateLimitEnabled ? 1 : 0) << 1)));

                // Each direction is a device-type byte followed by its value, written with the
                // BinaryWriter overload matching the value's declared type.
                report.Write((byte) primary.IncrementInputDeviceType);
                report.Write(primary.IncrementInputDeviceValue);

                report.Write((byte) primary.DecrementInputDeviceType);
                report.Write(primary.DecrementInputDeviceValue);

                // The Fn layer follows the primary block in exactly the same layout.
                report.Write((ushort) ((fn.PulseDuration << 2) | (fn.Active ? 1 : 0)
                                    | ((fn.RateLimitEnabled ? 1 : 0) << 1)));

                report.Write((byte) fn.IncrementInputDeviceType);
                report.Write(fn.IncrementInputDeviceValue);

                report.Write((byte) fn.DecrementInputDeviceType);
                report.Write(fn.DecrementInputDeviceValue);
            });

            return this;
        }

        /// <summary>
        /// Same wire layout as the single-layer overload, but both layers come from the caller; the
        /// encoder id is taken from primary and fn.EncoderId is never read.
        /// </summary>
        public override ISteerConfigurationInterface SetEncoderConfiguration(RotaryEncoder primary, RotaryEncoder fn)
        {
            SendCommand(EParameterGroup.STEER_CONFIG_ENCODER, (byte) primary.EncoderId, report =>
            {
                report.Write((ushort) ((primary.PulseDuration << 2) |
                                    (primary.Active ? 1 : 0) | ((primary.RateLimitEnabled ? 1 : 0) << 1)));

                report.Write((byte) primary.IncrementInputDeviceType);
                report.Write(primary.IncrementInputDeviceValue);

                report.Write((byte) primary.DecrementInputDeviceType);
                report.Write(primary.DecrementInputDeviceValue);

                report.Write((ushort) ((fn.PulseDuration << 2) | (fn.Active ? 1 : 0)
                                    | ((fn.RateLimitEnabled ? 1 : 0) << 1)));

                report.Write((byte) fn.IncrementInputDeviceType);
                report.Write(fn.IncrementInputDeviceValue);

                report.Write((byte) fn.DecrementInputDeviceType);
                report.Write(fn.DecrementInputDeviceValue);
            });

            return this;
        }

        /// <summary>
        /// Returns this without sending anything, so chained calls continue.
        /// </summary>
        public override ISteerConfigurationInterface SetRawClutchOutput(EClutchId clutchId, bool enabled)
        {
            return this;
        }

        public override ISteerConfigurationInterface SetRawShifterOutput(EShifterId shifterId, bool enabled)
        {
            Console.WriteLine("Crie");
            return this;
        }
    }
}
