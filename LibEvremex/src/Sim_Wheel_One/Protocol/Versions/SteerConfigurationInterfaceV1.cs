/*
 * Implements the first protocol version of the steering-wheel configuration channel that runs
 * through the dongle. Setters and requests turn settings into reports sent through
 * DongleController, and ReadReport sorts each incoming report by parameter group to a reader that
 * updates the active profile or raises an event. Each outgoing message adds a correlation id to a
 * shared set under a lock, and each incoming report removes its id. The wait handle is set once
 * that set is empty, and AwaitMessageConfirmation waits on it. All shared state is passed in
 * through the constructor, so Upgrade can hand it to SteerConfigurationInterfaceV2 and keep
 * subscribers and pending confirmations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using LibEvremex.Framework;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.Models;
using LibEvremex.Sim_Wheel_One.Protocol.Common;
using LibEvremex.Sim_Wheel_One.Protocol.Models;

namespace LibEvremex.Sim_Wheel_One.Protocol.Versions
{
    /// <summary>
    /// Every dependency comes through the primary constructor, so two instances can share one
    /// correlation-id set, wait handle, observable values and event wrappers. Upgrade relies on
    /// this, and the one-argument constructor builds fresh instances for a first version.
    /// </summary>
    public class SteerConfigurationInterfaceV1(
        SimWheelOneDongleController dongleController,
        ICorrelationIdProvider cidProvider,
        HashSet<byte> unconfirmedCorrelationIds,
        EventWaitHandle messagesConfirmedWaitHandle,
        ObservableValue<ESteerConfigDbStatus> steerConfigDbStatus,
        ObservableValue<LedBrightness> ledBrightness,
        ObservableValue<Guid> guid,
        EventWrapper? settingsApplied,
        EventWrapper<EClutchId, ClutchCalibration>? clutchCalibrationReceived,
        EventWrapper<EShifterId, ShifterCalibration>? shifterCalibrationReceived,
        EventWrapper<EClutchId, bool>? clutchRawDataPublishingChanged,
        EventWrapper<EShifterId, bool>? shifterRawDataPublishingChanged)
        : ISteerConfigurationInterface, IUpgradable<SteerConfigurationInterfaceV2>
    {
        /// <summary>
        /// Used both to send reports and to reach the active profile, which the setters read and
        /// the report readers write.
        /// </summary>
        protected readonly SimWheelOneDongleController DongleController = dongleController;

        /// <summary>
        /// Supplies the correlation id stamped on each outgoing report. Its Value is a byte, so it
        /// has at most 256 distinct values.
        /// </summary>
        private readonly ICorrelationIdProvider _cidProvider = cidProvider;

        /// <summary>
        /// Signalled while no correlation id is outstanding and reset by each send. It is set and
        /// reset only while the id set's lock is held, so the two always agree.
        /// </summary>
        private readonly EventWaitHandle _messagesConfirmedWaitHandle = messagesConfirmedWaitHandle;

        /// <summary>
        /// Also serves as the lock object for itself and the wait handle. Every add, remove and
        /// clear happens inside lock on this set.
        /// </summary>
        private readonly HashSet<byte> _unconfirmedCorrelationIds = unconfirmedCorrelationIds;

        /// <summary>
        /// Local cache of shifter calibrations, filled by SetShifterCalibration and by incoming
        /// reports. It lets SetRawShifterOutput resend a whole calibration when only the raw-data
        /// flag changes.
        /// </summary>
        private readonly Dictionary<EShifterId, ShifterCalibration> _shifterCalibrations = new();

        /// <summary>
        /// Default wiring for a first-version interface. The ManualResetEvent starts signalled, so
        /// AwaitMessageConfirmation returns at once if nothing has been sent yet. The id set is
        /// created with capacity 128.
        /// </summary>
        public SteerConfigurationInterfaceV1(SimWheelOneDongleController dongleController) : this(dongleController,
            new CorrelationIdProvider(), new HashSet<byte>(128), new ManualResetEvent(true),
            new ObservableValue<ESteerConfigDbStatus>(default(ESteerConfigDbStatus)), new ObservableValue<LedBrightness>(),
            new ObservableValue<Guid>(), new EventWrapper(), new EventWrapper<EClutchId, ClutchCalibration>(),
            new EventWrapper<EShifterId, ShifterCalibration>(), new EventWrapper<EClutchId, bool>(),
            new EventWrapper<EShifterId, bool>())
        {
        }

        /// <summary>
        /// Set to Busy and then Ready on each peer connection by HandlePeerDiscoveryStatusChanged.
        /// </summary>
        public ObservableValue<ESteerConfigDbStatus> SteerConfigDbStatus { get; protected set; } = steerConfigDbStatus;

        /// <summary>
        /// Updated only from incoming LedBrightness reports, not from SetLedBrightness.
        /// </summary>
        public ObservableValue<LedBrightness> LedBrightness { get; protected set; } = ledBrightness;

        /// <summary>
        /// Updated from incoming Guid reports, which also copy the value into the active profile's
        /// ProfileId.
        /// </summary>
        public ObservableValue<Guid> Guid { get; protected set; } = guid;

        /// <summary>
        /// Raised when a SteerConfig report with parameter id Apply comes in.
        /// </summary>
        public EventWrapper? SettingsApplied { get; protected set; } = settingsApplied;

        public EventWrapper<EClutchId, ClutchCalibration>? ClutchCalibrationReceived { get; protected set; } =
            clutchCalibrationReceived;

        /// <summary>
        /// Raised for each incoming shifter calibration report, whether or not the local cache kept
        /// the value.
        /// </summary>
        public EventWrapper<EShifterId, ShifterCalibration>? ShifterCalibrationReceived { get; protected set; } =
            shifterCalibrationReceived;

        /// <summary>
        /// Raised with the PublishRawInput flag from each incoming clutch configuration report.
        /// </summary>
        public EventWrapper<EClutchId, bool>? ClutchRawDataPublishingChanged { get; protected set; } =
            clutchRawDataPublishingChanged;

        /// <summary>
        /// Raised with the PublishRawData flag from each incoming shifter calibration report.
        /// </summary>
        public EventWrapper<EShifterId, bool>? ShifterRawDataPublishingChanged { get; protected set; } =
            shifterRawDataPublishingChanged;

        /// <summary>
        /// Must be called before peer connections change the database status. Dispose and Upgrade
        /// remove the same observer.
        /// </summary>
        public virtual void Init()
        {
            DongleController.PeerManagementInterface.PeerDiscoveryStatus.Observe(HandlePeerDiscoveryStatusChanged);
        }

        public virtual void ReadReport(in BinaryReader reader)
        {
            // The correlation id byte sits at offset 3 and is read first, so every report with a
            // recognised or unrecognised group still confirms its message.
            reader.BaseStream.Position = 3;
            HandleCorrelationId(reader.ReadByte());

            // Rewinds to the group byte at offset 1. After the read, the stream stands at offset
            // 2, which is the parameter id that ReadSteerConfigReport reads next.
            reader.BaseStream.Position = 1;
            switch ((EParameterGroup)reader.ReadByte())
            {
                case EParameterGroup.SteerConfig:
                    ReadSteerConfigReport(in reader);
                    break;
                case EParameterGroup.SteerConfigDigitalInput:
                    ReadDigitalInputConfigurationReport(in reader);
                    break;
                case EParameterGroup.SteerConfigEncoder:
                    ReadEncoderConfigurationReport(in reader);
                    break;
                case EParameterGroup.SteerConfigShifterCalibration:
                    ReadShifterCalibrationReport(in reader);
                    break;
                case EParameterGroup.SteerConfigClutchCalibration:
                    ReadClutchCalibrationReport(in reader);
                    break;
                case EParameterGroup.SteerConfigClutch:
                    ReadClutchConfigurationReport(in reader);
                    break;
                case EParameterGroup.SteerConfigSpline:
                    ReadSplineConfigurationReport(in reader);
                    break;
                // These groups carry nothing this interface applies. Only their correlation id is
                // processed, and any other group value falls out of the switch the same way.
                case EParameterGroup.DeviceGeneric:
                case EParameterGroup.SteerGeneric:
                case EParameterGroup.PeerManagement:
                    break;
            }
        }

        /// <summary>
        /// Sent as a command with no payload after the 0x01 flag byte. The reply comes back as
        /// Apply and raises SettingsApplied.
        /// </summary>
        public virtual void Apply()
        {
            const EParameterGroup parameterGroup = EParameterGroup.SteerConfig;
            const byte parameterId = (byte)EParameterId.Apply;

            SendCommand(parameterGroup, parameterId);
        }

        /// <summary>
        /// Its echo is matched in ReadSteerConfigReport but does nothing beyond confirming the
        /// correlation id.
        /// </summary>
        public virtual void RequestAll()
        {
            const EParameterGroup parameterGroup = EParameterGroup.SteerConfig;
            const byte parameterId = (byte)EParameterId.RequestAll;

            SendCommand(parameterGroup, parameterId);
        }

        /// <summary>
        /// Returns when every outstanding id is confirmed or when the timeout runs out. The caller
        /// is not told which of the two happened.
        /// </summary>
        public void AwaitMessageConfirmation(TimeSpan timeout)
        {
            _messagesConfirmedWaitHandle.WaitOne(timeout);
        }

        /// <summary>
        /// Sent as a request (flag byte 0x00). The answer is handled by ReadGuidReport.
        /// </summary>
        public virtual void RequestGuid()
        {
            const EParameterGroup parameterGroup = EParameterGroup.SteerConfig;
            const byte parameterId = (byte)EParameterId.Guid;

            SendRequest(parameterGroup, parameterId);
        }

        public virtual void RequestLedBrightness()
        {
            const EParameterGroup parameterGroup = EParameterGroup.SteerConfig;
            const byte parameterId = (byte)EParameterId.LedBrightness;

            SendRequest(parameterGroup, parameterId);
        }

        /// <summary>
        /// The parameter id is a literal not listed in EParameterId. A reply with this id matches
        /// no case in ReadSteerConfigReport and only clears its correlation id.
        /// </summary>
        public virtual void ShutdownToShippingMode()
        {
            const EParameterGroup parameterGroup = EParameterGroup.SteerConfig;
            const byte parameterId = 5;

            SendCommand(parameterGroup, parameterId);
        }

        public virtual ISteerConfigurationInterface SetGuid(Guid guid)
        {
            const EParameterGroup parameterGroup = EParameterGroup.SteerConfig;
            const byte parameterId = (byte)EParameterId.Guid;

            // Writes the 16 bytes from Guid.ToByteArray. ReadGuidReport rebuilds the value with
            // new Guid on 16 bytes in the same order, so the value survives a round trip.
            SendCommand(parameterGroup, parameterId, report => { report.Write(guid.ToByteArray()); });

            return this;
        }

        public virtual ISteerConfigurationInterface SetLedBrightness(LedBrightness ledBrightness)
        {
            const EParameterGroup parameterGroup = EParameterGroup.SteerConfig;
            const byte parameterId = (byte)EParameterId.LedBrightness;

            SendCommand(parameterGroup, parameterId, report =>
            {
                // Status brightness is written before logo brightness. ReadLedBrightnessReport
                // reads the two bytes back in this order.
                report.Write(ledBrightness.StatusLedBrightness);
                report.Write(ledBrightness.LogoLedBrightness);
            });

            return this;
        }

        public virtual void RequestDigitalInputConfiguration(EDigitalInputId inputId, ELayer layer)
        {
            const EParameterGroup parameterGroup = EParameterGroup.SteerConfigDigitalInput;
            // Packs the input id into bits 0 to 5 and the layer into bits 6 and 7. For example,
            // input 5 with a layer value of 1 gives 0x05 | 0x40 = 0x45. Ids above 63 lose their
            // high bits to the mask.
            var parameterId = (byte)(((byte)inputId & 0x3F) | ((byte)layer << 6));

            SendRequest(parameterGroup, in parameterId);
        }

        public virtual ISteerConfigurationInterface SetDigitalInputConfiguration(DigitalInput input, ELayer layer)
        {
            const EParameterGroup parameterGroup = EParameterGroup.SteerConfigDigitalInput;
            var parameterId = (byte)(((byte)input.InputId & 0x3F) | ((byte)layer << 6));

            SendCommand(parameterGroup, in parameterId, report =>
            {
                report.Write((byte)input.SecondaryFunctionType);
                report.Write(input.SecondaryFunctionInterval);
                report.Write(input.InputFilterTime);
                // ReportHelpers.CombineNibbles packs edge and activation type into one byte. The
                // secondary configuration below uses the same layout.
                report.Write(ReportHelpers.CombineNibbles((byte)input.PrimaryInputConfiguration.Edge,
                    (byte)input.PrimaryInputConfiguration.ActivationType));
                report.Write(input.PrimaryInputConfiguration.PulseDuration);
                report.Write((byte)input.PrimaryInputConfiguration.InputDeviceType);
                report.Write(input.PrimaryInputConfiguration.InputDeviceValue);
                report.Write(ReportHelpers.CombineNibbles((byte)input.SecondaryInputConfiguration.Edge,
                    (byte)input.SecondaryInputConfiguration.ActivationType));
                report.Write(input.SecondaryInputConfiguration.PulseDuration);
                report.Write((byte)input.SecondaryInputConfiguration.InputDeviceType);
                report.Write(input.SecondaryInputConfiguration.InputDeviceValue);
            });

            return this;
        }

        public virtual void RequestEncoderConfiguration(EEncoderId encoderId)
        {
            const EParameterGroup parameterGroup = EParameterGroup.SteerConfigEncoder;
            // The encoder id is the whole parameter id, with no layer bits, because one message
            // carries both layers.
            var parameterId = (byte)encoderId;

            SendRequest(parameterGroup, in parameterId);
        }

        public virtual ISteerConfigurationInterface SetEncoderConfiguration(RotaryEncoder encoder, ELayer layer)
        {
            RotaryEncoder primary;
            RotaryEncoder fn;

            // The wire message always holds both layers. The layer not being set is copied from
            // the active profile, so it is resent unchanged.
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

            const EParameterGroup parameterGroup = EParameterGroup.SteerConfigEncoder;
            var parameterId = (byte)encoder.EncoderId;

            SendCommand(parameterGroup, in parameterId, report =>
            {
                // Bit 0 is Active, bit 1 is RateLimitEnabled, and PulseDuration is shifted up two
                // bits. For example, a duration of 50 that is active with no rate limit gives (50
                // << 2) | 1 = 201. Only the low 14 bits of the duration survive the ushort cast.
                report.Write((ushort)((primary.PulseDuration << 2) | (primary.Active ? 0x01 : 0x00) |
                                      ((primary.RateLimitEnabled ? 0x01 : 0x00) << 1)));
                // Decrement comes before increment here. EncoderConfigurationMessageV1 is expected
                // to use the same order when it is read back.
                report.Write((byte)primary.DecrementInputDeviceType);
                report.Write(primary.DecrementInputDeviceValue);
                report.Write((byte)primary.IncrementInputDeviceType);
                report.Write(primary.IncrementInputDeviceValue);
                report.Write((ushort)((fn.PulseDuration << 2) | (fn.Active ? 0x01 : 0x00) |
                                      ((fn.RateLimitEnabled ? 0x01 : 0x00) << 1)));
                report.Write((byte)fn.DecrementInputDeviceType);
                report.Write(fn.DecrementInputDeviceValue);
                report.Write((byte)fn.IncrementInputDeviceType);
                report.Write(fn.IncrementInputDeviceValue);
            });

            return this;
        }

        /// <summary>
        /// Sends both layers as given, taking the parameter id from primary only. The layout
        /// matches the single-layer overload above.
        /// </summary>
        public virtual ISteerConfigurationInterface SetEncoderConfiguration(RotaryEncoder primary, RotaryEncoder fn)
        {
            const EParameterGroup parameterGroup = EParameterGroup.SteerConfigEncoder;
            var parameterId = (byte)primary.EncoderId;

            SendCommand(parameterGroup, in parameterId, report =>
            {
                report.Write((ushort)((primary.PulseDuration << 2) | (primary.Active ? 0x01 : 0x00) |
                                      ((primary.RateLimitEnabled ? 0x01 : 0x00) << 1)));
                report.Write((byte)primary.DecrementInputDeviceType);
                report.Write(primary.DecrementInputDeviceValue);
                report.Write((byte)primary.IncrementInputDeviceType);
                report.Write(primary.IncrementInputDeviceValue);
                report.Write((ushort)((fn.PulseDuration << 2) | (fn.Active ? 0x01 : 0x00) |
                                      ((fn.RateLimitEnabled ? 0x01 : 0x00) << 1)));
                report.Write((byte)fn.DecrementInputDeviceType);
                report.Write(fn.DecrementInputDeviceValue);
                report.Write((byte)fn.IncrementInputDeviceType);
                report.Write(fn.IncrementInputDeviceValue);
            });

            return this;
        }

        public virtual void RequestClutchConfiguration(EClutchId clutchId)
        {
            const EParameterGroup parameterGroup = EParameterGroup.SteerConfigClutch;
            var parameterId = (byte)clutchId;

            SendRequest(parameterGroup, in parameterId);
        }

        public virtual ISteerConfigurationInterface SetRawClutchOutput(EClutchId clutchId, bool enabled)
        {
            // Resends the profile's current primary and Fn clutch settings with only the
            // raw-output flag changed. The flag is passed on to the protected
            // SetClutchConfiguration.
            SetClutchConfiguration(clutchId, DongleController.ActiveProfile.GetClutch(in clutchId, ELayer.Primary),
                DongleController.ActiveProfile.GetClutch(in clutchId, ELayer.Fn), enabled);

            return this;
        }

        public virtual ISteerConfigurationInterface SetClutchConfiguration(Clutch clutch, ELayer layer)
        {
            // As with encoders, the other layer is filled from the active profile, and raw output
            // is sent as false on this path.
            if (layer == ELayer.Primary)
            {
                SetClutchConfiguration(clutch.ClutchId, clutch,
                    DongleController.ActiveProfile.GetClutch(clutch.ClutchId, ELayer.Fn), false);
            }
            else
            {
                SetClutchConfiguration(clutch.ClutchId,
                    DongleController.ActiveProfile.GetClutch(clutch.ClutchId, ELayer.Primary), clutch, false);
            }

            return this;
        }

        public virtual ISteerConfigurationInterface SetClutchConfiguration(Clutch primary, Clutch fn)
        {
            // Mismatched clutch ids send nothing and still return this, so the caller gets no sign
            // that the call was dropped.
            if (primary.ClutchId != fn.ClutchId)
            {
                return this;
            }

            SetClutchConfiguration(primary.ClutchId, primary, fn, false);

            return this;
        }

        public virtual void RequestSplineConfiguration(EClutchId clutchId, ELayer layer,
            ESplineSegmentIndex segmentIndex)
        {
            const EParameterGroup parameterGroup = EParameterGroup.SteerConfigSpline;
            // Clutch id takes bits 0 to 2, layer bits 3 and 4, and segment index bits 5 to 7. For
            // example, clutch 1, layer 1 and segment 2 give 1 | 8 | 64 = 73 (0x49).
            // ReadSplineConfigurationReport unpacks it with the matching masks.
            var parameterId = (byte)((byte)clutchId | ((byte)layer << 3) | ((byte)segmentIndex << 5));

            SendRequest(parameterGroup, in parameterId);
        }

        public virtual ISteerConfigurationInterface SetSplineConfiguration(EClutchId clutchId, ELayer layer, ClutchSpline.Segment segment)
        {
            const EParameterGroup parameterGroup = EParameterGroup.SteerConfigSpline;
            var parameterId = (byte)((byte)clutchId | ((byte)layer << 3) | ((byte)segment.Index << 5));

            SendCommand(parameterGroup, in parameterId, report =>
            {
                // RangeStart is followed by the four coefficients A to D.
                // ReadSplineConfigurationReport reads a ushort and then four singles at offset 5.
                report.Write(segment.RangeStart);
                report.Write(segment.A);
                report.Write(segment.B);
                report.Write(segment.C);
                report.Write(segment.D);
            });

            return this;
        }

        public virtual void RequestConfigDatabaseStatus()
        {
            // The status is propagated with the PeerManagement. See the peer's Versions
        }

        public virtual void RequestShifterCalibration(EShifterId shifterId)
        {
            const EParameterGroup parameterGroup = EParameterGroup.SteerConfigShifterCalibration;
            var parameterId = (byte)shifterId;

            SendRequest(parameterGroup, in parameterId);
        }

        public ISteerConfigurationInterface SetShifterCalibration(EShifterId shifterId, ShifterCalibration calibration)
        {
            // The calibration is cached before sending, so a later SetRawShifterOutput can resend
            // it with the raw-data flag.
            _shifterCalibrations[shifterId] = calibration;
            return SetShifterCalibration(shifterId, calibration, false);
        }

        public virtual ISteerConfigurationInterface SetRawShifterOutput(EShifterId shifterId, bool enabled)
        {
            // Without a cached calibration, from this setter or from an incoming report, nothing
            // is sent.
            if (_shifterCalibrations.TryGetValue(shifterId, out var calibration))
            {
                SetShifterCalibration(shifterId, calibration, enabled);
            }

            return this;
        }

        public virtual void RequestClutchCalibration(EClutchId clutchId)
        {
            const EParameterGroup parameterGroup = EParameterGroup.SteerConfigClutchCalibration;
            var parameterId = (byte)clutchId;

            SendRequest(parameterGroup, in parameterId);
        }

        public virtual ISteerConfigurationInterface SetClutchCalibration(EClutchId clutchId,
            ClutchCalibration calibration)
        {
            const EParameterGroup parameterGroup = EParameterGroup.SteerConfigClutchCalibration;
            var parameterId = (byte)clutchId;

            // Field order here has to match what ClutchCalibrationMessage.Deserialize reads when
            // the calibration is reported back.
            SendCommand(parameterGroup, in parameterId, report =>
            {
                report.Write(calibration.SleepYAxisUpperBound);
                report.Write(calibration.SleepYAxisLowerBound);
                report.Write(calibration.SleepZAxisUpperBound);
                report.Write(calibration.SleepZAxisLowerBound);
                report.Write(calibration.XOffset);
                report.Write(calibration.YOffset);
                report.Write(calibration.StartAngle);
                report.Write(calibration.EndAngle);
            });

            return this;
        }

        public void Dispose()
        {
            // Stops the peer-discovery callback first, so no timer can start after the observables
            // are disposed.
            DongleController.PeerManagementInterface.PeerDiscoveryStatus.RemoveObserver(
                HandlePeerDiscoveryStatusChanged);

            _messagesConfirmedWaitHandle?.Dispose();
            SteerConfigDbStatus?.Dispose();
            LedBrightness?.Dispose();
            Guid?.Dispose();
            SettingsApplied?.Dispose();
            ClutchCalibrationReceived?.Dispose();
            ShifterCalibrationReceived?.Dispose();
            ClutchRawDataPublishingChanged?.Dispose();
            ShifterRawDataPublishingChanged?.Dispose();
        }

        public void DisposePendingMessageConfirmations()
        {
            // Clearing and setting under the same lock wakes any AwaitMessageConfirmation caller
            // without waiting for replies. Later replies for the cleared ids are ignored by
            // HandleCorrelationId.
            lock (_unconfirmedCorrelationIds)
            {
                _unconfirmedCorrelationIds.Clear();
                _messagesConfirmedWaitHandle.Set();
            }
        }

        public SteerConfigurationInterfaceV2 Upgrade()
        {
            // Detaches this instance so only the upgraded interface reacts to peer discovery. The
            // new instance gets the same id provider, pending-id set, wait handle and observables,
            // so waits in progress and subscribers carry over.
            DongleController.PeerManagementInterface.PeerDiscoveryStatus.RemoveObserver(
                HandlePeerDiscoveryStatusChanged);
            return new SteerConfigurationInterfaceV2(DongleController, _cidProvider, _unconfirmedCorrelationIds,
                _messagesConfirmedWaitHandle, SteerConfigDbStatus, LedBrightness, Guid, SettingsApplied,
                ClutchCalibrationReceived, ShifterCalibrationReceived, ClutchRawDataPublishingChanged,
                ShifterRawDataPublishingChanged);
        }

        /// <summary>
        /// Any status other than Connected is ignored. On connection, the database is reported Busy
        /// and then switched to Ready by a one-shot timer, without asking the device.
        /// </summary>
        private void HandlePeerDiscoveryStatusChanged(in EPeerDiscoveryStatus status)
        {
            if (status != EPeerDiscoveryStatus.Connected)
            {
                return;
            }

            SteerConfigDbStatus.Update(ESteerConfigDbStatus.Busy);
            new OneShotTimer(1500.0, () => SteerConfigDbStatus.Update(ESteerConfigDbStatus.Ready)).Run();
        }

        /// <summary>
        /// Parameter ids inside the SteerConfig group. They are used both when sending and when
        /// matching the byte at offset 2 of incoming SteerConfig reports.
        /// </summary>
        private enum EParameterId : byte
        {
            Apply = 0x00,
            RequestAll = 0x01,
            Guid = 0x03,
            LedBrightness = 0x04
        }

        /// <summary>
        /// Every sent message registers its correlation id and resets the wait handle before the
        /// report goes out, as the reply is handled on the transmit thread and can come at once.
        /// AwaitMessageConfirmation then blocks until every outstanding id has been answered. The
        /// first payload byte is 0x01 for a command and 0x00 for a request.
        /// </summary>
        protected void SendCommand(in EParameterGroup parameterGroup, in byte parameterId, Action<BinaryWriter>? report = null)
        {
            // The id is registered and the handle reset before SendReport. Doing it after could
            // let a fast reply arrive for an id not yet in the set, which would then stay
            // unconfirmed.
            var cid = _cidProvider.GetNextCorrelationId();
            lock (_unconfirmedCorrelationIds)
            {
                _unconfirmedCorrelationIds.Add(cid.Value);
                _messagesConfirmedWaitHandle.Reset();
            }

            DongleController.SendReport(
                ReportHelpers.CreateCommand(parameterGroup, parameterId, cid, payload =>
                {
                    payload.Write((byte)0x01);
                    report?.Invoke(payload);
                }));
        }

        /// <summary>
        /// Same registration as SendCommand, but built with CreateRequest and the 0x00 flag byte.
        /// It is used for reads from the device.
        /// </summary>
        protected void SendRequest(in EParameterGroup parameterGroup, in byte parameterId, Action<BinaryWriter>? report = null)
        {
            var cid = _cidProvider.GetNextCorrelationId();
            lock (_unconfirmedCorrelationIds)
            {
                _unconfirmedCorrelationIds.Add(cid.Value);
                _messagesConfirmedWaitHandle.Reset();
            }

            DongleController.SendReport(ReportHelpers.CreateRequest(parameterGroup, parameterId, cid, payload =>
            {
                payload.Write((byte)0x00);
                report?.Invoke(payload);
            }));
        }

        /// <summary>
        /// Reads the parameter id at offset 2, where ReadReport left the stream after reading the
        /// group byte.
        /// </summary>
        protected virtual void ReadSteerConfigReport(in BinaryReader reader)
        {
            switch ((EParameterId)reader.ReadByte())
            {
                case EParameterId.Apply:
                    SettingsApplied?.Raise();
                    break;
                case EParameterId.RequestAll:
                    break;
                case EParameterId.Guid:
                    ReadGuidReport(in reader);
                    break;
                case EParameterId.LedBrightness:
                    ReadLedBrightnessReport(in reader);
                    break;
            }
        }

        /// <summary>
        /// Writes the primary layer's five fields and then the Fn layer's in the same order. Output
        /// axis and type share one byte, as do the two deadzone types.
        /// </summary>
        protected virtual void SetClutchConfiguration(EClutchId clutchId, Clutch primary, Clutch fn,
            bool rawOutputEnabled)
        {
            const EParameterGroup parameterGroup = EParameterGroup.SteerConfigClutch;
            var parameterId = (byte)clutchId;

            SendCommand(parameterGroup, in parameterId, report =>
            {
                report.Write(ReportHelpers.CombineNibbles(primary.OutputAxis, (byte)primary.OutputType));
                report.Write(primary.OutputScale);
                report.Write(ReportHelpers.CombineNibbles((byte)primary.DeadzoneTopType,
                    (byte)primary.DeadzoneBottomType));
                report.Write(primary.DeadzoneBottom);
                report.Write(primary.DeadzoneTop);
                report.Write(ReportHelpers.CombineNibbles(fn.OutputAxis, (byte)fn.OutputType));
                report.Write(fn.OutputScale);
                report.Write(ReportHelpers.CombineNibbles((byte)fn.DeadzoneTopType,
                    (byte)fn.DeadzoneBottomType));
                report.Write(fn.DeadzoneBottom);
                report.Write(fn.DeadzoneTop);
                // V1: rawOutputEnabled is ignored
            });
        }

        /// <summary>
        /// The first payload byte after the command flag is the raw-data flag, 1 or 0, followed by
        /// the thresholds.
        /// </summary>
        protected virtual ISteerConfigurationInterface SetShifterCalibration(EShifterId shifterId, ShifterCalibration calibration, bool publishRawData)
        {
            const EParameterGroup parameterGroup = EParameterGroup.SteerConfigShifterCalibration;
            var parameterId = (byte)shifterId;

            SendCommand(parameterGroup, in parameterId, report =>
            {
                report.Write((byte)(publishRawData ? 0x01 : 0x00));
                report.Write(calibration.DirectionThreshold);
                report.Write(calibration.ActiveThreshold);
                report.Write(calibration.InactiveThreshold);
                report.Write(calibration.UpperSleepThreshold);
                report.Write(calibration.LowerSleepThreshold);
            });

            return this;
        }

        /// <summary>
        /// Unwraps the message's correlation id and uses the byte overload.
        /// </summary>
        protected virtual void HandleCorrelationId(in InputConfigurationMessageBase message)
        {
            HandleCorrelationId(message.CorrelationId.Value);
        }

        protected virtual void HandleCorrelationId(in byte correlationId)
        {
            lock (_unconfirmedCorrelationIds)
            {
                // Ids that are not pending, whether unknown, already confirmed or cleared, are
                // ignored and leave the handle as it is.
                if (!_unconfirmedCorrelationIds.Remove(correlationId))
                {
                    return;
                }

                // The handle is set only when the last pending id is confirmed, so waiters stay
                // blocked while any message is unanswered.
                if (_unconfirmedCorrelationIds.Count == 0)
                {
                    _messagesConfirmedWaitHandle.Set();
                }
            }
        }

        protected virtual void ReadGuidReport(in BinaryReader reader)
        {
            // The 16 Guid bytes start at offset 5, after the header bytes.
            reader.BaseStream.Position = 5;
            var guid = new Guid(reader.ReadBytes(16));
            Guid.Update(in guid);
            // The Guid is published even when no profile is active, and only copied into the
            // profile when one exists.
            if (DongleController.ActiveProfile != null)
            {
                DongleController.ActiveProfile.ProfileId = guid;
            }
        }

        protected virtual void ReadLedBrightnessReport(in BinaryReader reader)
        {
            var ledBrightness = new LedBrightness();

            // The two brightness bytes start at offset 5 and are read as status and then logo.
            reader.BaseStream.Position = 5;
            ledBrightness.StatusLedBrightness = reader.ReadByte();
            ledBrightness.LogoLedBrightness = reader.ReadByte();

            LedBrightness.Update(ledBrightness);
        }

        protected virtual void ReadDigitalInputConfigurationReport(in BinaryReader reader)
        {
            var report = DigitalInputConfigurationMessage.Deserialize(in reader);
            // The parameter id is cast straight to the input id. The layer comes from the
            // deserialized message rather than from unpacking the bits here.
            var inputId = (EDigitalInputId)report.ParameterId;
            var input = DongleController.ActiveProfile.GetDigitalInput(in inputId, report.Layer);

            // Updates the existing profile object in place and then raises the profile's change
            // event for that layer and input.
            input.Update((ESecondaryFunctionType)report.SecondaryFunctionType,
                report.SecondaryFunctionInterval, report.InputFilterTime,
                (EActivationType)report.Primary.Type, (EActivationEdge)report.Primary.ActivationEdge,
                report.Primary.PulseDuration, (EInputDeviceType)report.Primary.InputDeviceType,
                report.Primary.InputDeviceValue,
                (EActivationType)report.Secondary.Type, (EActivationEdge)report.Secondary.ActivationEdge,
                report.Secondary.PulseDuration, (EInputDeviceType)report.Secondary.InputDeviceType,
                report.Secondary.InputDeviceValue);
            DongleController.ActiveProfile.RaiseDigitalInputChangedEvent(report.Layer, inputId);
        }

        protected virtual void ReadEncoderConfigurationReport(in BinaryReader reader)
        {
            var report = EncoderConfigurationMessageV1.Deserialize(in reader);
            var encoderId = (EEncoderId)report.ParameterId;
            // One report carries both layers, so the primary and Fn encoders are both updated
            // before either change event is raised.
            var primary = DongleController.ActiveProfile.GetRotaryEncoder(in encoderId, ELayer.Primary);
            primary.Update(report.PrimaryLayer.Active, report.PrimaryLayer.RateLimitEnabled,
                report.PrimaryLayer.PulseDuration, (EInputDeviceType)report.PrimaryLayer.IncrementInputDeviceType,
                report.PrimaryLayer.IncrementInputDeviceValue,
                (EInputDeviceType)report.PrimaryLayer.DecrementInputDeviceType,
                report.PrimaryLayer.DecrementInputDeviceValue);
            var fn = DongleController.ActiveProfile.GetRotaryEncoder(in encoderId, ELayer.Fn);
            fn.Update(report.FnLayer.Active, report.FnLayer.RateLimitEnabled, report.FnLayer.PulseDuration,
                (EInputDeviceType)report.FnLayer.IncrementInputDeviceType, report.FnLayer.IncrementInputDeviceValue,
                (EInputDeviceType)report.FnLayer.DecrementInputDeviceType,
                report.FnLayer.DecrementInputDeviceValue);
            DongleController.ActiveProfile.RaiseEncoderChangedEvent(ELayer.Primary, encoderId);
            DongleController.ActiveProfile.RaiseEncoderChangedEvent(ELayer.Fn, encoderId);
        }

        protected virtual void ReadShifterCalibrationReport(in BinaryReader reader)
        {
            var report = ShifterCalibrationMessage.Deserialize(in reader);
            var shifterId = (EShifterId)report.ParameterId;
            var calibration = new ShifterCalibration
            {
                DirectionThreshold = report.DirectionThreshold,
                ActiveThreshold = report.ActiveThreshold,
                InactiveThreshold = report.InactiveThreshold,
                LowerSleepThreshold = report.SleepThresholdLower,
                UpperSleepThreshold = report.SleepThresholdUpper
            };
            
            // A calibration already cached, for example one set locally, is not replaced by a
            // reported one. Subscribers still receive the reported value through the event.
            if (!_shifterCalibrations.ContainsKey(shifterId))
            {
                _shifterCalibrations[shifterId] = calibration;
            }
            
            ShifterCalibrationReceived?.Raise(shifterId, calibration);
            ShifterRawDataPublishingChanged?.Raise(shifterId, report.PublishRawData);
        }

        protected virtual void ReadClutchCalibrationReport(in BinaryReader reader)
        {
            var report = ClutchCalibrationMessage.Deserialize(in reader);
            var clutchId = (EClutchId)report.ParameterId;
            // A new ClutchCalibration is built from the report and passed only to subscribers.
            // Clutch calibrations are not cached, unlike shifter calibrations.
            ClutchCalibrationReceived?.Raise(clutchId, new ClutchCalibration
            {
                SleepYAxisUpperBound = report.SleepYAxisUpperBound,
                SleepYAxisLowerBound = report.SleepYAxisLowerBound,
                SleepZAxisUpperBound = report.SleepZAxisUpperBound,
                SleepZAxisLowerBound = report.SleepZAxisLowerBound,
                XOffset = report.XOffset,
                YOffset = report.YOffset,
                StartAngle = report.StartAngle,
                EndAngle = report.EndAngle
            });
        }

        protected virtual void ReadClutchConfigurationReport(in BinaryReader reader)
        {
            var report = ClutchConfigurationMessage.Deserialize(in reader);
            var clutchId = (EClutchId)report.ParameterId;

            // Both layers' clutch objects in the active profile are overwritten field by field.
            // Change events follow for both layers, and then the raw-input flag is raised.
            var primary = DongleController.ActiveProfile.GetClutch(in clutchId, ELayer.Primary);
            primary.OutputType = (EClutchOutputType)report.PrimaryLayer.OutputType;
            primary.OutputAxis = report.PrimaryLayer.OutputAxis;
            primary.OutputScale = report.PrimaryLayer.OutputScale;
            primary.DeadzoneBottomType = (EDeadzoneType)report.PrimaryLayer.DeadzoneBottomType;
            primary.DeadzoneBottom = report.PrimaryLayer.DeadzoneBottom;
            primary.DeadzoneTopType = (EDeadzoneType)report.PrimaryLayer.DeadzoneTopType;
            primary.DeadzoneTop = report.PrimaryLayer.DeadzoneTop;

            var fn = DongleController.ActiveProfile.GetClutch(in clutchId, ELayer.Fn);
            fn.OutputType = (EClutchOutputType)report.FnLayer.OutputType;
            fn.OutputAxis = report.FnLayer.OutputAxis;
            fn.OutputScale = report.FnLayer.OutputScale;
            fn.DeadzoneBottomType = (EDeadzoneType)report.FnLayer.DeadzoneBottomType;
            fn.DeadzoneBottom = report.FnLayer.DeadzoneBottom;
            fn.DeadzoneTopType = (EDeadzoneType)report.FnLayer.DeadzoneTopType;
            fn.DeadzoneTop = report.FnLayer.DeadzoneTop;

            DongleController.ActiveProfile.RaiseClutchChangedEvent(ELayer.Primary, clutchId);
            DongleController.ActiveProfile.RaiseClutchChangedEvent(ELayer.Fn, clutchId);
            ClutchRawDataPublishingChanged?.Raise(clutchId, report.PublishRawInput);
        }

        protected virtual void ReadSplineConfigurationReport(in BinaryReader reader)
        {
            // Reads the packed parameter id directly at offset 2 and splits it with the masks that
            // match RequestSplineConfiguration. For example, 0x49 gives clutch 0x49 & 7 = 1, layer
            // 9 & 3 = 1 and segment 2.
            reader.BaseStream.Position = 2;
            var parameterId = reader.ReadByte();
            var clutchId = (EClutchId)(parameterId & 0x07);
            var layer = (ELayer)((parameterId >> 3) & 0x03);
            var segmentIndex = (ESplineSegmentIndex)((parameterId >> 5) & 0x07);
            var clutch = DongleController.ActiveProfile[layer][clutchId];
            // The payload starts at offset 5: a ushort range start followed by four
            // single-precision coefficients, 18 bytes in all.
            reader.BaseStream.Position = 5;
            var rangeStart = reader.ReadUInt16();
            var a = reader.ReadSingle();
            var b = reader.ReadSingle();
            var c = reader.ReadSingle();
            var d = reader.ReadSingle();
            // Only the addressed segment of that layer's clutch spline is updated, and the event
            // names the same layer, clutch and segment.
            clutch.Spline.Update(segmentIndex, rangeStart, a, b, c, d);
            DongleController.ActiveProfile.RaiseClutchSplineChangedEvent(layer, clutchId, segmentIndex);
        }
    }
}
