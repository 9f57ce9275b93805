/*
 * Configures a steering wheel through its controller: each setter or request packs a parameter
 * group, a parameter id, a fresh correlation id and a payload into one report and hands it to the
 * controller, while ReadReport decodes incoming reports into the active profile, the observable
 * values and the events. Every message sent through SendCommand or SendRequest adds its
 * correlation id to a pending set and resets a wait handle. ReadReport removes the id found in
 * each incoming report and signals the handle once the set is empty; AwaitMessageConfirmation
 * waits on that handle. After Init, a peer connecting marks the configuration store busy until a
 * one-shot timer reports it ready. Upgrade passes the controller, the correlation state and all
 * observables and events to the V2 constructor as the same objects.
 */
using System;
using System.Collections.Concurrent;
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
    /// <summary>
    /// Public setters return the instance for chaining. Encoder and clutch messages carry the
    /// Primary and Fn layers together, so setting one layer resends the other from the active
    /// profile. Digital input and spline messages address a single layer through bits of the
    /// parameter id.
    /// </summary>
    public class SteerConfigurationInterfaceV1 : ISteerConfigurationInterface, IUpgradable<SteerConfigurationInterfaceV2>
    {
        /// <summary>
        /// Supplies the active profile, the peer discovery status and the SendReport channel used
        /// by every send path; derived versions reach it through protected access.
        /// </summary>
        protected readonly SimWheelOneController Controller;

        /// <summary>
        /// Supplies the correlation id stamped on each outgoing message; its Value is the byte
        /// stored in the pending set and matched against byte 3 of incoming reports.
        /// </summary>
        private readonly ICorrelationIdProvider _cidProvider;
        /// <summary>
        /// Correlation ids sent but not yet seen in an incoming report. Adding an id that is
        /// already pending does nothing, so two outstanding messages with the same id are both
        /// cleared by a single reply.
        /// </summary>
        private readonly HashSet<byte> _unconfirmedCorrelationIds;

        /// <summary>
        /// Signalled while nothing is pending: SendCommand and SendRequest reset it, and
        /// HandleCorrelationId sets it when the last pending id is removed. The default constructor
        /// creates it signalled, so a wait before anything is sent returns at once.
        /// </summary>
        private readonly EventWaitHandle _messagesConfirmedWaitHandle;

        /// <summary>
        /// Starts at Init under the default constructor, moves to Busy when a peer connects and to
        /// Ready when the timer fires.
        /// </summary>
        public ObservableValue<ESteerConfigDbStatus> SteerConfigDbStatus { get; protected set; }
        public ObservableValue<LedBrightness> LedBrightness { get; protected set; }
        /// <summary>
        /// Updated only from incoming Guid reports; SetGuid sends the value but does not update
        /// this observable.
        /// </summary>
        public ObservableValue<System.Guid> Guid { get; protected set; }
        /// <summary>
        /// Raised with no arguments whenever an Apply report arrives, whether or not it answers an
        /// Apply sent by this instance.
        /// </summary>
        public EventWrapper SettingsApplied { get; protected set; }
        public EventWrapper<EClutchId, ClutchCalibration> ClutchCalibrationReceived { get; protected set; }
        public EventWrapper<EShifterId, ShifterCalibration> ShifterCalibrationReceived { get; protected set; }

        /// <summary>
        /// Raised by the shifter calibration and clutch configuration readers with the raw-data
        /// flag the report carries, after the other updates from the same report.
        /// </summary>
        public EventWrapper<EClutchId, bool> ClutchRawDataPublishingChanged { get; protected set; }
        public EventWrapper<EShifterId, bool> ShifterRawDataPublishingChanged { get; protected set; }

        /// <summary>
        /// Builds fresh state for a first connection. The second constructor takes every piece
        /// explicitly so that Upgrade can hand the same objects on.
        /// </summary>
        public SteerConfigurationInterfaceV1(SimWheelOneController controller)
            : this(
                controller,
                new CorrelationIdProvider(),   
                new HashSet<byte>(128),
                new ManualResetEvent(true),
                new ObservableValue<ESteerConfigDbStatus>(ESteerConfigDbStatus.Init),
                new ObservableValue<LedBrightness>(),
                new ObservableValue<System.Guid>(),
                new EventWrapper(),
                new EventWrapper<EClutchId, ClutchCalibration>(),
                new EventWrapper<EShifterId, ShifterCalibration>(),
                new EventWrapper<EClutchId, bool>(),
                new EventWrapper<EShifterId, bool>()
            )
        { }
        
        /// <summary>
        /// Stores each argument as given, with no copying and no null checks; Dispose uses
        /// null-conditional calls on the disposable members.
        /// </summary>
        public SteerConfigurationInterfaceV1(
            SimWheelOneController controller ,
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
            EventWrapper<EShifterId, bool> shifterRawDataPublishingChanged
        )
        {
            Controller = controller;
            _cidProvider = cidProvider;
            _unconfirmedCorrelationIds = unconfirmedCorrelationIds;
            _messagesConfirmedWaitHandle = messagesConfirmedWaitHandle;

            SteerConfigDbStatus = steerConfigDbStatus;
            LedBrightness = ledBrightness;
            Guid = guid;
            SettingsApplied = settingsApplied;
            ClutchCalibrationReceived = clutchCalibrationReceived;
            ShifterCalibrationReceived = shifterCalibrationReceived;
            ClutchRawDataPublishingChanged = clutchRawDataPublishingChanged;
            ShifterRawDataPublishingChanged = shifterRawDataPublishingChanged;
        }

        /// <summary>
        /// Last known calibration per shifter, filled by SetShifterCalibration and by the first
        /// received report for a shifter. SetRawShifterOutput needs an entry here to resend
        /// anything, and Upgrade does not pass this cache on.
        /// </summary>
        private readonly Dictionary<EShifterId, ShifterCalibration> _shifterCalibrations =
            new Dictionary<EShifterId, ShifterCalibration>();
        
        public virtual void Init()
        {
            // Dispose removes this same handler, so Init and Dispose are meant to be paired once
            // per instance.
            Controller.PeerManagementInterface.PeerDiscoveryStatus.Observe(HandlePeerDiscoveryStatusChanged);
        }
        
        private void HandlePeerDiscoveryStatusChanged(in EPeerDiscoveryStatus status)
        {
            // Only Connected starts the busy period; any other status returns here and leaves
            // SteerConfigDbStatus as it is.
            if (status != EPeerDiscoveryStatus.Connected)
            {
                return;
            }
                
            SteerConfigDbStatus.Update(ESteerConfigDbStatus.Busy);
            // Each Connected status starts its own timer, and each timer sets Ready when it fires.
            // If a peer reconnects within the delay, the first timer ends the busy period before
            // the second one's delay has passed.
            var timer = new OneShotTimer(1000, () => SteerConfigDbStatus.Update(ESteerConfigDbStatus.Ready));
            timer.Run();
        }

        /// <summary>
        /// Sends a command-type message. The payload opens with the command type byte, followed by
        /// whatever report writes; when report is null, that byte is the whole payload.
        /// </summary>
        protected void SendCommand(
            in EParameterGroup parameterGroup,
            in byte parameterId,
            Action<BinaryWriter> report = null)
        {
            // A new id per message lets ReadReport match the device's reply to this particular
            // send.
            var cid = _cidProvider.GetNextCorrelationId();
            Controller.SendReport(DongleInterface.CreateCommand(parameterGroup, parameterId, cid, (payload) =>
            {
                payload.Write((byte)DongleInterface.ECommandType.Command);
                report?.Invoke(payload);
            }));

            _unconfirmedCorrelationIds.Add(cid.Value);
            // Reset runs after the send, so a batch counts as unconfirmed again even if every
            // earlier message was already confirmed; AwaitMessageConfirmation then blocks until
            // this id comes back or the timeout ends.
            _messagesConfirmedWaitHandle.Reset();
        }

        /// <summary>
        /// Same flow as SendCommand, but the report is built by CreateRequest and the payload opens
        /// with the request type byte. Requests stay pending until a report carrying their id
        /// arrives.
        /// </summary>
        protected void SendRequest(
            in EParameterGroup parameterGroup,
            in byte parameterId,
            Action<BinaryWriter> report = null)
        {
            var cid = _cidProvider.GetNextCorrelationId();
            Controller.SendReport(DongleInterface.CreateRequest(parameterGroup, parameterId, cid, (payload) =>
            {
                payload.Write((byte)DongleInterface.ECommandType.Request);
                report?.Invoke(payload);
            }));

            _unconfirmedCorrelationIds.Add(cid.Value);
            _messagesConfirmedWaitHandle.Reset();
        }

        #region Report Reading

        /// <summary>
        /// Entry point for every incoming report. The correlation id at offset 3 is handled first
        /// for any parameter group, so even reports whose group this class does not handle still
        /// confirm their message. The group byte at offset 1 then selects a reader.
        /// </summary>
        public virtual void ReadReport(in BinaryReader reader)
        {
            // Absolute positioning lets the header be read out of order; the stream is moved back
            // to offset 1 afterwards to read the group.
            reader.BaseStream.Position = 3;
            var cid = reader.ReadByte();
            HandleCorrelationId(in cid);

            reader.BaseStream.Position = 1;
            // After this ReadByte the stream sits at offset 2, where ReadSteerConfigReport reads
            // the parameter id. Groups not listed fall through and nothing more happens.
            switch ((EParameterGroup)reader.ReadByte())
            {
                case EParameterGroup.STEER_CONFIG:
                    ReadSteerConfigReport(in reader);
                    break;
                case EParameterGroup.STEER_CONFIG_DIGITAL_INPUT:
                    ReadDigitalInputConfigurationReport(in reader);
                    break;
                case EParameterGroup.STEER_CONFIG_ENCODER:
                    ReadEncoderConfigurationReport(in reader);
                    break;
                case EParameterGroup.STEER_CONFIG_SHIFTER_CALIBRATION:
                    ReadShifterCalibrationReport(in reader);
                    break;
                case EParameterGroup.STEER_CONFIG_CLUTCH_CALIBRATION:
                    ReadClutchCalibrationReport(in reader);
                    break;
                case EParameterGroup.STEER_CONFIG_CLUTCH:
                    ReadClutchConfigurationReport(in reader);
                    break;
                case EParameterGroup.STEER_CONFIG_SPLINE:
                    ReadSplineConfigurationReport(in reader);
                    break;
            }
        }
        
        /// <summary>
        /// Reads the parameter id from offset 2, where ReadReport left the stream. Ids not listed,
        /// such as RequestAll, are ignored.
        /// </summary>
        protected virtual void ReadSteerConfigReport(in BinaryReader reader)
        {
            switch ((EParameterId)reader.ReadByte())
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
            }
        }

        #endregion
        #region Sending Commands

        /// <summary>
        /// Sends the Apply command with only the type byte as payload; an incoming Apply report is
        /// what raises SettingsApplied.
        /// </summary>
        public virtual void Apply()
        {
            var parameterGroup = EParameterGroup.STEER_CONFIG;
            var parameterId = (byte)EParameterId.Apply;
            SendCommand(
                in parameterGroup,
                in parameterId
            );
        }

        /// <summary>
        /// Sent as a command rather than a request under the RequestAll id; whatever reports come
        /// back are routed by their own groups in ReadReport.
        /// </summary>
        public virtual void RequestAll()
        {
            var parameterGroup = EParameterGroup.STEER_CONFIG;
            var parameterId = (byte)EParameterId.RequestAll;
            SendCommand(
                in parameterGroup,
                in parameterId
            );
        }

        /// <summary>
        /// Blocks the calling thread until every pending correlation id has been seen or the
        /// timeout passes. It returns at once when nothing is pending, because the handle is
        /// signalled then.
        /// </summary>
        public void AwaitMessageConfirmation(System.TimeSpan timeout)
        {
            _messagesConfirmedWaitHandle.WaitOne(timeout);
        }

        /// <summary>
        /// The answer arrives as a Guid report and is applied by ReadGuidReport.
        /// </summary>
        public virtual void RequestGuid()
        {
            var parameterGroup = EParameterGroup.STEER_CONFIG;
            var parameterId = (byte)EParameterId.Guid;
            SendRequest(
                in parameterGroup,
                in parameterId
            );
        }

        /// <summary>
        /// The answer arrives as a LedBrightness report and is applied by ReadLedBrightnessReport.
        /// </summary>
        public virtual void RequestLedBrightness()
        {
            var parameterGroup = EParameterGroup.STEER_CONFIG;
            var parameterId = (byte)EParameterId.LedBrightness;
            SendRequest(
                in parameterGroup,
                in parameterId
            );
        }
        
        /// <summary>
        /// Uses parameter id 0x05 as a literal; EParameterId has no entry for it.
        /// </summary>
        public virtual void ShutdownToShippingMode()
        {
            var parameterGroup = EParameterGroup.STEER_CONFIG;
            byte parameterId = 0x05;
            SendCommand(
                in parameterGroup,
                in parameterId
            );
        }

        /// <summary>
        /// The GUID goes out as the 16 bytes of ToByteArray, the same byte order ReadGuidReport
        /// passes to the Guid(byte[]) constructor, so a value read back compares equal to the one
        /// set.
        /// </summary>
        public virtual ISteerConfigurationInterface SetGuid(System.Guid guid)
        {
            var parameterGroup = EParameterGroup.STEER_CONFIG;
            var parameterId = (byte)EParameterId.Guid;
            SendCommand(
                in parameterGroup,
                in parameterId,
                (report) => { report.Write(guid.ToByteArray()); }
            );
            return this;
        }

        /// <summary>
        /// The status value is written first and the logo value second, the order in which
        /// ReadLedBrightnessReport reads them back.
        /// </summary>
        public virtual ISteerConfigurationInterface SetLedBrightness(Protocol.Models.LedBrightness ledBrightness)
        {
            var parameterGroup = EParameterGroup.STEER_CONFIG;
            var parameterId = (byte)EParameterId.LedBrightness;
            SendCommand(
                in parameterGroup,
                in parameterId,
                (report) =>
                {
                    report.Write(ledBrightness.StatusLedBrightness);
                    report.Write(ledBrightness.LogoLedBrightness);
                }
            );
            return this;
        }
        
        public virtual void RequestDigitalInputConfiguration(EDigitalInputId inputId, ELayer layer)
        {
            var parameterGroup = EParameterGroup.STEER_CONFIG_DIGITAL_INPUT;
            // Packs the input id into bits 0 to 5 and the layer into bits 6 and 7: input 5 on
            // layer 1 gives 5 | 64 = 0x45. The mask drops input-id bits above 63, and the byte
            // cast drops layer values above 3.
            var parameterId = (byte)(((int)inputId & 0x3F) |
                                     (int)layer << 6);

            SendRequest(
                in parameterGroup,
                in parameterId
            );
        }

        /// <summary>
        /// Uses the same id packing as RequestDigitalInputConfiguration, so a set and a later
        /// request address the same slot.
        /// </summary>
        public virtual ISteerConfigurationInterface SetDigitalInputConfiguration(DigitalInput input, ELayer layer)
        {
            var parameterGroup = EParameterGroup.STEER_CONFIG_DIGITAL_INPUT;
            var parameterId = (byte)(((int)input.InputId & 0x3F) |
                                     (int)layer << 6);
            
            SendCommand(
                in parameterGroup,
                in parameterId,
                (report) =>
                {
                    // Field order is the wire layout. The secondary function type, interval and
                    // filter time come first, then one block per input configuration: edge and
                    // activation type combined into one byte by CombineNibbles, then pulse
                    // duration, device type and device value.
                    report.Write((byte)input.SecondaryFunctionType);
                    report.Write(input.SecondaryFunctionInterval);
                    report.Write(input.InputFilterTime);
                    report.Write(DongleInterface.CombineNibbles(
                        (byte)input.PrimaryInputConfiguration.Edge,
                        (byte)input.PrimaryInputConfiguration.ActivationType));
                    report.Write(input.PrimaryInputConfiguration.PulseDuration);
                    report.Write((byte)input.PrimaryInputConfiguration.InputDeviceType);
                    report.Write(input.PrimaryInputConfiguration.InputDeviceValue);
                    report.Write(DongleInterface.CombineNibbles(
                        (byte)input.SecondaryInputConfiguration.Edge,
                        (byte)input.SecondaryInputConfiguration.ActivationType));
                    report.Write(input.SecondaryInputConfiguration.PulseDuration);
                    report.Write((byte)input.SecondaryInputConfiguration.InputDeviceType);
                    report.Write(input.SecondaryInputConfiguration.InputDeviceValue);
                }
            );
            return this;
        }

        /// <summary>
        /// The parameter id is the encoder id alone; the reply carries both layers and is applied
        /// by ReadEncoderConfigurationReport.
        /// </summary>
        public virtual void RequestEncoderConfiguration(EEncoderId encoderId)
        {
            var parameterGroup = EParameterGroup.STEER_CONFIG_ENCODER;
            var parameterId = (byte)encoderId;

            SendRequest(
                in parameterGroup,
                in parameterId
            );
        }

        public virtual ISteerConfigurationInterface SetEncoderConfiguration(RotaryEncoder encoder, ELayer layer)
        {
            // The message holds both layers, so the layer not being set is read from the active
            // profile; ActiveProfile must therefore be set in either case.
            var primary = layer == ELayer.Primary
                ? encoder
                : Controller.ActiveProfile.GetRotaryEncoder(encoder.EncoderId, ELayer.Primary);

            // Any layer other than Primary is treated as the Fn layer here.
            var fn = layer != ELayer.Primary
                ? encoder
                : Controller.ActiveProfile.GetRotaryEncoder(encoder.EncoderId, ELayer.Fn);

            var parameterGroup = EParameterGroup.STEER_CONFIG_ENCODER;
            var parameterId = (byte)encoder.EncoderId;
           
            SendCommand(
                in parameterGroup,
                in parameterId,
                (report) =>
                {
                    // Packs the flags under the pulse duration: bit 0 is Active, bit 1 is
                    // RateLimitEnabled and bits 2 and up hold the duration. A duration of 50,
                    // active, with no rate limit gives 50 << 2 | 1 = 201 (0x00C9). Because it is
                    // written as a ushort, durations above 16383 lose their top bits.
                    var combinedData = primary.PulseDuration << 2;
                    combinedData |= primary.Active ? 1 : 0;
                    combinedData |= (primary.RateLimitEnabled ? 1 : 0) << 1;
                    
                    report.Write((ushort)combinedData);
                    report.Write((byte)primary.DecrementInputDeviceType);
                    report.Write(primary.DecrementInputDeviceValue);
                    report.Write((byte)primary.IncrementInputDeviceType);
                    report.Write(primary.IncrementInputDeviceValue);
                    
                    // The Fn layer uses the same packing; combinedData is fully reassigned before
                    // its ORs, so no Primary bits carry over.
                    combinedData = fn.PulseDuration << 2;
                    combinedData |= fn.Active ? 1 : 0;
                    combinedData |= (fn.RateLimitEnabled ? 1 : 0) << 1;
                    report.Write((ushort)combinedData);
                    report.Write((byte)fn.DecrementInputDeviceType);
                    report.Write(fn.DecrementInputDeviceValue);
                    report.Write((byte)fn.IncrementInputDeviceType);
                    report.Write(fn.IncrementInputDeviceValue);
                }
            );
            return this;
        }

        /// <summary>
        /// Sends both layers as given. The parameter id comes from primary.EncoderId, and
        /// fn.EncoderId is not compared with it.
        /// </summary>
        public virtual ISteerConfigurationInterface SetEncoderConfiguration(RotaryEncoder primary, RotaryEncoder fn)
        {
            var parameterGroup = EParameterGroup.STEER_CONFIG_ENCODER;
            var parameterId = (byte)primary.EncoderId;
           
            SendCommand(
                in parameterGroup,
                in parameterId,
                (report) =>
                {
                    var combinedData = primary.PulseDuration << 2;
                    combinedData |= primary.Active ? 1 : 0;
                    combinedData |= (primary.RateLimitEnabled ? 1 : 0) << 1;
                    
                    report.Write((ushort)combinedData);
                    report.Write((byte)primary.DecrementInputDeviceType);
                    report.Write(primary.DecrementInputDeviceValue);
                    report.Write((byte)primary.IncrementInputDeviceType);
                    report.Write(primary.IncrementInputDeviceValue);
                    
                    combinedData = fn.PulseDuration << 2;
                    combinedData |= fn.Active ? 1 : 0;
                    combinedData |= (fn.RateLimitEnabled ? 1 : 0) << 1;
                    report.Write((ushort)combinedData);
                    report.Write((byte)fn.DecrementInputDeviceType);
                    report.Write(fn.DecrementInputDeviceValue);
                    report.Write((byte)fn.IncrementInputDeviceType);
                    report.Write(fn.IncrementInputDeviceValue);
                }
            );
            return this;
        }

        public virtual void RequestClutchConfiguration(EClutchId clutchId)
        {
            var parameterGroup = EParameterGroup.STEER_CONFIG_CLUTCH;
            var parameterId = (byte)clutchId;
            SendRequest(
                in parameterGroup,
                in parameterId
            );
        }

        /// <summary>
        /// Resends both clutch layers as they stand in the active profile and passes enabled
        /// through as rawOutputEnabled to the virtual overload.
        /// </summary>
        public virtual ISteerConfigurationInterface SetRawClutchOutput(EClutchId clutchId, bool enabled)
        {
            SetClutchConfiguration(
                clutchId,
                Controller.ActiveProfile.GetClutch(in clutchId, ELayer.Primary),
                Controller.ActiveProfile.GetClutch(in clutchId, ELayer.Fn),
                enabled
            );
            return this;
        }
        
        /// <summary>
        /// Any layer other than Primary is treated as Fn, and the other layer is read from the
        /// active profile. Raw output is passed as false on both paths.
        /// </summary>
        public virtual ISteerConfigurationInterface SetClutchConfiguration(Clutch clutch, ELayer layer)
        {
            if (layer == ELayer.Primary)
            {
                SetClutchConfiguration(
                    clutch.ClutchId,
                    clutch,
                    Controller.ActiveProfile.GetClutch(clutch.ClutchId, ELayer.Fn),
                    false
                );
            }
            else
            {
                SetClutchConfiguration(
                    clutch.ClutchId,
                    Controller.ActiveProfile.GetClutch(clutch.ClutchId, ELayer.Primary),
                    clutch,
                    false
                );
            }

            return this;
        }
        
        public virtual ISteerConfigurationInterface SetClutchConfiguration(Clutch primary, Clutch fn)
        {
            // Both layers must belong to the same clutch. If they do not, nothing is sent and the
            // instance is still returned.
            if (primary.ClutchId == fn.ClutchId)
            {
                SetClutchConfiguration(primary.ClutchId, primary, fn, false);
            }

            return this;
        }

        /// <summary>
        /// Writes Primary then Fn. Each layer is output axis and type combined in one byte, then
        /// scale, then both deadzone types combined in one byte, then bottom deadzone, then top
        /// deadzone. ReadClutchConfigurationReport fills the same fields back from a deserialized
        /// message.
        /// </summary>
        protected virtual void SetClutchConfiguration(EClutchId clutchId, Clutch primary, Clutch fn, bool rawOutputEnabled)
        {
            var parameterGroup = EParameterGroup.STEER_CONFIG_CLUTCH;
            var parameterId = (byte)clutchId;
            SendCommand(
                in parameterGroup,
                in parameterId,
                (report) =>
                {
                    report.Write(DongleInterface.CombineNibbles(primary.OutputAxis, (byte)primary.OutputType));
                    report.Write(primary.OutputScale);
                    report.Write(DongleInterface.CombineNibbles(
                        (byte)primary.DeadzoneTopType, (byte)primary.DeadzoneBottomType));
                    report.Write(primary.DeadzoneBottom);
                    report.Write(primary.DeadzoneTop);
                    report.Write(DongleInterface.CombineNibbles(fn.OutputAxis, (byte)fn.OutputType));
                    report.Write(fn.OutputScale);
                    report.Write(DongleInterface.CombineNibbles(
                        (byte)fn.DeadzoneTopType, (byte)fn.DeadzoneBottomType));
                    report.Write(fn.DeadzoneBottom);
                    report.Write(fn.DeadzoneTop);
                }
            );
        }

        public virtual void RequestSplineConfiguration(
            EClutchId clutchId,
            ELayer layer,
            ESplineSegmentIndex segmentIndex)
        {
            var parameterGroup = EParameterGroup.STEER_CONFIG_SPLINE;
            // Packs the clutch id into bits 0 to 2, the layer into bits 3 and 4 and the segment
            // index into bits 5 to 7. Clutch 2, layer 1, segment 3 gives 2 | 8 | 96 = 0x6A;
            // ReadSplineConfigurationReport reverses this with the masks 0x07, 0x03 and 0x07.
            var parameterId =
                (byte)((byte)clutchId | 
                       (byte)layer << 3 | 
                       (byte)segmentIndex << 5);
            SendRequest(
                in parameterGroup,
                in parameterId
            );
        }
        
        public virtual ISteerConfigurationInterface SetSplineConfiguration(
            EClutchId clutchId,
            ELayer layer,
            ClutchSpline.Segment segment)
        {
            var parameterGroup = EParameterGroup.STEER_CONFIG_SPLINE;
            // Same packing as RequestSplineConfiguration, with the segment index taken from the
            // segment itself.
            var parameterId = (byte)((byte)clutchId | 
                                     (byte)layer << 3 | 
                                     (byte)segment.Index << 5);
            SendCommand(
                in parameterGroup,
                in parameterId,
                (report) =>
                {
                    // Payload is the range start followed by the four coefficients A to D, in that
                    // order.
                    report.Write(segment.RangeStart);
                    report.Write(segment.A);
                    report.Write(segment.B);
                    report.Write(segment.C);
                    report.Write(segment.D);
                }
            );
            return this;
        }

        public virtual void RequestShifterCalibration(EShifterId shifterId)
        {
            var parameterGroup = EParameterGroup.STEER_CONFIG_SHIFTER_CALIBRATION;
            var parameterId = (byte)shifterId;

            SendRequest(
                in parameterGroup,
                in parameterId
            );
        }

        public ISteerConfigurationInterface SetShifterCalibration(EShifterId shifterId, ShifterCalibration calibration)
        {
            // Caching before the send lets SetRawShifterOutput resend this calibration later with
            // only the raw-data flag changed.
            _shifterCalibrations[shifterId] = calibration;
            // The public path always sends raw publishing off.
            return SetShifterCalibration(shifterId, calibration, false);
        }
        
        protected virtual ISteerConfigurationInterface SetShifterCalibration(
            EShifterId shifterId,
            ShifterCalibration calibration, 
            bool publishRawData)
        {
            var parameterGroup = EParameterGroup.STEER_CONFIG_SHIFTER_CALIBRATION;
            var parameterId = (byte)shifterId;

            SendCommand(
                in parameterGroup,
                in parameterId,
                (report) =>
                {
                    // The first payload byte is the raw-data flag, 0x01 or 0x00; the five
                    // thresholds follow in the order listed.
                    report.Write((byte)(publishRawData ? 0x01 : 0x00));
                    report.Write(calibration.DirectionThreshold);
                    report.Write(calibration.ActiveThreshold);
                    report.Write(calibration.InactiveThreshold);
                    report.Write(calibration.UpperSleepThreshold);
                    report.Write(calibration.LowerSleepThreshold);
                }
            );
            return this;
        }

        public virtual ISteerConfigurationInterface SetRawShifterOutput(EShifterId shifterId, bool enabled)
        {
            // Does nothing for a shifter with no cached calibration; a local SetShifterCalibration
            // or a received calibration report is needed first to fill the cache.
            if (_shifterCalibrations.TryGetValue(shifterId, out var calibration))
            {
                SetShifterCalibration(shifterId, calibration, enabled);
            }

            return this;
        }

        public virtual void RequestClutchCalibration(EClutchId clutchId)
        {
            var parameterGroup = EParameterGroup.STEER_CONFIG_CLUTCH_CALIBRATION;
            var parameterId = (byte)clutchId;

            SendRequest(
                in parameterGroup,
                in parameterId
            );
        }

        public virtual ISteerConfigurationInterface SetClutchCalibration(
            EClutchId clutchId,
            ClutchCalibration calibration)
        {
            var parameterGroup = EParameterGroup.STEER_CONFIG_CLUTCH_CALIBRATION;
            var parameterId = (byte)clutchId;

            SendCommand(
                in parameterGroup,
                in parameterId,
                (report) =>
                {
                    // The order of the eight fields is the wire layout: the Y and Z sleep bounds,
                    // the X and Y offsets, then the start and end angles.
                    report.Write(calibration.SleepYAxisUpperBound);
                    report.Write(calibration.SleepYAxisLowerBound);
                    report.Write(calibration.SleepZAxisUpperBound);
                    report.Write(calibration.SleepZAxisLowerBound);
                    report.Write(calibration.XOffset);
                    report.Write(calibration.YOffset);
                    report.Write(calibration.StartAngle);
                    report.Write(calibration.EndAngle);
                }
            );
            return this;
        }
        
        #endregion
        #region Report Reading

        protected virtual void ReadGuidReport(in BinaryReader reader)
        {
            // Value bytes of incoming STEER_CONFIG reports are read from offset 5.
            reader.BaseStream.Position = 5;
            var guid = new System.Guid(reader.ReadBytes(16));
            Guid.Update(guid);
            
            // When no profile is active, only the observable is updated.
            if (Controller.ActiveProfile != null)
            {
                Controller.ActiveProfile.ProfileId = guid;
            }
        }

        protected virtual void ReadLedBrightnessReport(in BinaryReader reader)
        {
            var ledBrightness = new LedBrightness();
            // Reads one byte for each brightness, status first, and publishes a new LedBrightness
            // object rather than changing the previous one.
            reader.BaseStream.Position = 5;
            ledBrightness.StatusLedBrightness = reader.ReadByte();
            ledBrightness.LogoLedBrightness = reader.ReadByte();
            LedBrightness.Update(ledBrightness);
        }

        protected virtual void ReadDigitalInputConfigurationReport(in BinaryReader reader)
        {
            // Deserialize reads the whole report; the message then supplies the input id as its
            // parameter id and the layer separately.
            DigitalInputConfigurationMessage message = DigitalInputConfigurationMessage.Deserialize(in reader);

            var inputId = (EDigitalInputId)message.ParameterId;
            // The profile entry is changed in place, so ActiveProfile must be set when this report
            // arrives.
            var input = Controller.ActiveProfile.GetDigitalInput(in inputId, in message.Layer);

            var secondaryFunctionType = (ESecondaryFunctionType)message.SecondaryFunctionType;
            var secondaryFunctionInterval = message.SecondaryFunctionInterval;
            var secondaryInputFilterTime = message.InputFilterTime;

            var primaryActivationType = (EActivationType)message.Primary.Type;
            var primaryActivationEdge = (EActivationEdge)message.Primary.ActivationEdge;
            var primaryPulseDuration = message.Primary.PulseDuration;
            var primaryInputDeviceType = (EInputDeviceType)message.Primary.InputDeviceType;
            var primaryInputDeviceValue = message.Primary.InputDeviceValue;

            var secondaryActivationType = (EActivationType)message.Secondary.Type;
            var secondaryActivationEdge = (EActivationEdge)message.Secondary.ActivationEdge;
            var secondaryPulseDuration = message.Secondary.PulseDuration;
            var secondaryInputDeviceType = (EInputDeviceType)message.Secondary.InputDeviceType;
            var secondaryInputDeviceValue = message.Secondary.InputDeviceValue;
            
            input.Update(
                secondaryFunctionType,
                secondaryFunctionInterval,
                secondaryInputFilterTime,
                primaryActivationType,
                primaryActivationEdge,
                primaryPulseDuration,
                primaryInputDeviceType,
                primaryInputDeviceValue,
                secondaryActivationType,
                secondaryActivationEdge,
                secondaryPulseDuration,
                secondaryInputDeviceType,
                secondaryInputDeviceValue);
            
            // One changed event is raised, for the single layer and input this report covered.
            Controller.ActiveProfile.RaiseDigitalInputChangedEvent(message.Layer, inputId);
        }

        /// <summary>
        /// Updates both encoder layers of the active profile in place from one message. Increment
        /// fields feed the clockwise arguments and Decrement fields feed the counter-clockwise
        /// ones.
        /// </summary>
        protected virtual void ReadEncoderConfigurationReport(in BinaryReader reader)
        {
            var message = EncoderConfigurationMessageV1.Deserialize(in reader);

            var encoderId = (EEncoderId)message.ParameterId;
            var primary = Controller.ActiveProfile.GetRotaryEncoder(in encoderId, ELayer.Primary);
            var primaryLayerActive = message.PrimaryLayer.Active;
            var primaryLayerRateLimitEnabled = message.PrimaryLayer.RateLimitEnabled;
            var primaryLayerPulseDuration = message.PrimaryLayer.PulseDuration;
            var primaryLayerClockwiseInputDeviceType = (EInputDeviceType)message.PrimaryLayer.IncrementInputDeviceType;
            var primaryLayerClockwiseInputDeviceValue = message.PrimaryLayer.IncrementInputDeviceValue;
            var primaryLayerCounterClockwiseInputDeviceType = (EInputDeviceType)message.PrimaryLayer.DecrementInputDeviceType;
            primary.Update(
                in primaryLayerActive,
                in primaryLayerRateLimitEnabled,
                in primaryLayerPulseDuration,
                in primaryLayerClockwiseInputDeviceType,
                in primaryLayerClockwiseInputDeviceValue,
                in primaryLayerCounterClockwiseInputDeviceType,
                in message.PrimaryLayer.DecrementInputDeviceValue);

            var fn = Controller.ActiveProfile.GetRotaryEncoder(in encoderId, ELayer.Fn);
            var fnLayerActive = message.FnLayer.Active;
            var fnLayerRateLimitEnabled = message.FnLayer.RateLimitEnabled;
            var fnLayerPulseDuration = message.FnLayer.PulseDuration;
            var fnLayerClockwiseInputDeviceType = (EInputDeviceType)message.FnLayer.IncrementInputDeviceType;
            var fnLayerClockwiseInputDeviceValue = message.FnLayer.IncrementInputDeviceValue;
            var fnLayerCounterClockwiseInputDeviceType = (EInputDeviceType)message.FnLayer.DecrementInputDeviceType;
            fn.Update(
                in fnLayerActive,
                in fnLayerRateLimitEnabled,
                in fnLayerPulseDuration,
                in fnLayerClockwiseInputDeviceType,
                in fnLayerClockwiseInputDeviceValue,
                in fnLayerCounterClockwiseInputDeviceType,
                in message.FnLayer.DecrementInputDeviceValue);

            // Raises the changed events only after both layers are updated, Primary first, so
            // listeners see a consistent pair.
            Controller.ActiveProfile.RaiseEncoderChangedEvent(ELayer.Primary, encoderId);
            Controller.ActiveProfile.RaiseEncoderChangedEvent(ELayer.Fn, encoderId);
        }

        protected virtual void ReadShifterCalibrationReport(in BinaryReader reader)
        {
            var message = ShifterCalibrationMessage.Deserialize(in reader);
            var shifterId = (EShifterId)message.ParameterId;
            // The Upper and Lower sleep thresholds are named SleepThresholdUpper and
            // SleepThresholdLower on the message and are mapped across here.
            var calibration = new ShifterCalibration
            {
                DirectionThreshold = message.DirectionThreshold,
                ActiveThreshold = message.ActiveThreshold,
                InactiveThreshold = message.InactiveThreshold,
                LowerSleepThreshold = message.SleepThresholdLower,
                UpperSleepThreshold = message.SleepThresholdUpper,
            };
            // A report only fills an empty cache slot, so a calibration set through
            // SetShifterCalibration is kept even when later reports differ.
            if (!_shifterCalibrations.ContainsKey(shifterId))
            {
                _shifterCalibrations[shifterId] = calibration;
            }

            // The calibration event is raised before the raw-data event, for every report, whether
            // or not the cache changed.
            ShifterCalibrationReceived.Raise(shifterId, calibration);
            ShifterRawDataPublishingChanged.Raise(shifterId, message.PublishRawData);
        }

        protected virtual void ReadClutchCalibrationReport(in BinaryReader reader)
        {
            var message = ClutchCalibrationMessage.Deserialize(in reader);
            
            var clutchId = (EClutchId)message.ParameterId;
            // Clutch calibrations are not cached; each report raises the event with a new object
            // built from the message.
            ClutchCalibrationReceived.Raise(clutchId, new ClutchCalibration
            {
                SleepYAxisUpperBound = message.SleepYAxisUpperBound,
                SleepYAxisLowerBound = message.SleepYAxisLowerBound,
                SleepZAxisUpperBound = message.SleepZAxisUpperBound,
                SleepZAxisLowerBound = message.SleepZAxisLowerBound,
                XOffset = message.XOffset,
                YOffset = message.YOffset,
                StartAngle = message.StartAngle,
                EndAngle = message.EndAngle,
            });
        }

        protected virtual void ReadClutchConfigurationReport(in BinaryReader reader)
        {
            var message = ClutchConfigurationMessage.Deserialize(in reader);

            var clutchId = (EClutchId)message.ParameterId;
            // Overwrites each configuration field of both layers in place, so ActiveProfile must
            // be set when this report arrives.
            var primary = Controller.ActiveProfile.GetClutch(in clutchId, ELayer.Primary);
            primary.OutputType = (EClutchOutputType)message.PrimaryLayer.OutputType;
            primary.OutputAxis = message.PrimaryLayer.OutputAxis;
            primary.OutputScale = message.PrimaryLayer.OutputScale;
            primary.DeadzoneBottomType = (EDeadzoneType)message.PrimaryLayer.DeadzoneBottomType;
            primary.DeadzoneBottom = message.PrimaryLayer.DeadzoneBottom;
            primary.DeadzoneTopType = (EDeadzoneType)message.PrimaryLayer.DeadzoneTopType;
            primary.DeadzoneTop = message.PrimaryLayer.DeadzoneTop;

            var fn = Controller.ActiveProfile.GetClutch(in clutchId, ELayer.Fn);
            fn.OutputType = (EClutchOutputType)message.FnLayer.OutputType;
            fn.OutputAxis = message.FnLayer.OutputAxis;
            fn.OutputScale = message.FnLayer.OutputScale;
            fn.DeadzoneBottomType = (EDeadzoneType)message.FnLayer.DeadzoneBottomType;
            fn.DeadzoneBottom = message.FnLayer.DeadzoneBottom;
            fn.DeadzoneTopType = (EDeadzoneType)message.FnLayer.DeadzoneTopType;
            fn.DeadzoneTop = message.FnLayer.DeadzoneTop;
            
            // Changed events follow the updates for both layers, Primary then Fn, and the raw
            // input flag is reported last.
            Controller.ActiveProfile.RaiseClutchChangedEvent(ELayer.Primary, clutchId);
            Controller.ActiveProfile.RaiseClutchChangedEvent(ELayer.Fn, clutchId);
            
            ClutchRawDataPublishingChanged.Raise(clutchId, message.PublishRawInput);
        }

        protected virtual void ReadSplineConfigurationReport(in BinaryReader reader)
        {
            // Positions the stream explicitly rather than relying on where ReadReport left it.
            reader.BaseStream.Position = 2;
            var parameterIdData = reader.ReadByte();
            // Reverses the send-side packing: 0x6A gives 0x6A & 0x07 = 2 for the clutch, (0x6A >>
            // 3) & 0x03 = 1 for the layer and (0x6A >> 5) & 0x07 = 3 for the segment.
            var clutchId = (EClutchId)(byte)(parameterIdData & 0x07);
            var layer = (ELayer)(byte)(parameterIdData >> 3 & 0x03);
            var segmentIndex = (ESplineSegmentIndex)(byte)(parameterIdData >> 5 & 0x07);
            // Looks the clutch up through the profile indexer by layer, then by clutch id;
            // ActiveProfile must be set.
            var clutch = Controller.ActiveProfile[layer][clutchId];
            
            // The payload starts at offset 5: a ushort range start, then four floats, read
            // little-endian as BinaryReader does.
            reader.BaseStream.Position = 5;
            var rangeStart = reader.ReadUInt16();
            var size = reader.ReadSingle();
            var coeffA = reader.ReadSingle();
            var coeffB = reader.ReadSingle();
            var coeffC = reader.ReadSingle();
            // Updates the one segment in place, then raises a changed event naming that layer,
            // clutch and segment.
            clutch.Spline.Update(segmentIndex, rangeStart, size, coeffA, coeffB, coeffC);
            Controller.ActiveProfile.RaiseClutchSplineChangedEvent(layer, clutchId, segmentIndex);
        }

        #endregion
        #region Correlation Id Handling
        
        /// <summary>
        /// Overload for messages that carry their own correlation id; ReadReport itself uses the
        /// byte overload.
        /// </summary>
        protected virtual void HandleCorrelationId(in InputConfigurationMessageBase message) => 
            HandleCorrelationId(message.CorrelationId.Value);
        
        protected virtual void HandleCorrelationId(in byte correlationId)
        {
            // Ids that are not pending, such as unsolicited reports or a second reply with the
            // same id, return here and leave the handle untouched.
            if (!_unconfirmedCorrelationIds.Remove(correlationId))
            {
                return;
            }

            // The handle is set only when a removal empties the set. With ids 7 and 8 pending, a
            // reply to 7 keeps waiters blocked and a reply to 8 releases them.
            if (_unconfirmedCorrelationIds.Count == 0)
            {
                _messagesConfirmedWaitHandle.Set();
            }
        }

        #endregion

        /// <summary>
        /// Removes the observer added in Init, then disposes the wait handle and every observable
        /// and event. Upgrade hands these same objects to V2, so disposing this instance after an
        /// upgrade disposes objects the V2 instance holds.
        /// </summary>
        public void Dispose()
        {
            Controller.PeerManagementInterface.PeerDiscoveryStatus.RemoveObserver(HandlePeerDiscoveryStatusChanged);
            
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

        /// <summary>
        /// Pending ids, the wait handle and every observable and event are passed to V2 as the same
        /// objects, so pending confirmations and subscribers carry over. The shifter calibration
        /// cache is not passed.
        /// </summary>
        public SteerConfigurationInterfaceV2 Upgrade()
        {
            return new SteerConfigurationInterfaceV2(
                Controller,
                _cidProvider,
                _unconfirmedCorrelationIds,
                _messagesConfirmedWaitHandle,
                
                SteerConfigDbStatus,
                LedBrightness,
                Guid,
                SettingsApplied,
                ClutchCalibrationReceived,
                ShifterCalibrationReceived,
                ClutchRawDataPublishingChanged,
                ShifterRawDataPublishingChanged
            );
        }

        /// <summary>
        /// Parameter ids within the STEER_CONFIG group. 0x02 has no entry here, and
        /// ShutdownToShippingMode uses 0x05 as a literal.
        /// </summary>
        private enum EParameterId : byte
        {
            Apply = 0x00,
            RequestAll = 0x01,
            Guid = 0x03,
            LedBrightness = 0x04,
        }
    }
}
