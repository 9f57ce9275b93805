/*
 * Drives a wheel reached through a USB dongle: it parses incoming HID reports, routes device
 * messages to protocol interfaces chosen by the reported protocol version, and sends stored
 * profiles back to the wheel. Connection state builds up as a chain of observers: a Normal device
 * status requests peer discovery status, a Connected peer requests the configuration database
 * status, and a Ready database triggers the bulk of the information requests. Two timers poll peer
 * and battery information, but only while IsTransmissionToWheelPossible holds. A background thread
 * can animate the wheel LEDs as a telemetry demo until it is stopped.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

using LibEvremex.Enum;
using LibEvremex.Framework;
using LibEvremex.Interface;
using LibEvremex.Model;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.Lib;
using LibEvremex.Sim_Wheel_One.Models;
using LibEvremex.Sim_Wheel_One.Protocol;
using LibEvremex.Sim_Wheel_One.Protocol.Common;
using LibEvremex.Sim_Wheel_One.Protocol.Models;
using LibEvremex.Sim_Wheel_One.Protocol.Versions;

using Timer = System.Timers.Timer;

namespace LibEvremex.Sim_Wheel_One
{
    public class SimWheelOneDongleController : SimWheelOneControllerBase, IProfileDevice, IEvremexDevice
    {
        #region Constants

        /// <summary>
        /// Period of the peer-information poll.
        /// </summary>
        private static readonly TimeSpan _highFrequencyPollingInterval = TimeSpan.FromSeconds(1.0);
        /// <summary>
        /// Period of the battery-information poll.
        /// </summary>
        private static readonly TimeSpan _lowFrequencyPollingInterval = TimeSpan.FromSeconds(5.0);
        /// <summary>
        /// Sleep in milliseconds between demo LED frames.
        /// </summary>
        private const int TelemetryDemoInterval = 100;

        #endregion

        #region Properties

        /// <summary>
        /// Goes to Initializing while interfaces are being swapped, and to Ready once every
        /// interface has run Init in SwitchProtocolVersions.
        /// </summary>
        public ObservableValue<EProtocolStatus> ProtocolStatus { get; } = new ObservableValue<EProtocolStatus>(EProtocolStatus.NoDevice);
        /// <summary>
        /// Starts at Initialize. The constructor's observer on this value is what first builds the
        /// V1 interfaces, and later values come from the device information message.
        /// </summary>
        public ObservableValue<EProtocolVersion> ProtocolVersion { get; } = new ObservableValue<EProtocolVersion>(EProtocolVersion.Initialize);

        /// <summary>
        /// Raised on the thread pool, with a freshly parsed report object for each joystick input
        /// report.
        /// </summary>
        public EventWrapper<JoystickInputReport> JoystickInputReportReceived { get; } = new EventWrapper<JoystickInputReport>();
        /// <summary>
        /// Mirrors the two-bit layer field of the most recent joystick report.
        /// </summary>
        public ObservableValue<ELayer> ActiveLayer { get; } = new ObservableValue<ELayer>((ELayer) 0);

        /// <summary>
        /// This property and the four interface properties below are only assigned in
        /// SwitchProtocolVersions.
        /// </summary>
        public sealed override IDeviceGenericInterface DeviceGenericInterface { get; protected set; }
        public IPeerManagementInterface PeerManagementInterface { get; private set; }
        public ISteerGenericInterface SteerGenericInterface { get; private set; }
        public ISteerConfigurationInterface SteerConfigurationInterface { get; private set; }
        public ITelemetryInterface TelemetryInterface { get; private set; }

        /// <summary>
        /// All three conditions must hold before anything is sent to the wheel: base availability,
        /// a Connected peer and a Ready configuration database. Both polling timers and
        /// SaveProfileToEeprom check it.
        /// </summary>
        public bool IsTransmissionToWheelPossible => IsNormallyAvailable &&
                                                        PeerManagementInterface.PeerDiscoveryStatus.GetValue() == EPeerDiscoveryStatus.Connected &&
                                                        SteerConfigurationInterface.SteerConfigDbStatus.GetValue() == ESteerConfigDbStatus.Ready;

        /// <inheritdoc />
        public override string DeviceName => "One Steering Wheel";

        /// <inheritdoc />
        public override DeviceSpec DeviceSpec { get; } = DeviceSpec.EvremexMcuBoot("One Steering Wheel (Dongle)", 4104, 4103);

        #endregion

        #region Constructor

        public SimWheelOneDongleController(SimProfileController simProfileController)
        {
            _simProfileController = simProfileController;
            _instrumentation = new SimWheelOneControllerInstrumentation();

            // The interfaces dereferenced on the next lines are only assigned by
            // SwitchProtocolVersions, which is reached through this observer. This subscription
            // therefore has to come before them.
            ProtocolVersion.Observe(HandleDeviceProtocolVersionChanged);

            // Device information carries the protocol version, so this handler feeds back into
            // ProtocolVersion and can trigger a protocol switch.
            DeviceGenericInterface.DeviceInformation.Observe(HandleDeviceInformationReceived);
            SteerConfigurationInterface.SteerConfigDbStatus.Observe(HandleSteerConfigDbStatusChanged);
            PeerManagementInterface.PeerDiscoveryStatus.Observe(HandlePeerDiscoveryStatusChanged);

            RegisterBaseClassSubscribers();

            // Both timers start here and fire repeatedly. Their handlers are attached just below
            // and return early while the wheel is not reachable.
            _highFrequencyInformationPollingTimer = new Timer(_highFrequencyPollingInterval.TotalMilliseconds)
            {
                AutoReset = true,
                Enabled = true
            };
            _lowFrequencyInformationPollingTimer = new Timer(_lowFrequencyPollingInterval.TotalMilliseconds)
            {
                AutoReset = true,
                Enabled = true
            };

            _highFrequencyInformationPollingTimer.Elapsed += HandleHighFrequencyInformationPollingTimerElapsed;
            _lowFrequencyInformationPollingTimer.Elapsed += HandleLowFrequencyInformationPollingTimerElapsed;
        }

        #endregion

        #region Sim Profile handling

        /// <summary>
        /// Read through the profile controller on each access, so it always follows the profile
        /// that is active at that moment.
        /// </summary>
        public SimWheelOneProfile ActiveProfile => _simProfileController.ActiveProfile.SimWheelOne;

        /// <summary>
        /// These IProfileDevice members pick out, identify or replace only the SimWheelOne part of
        /// a shared SimProfile.
        /// </summary>
        public object GetMyProfile(SimProfile simProfile)
        {
            return simProfile.SimWheelOne;
        }

        public Guid GetMyProfileId(SimProfile simProfile)
        {
            return simProfile.SimWheelOne.ProfileId;
        }

        public void UpdateMyProfile(SimProfile simProfileTarget, SimProfile simProfileSource)
        {
            simProfileTarget.SimWheelOne = simProfileSource.SimWheelOne;
        }

        /// <summary>
        /// Clears both output-disable flags on the wheel and overwrites the active profile with
        /// defaults. It then sends that profile from the thread pool, so the caller is not blocked
        /// by the batched transfer.
        /// </summary>
        public void ResetToDefaultSettings()
        {
            SteerGenericInterface.SetPrimaryOutputsDisabled(false);
            SteerGenericInterface.SetSecondaryOutputsDisabled(false);

            ActiveProfile.LoadDefaultSettings();
            Task.Run((Action) (() => { ApplyProfile(ActiveProfile); }));
        }

        public void SaveProfileToEeprom(SimProfile simProfile)
        {
            // Each of the three guards logs through the instrumentation and returns without
            // sending anything.
            if (simProfile == null)
            {
                _instrumentation.CanNotSaveNullProfile();
                return;
            }

            if (!IsTransmissionToWheelPossible)
            {
                _instrumentation.WheelNotReadyToSaveProfile();
                return;
            }

            var profile = simProfile.SimWheelOne;

            if (profile == null)
            {
                _instrumentation.ProfileDoesNotContainValidSimWheelOneProfile(simProfile);
                return;
            }

            // Sends the whole configuration through ApplyProfile on the caller's thread.
            ApplyProfile(profile);
        }

        #endregion

        #region Handlers

        private void HandleDeviceInformationReceived(in DeviceInformationMessage deviceInformation)
        {
            // A null message is ignored, which leaves the current version and firmware values as
            // they are.
            if (deviceInformation == null)
            {
                return;
            }

            // The raw number is cast without a range check. SwitchProtocolVersions, reached
            // through the ProtocolVersion observer, maps values outside the enum to its last
            // member.
            var protocolVersion = (EProtocolVersion) deviceInformation.ProtocolVersion.AsUint;
            ProtocolVersion.Update(in protocolVersion);
            FirmwareVersion.Update(deviceInformation.DeviceVersion.GetVersion());
        }

        protected override void HandleDeviceStatusChanged(ESimDeviceStatus status)
        {
            base.HandleDeviceStatusChanged(status);

            // Checks the property after the base handler has run, not the argument. Reaching
            // Normal opens the handshake chain by asking the dongle for its peer discovery status.
            if (DeviceStatus == ESimDeviceStatus.Normal)
            {
                PeerManagementInterface.RequestDiscoveryStatus();
            }
        }

        /// <summary>
        /// Rejected reports are only logged.
        /// </summary>
        protected override void HandleUsbMessageRejected(byte[] report)
        {
            _instrumentation.UsbMessageRejectedByDevice(in report);
        }

        /// <summary>
        /// Runs every five seconds and refreshes battery information while the wheel is reachable.
        /// </summary>
        private void HandleLowFrequencyInformationPollingTimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (!IsTransmissionToWheelPossible)
            {
                return;
            }

            // Any exception from the request is discarded, and the next tick tries again.
            try
            {
                SteerGenericInterface.RequestBatteryInfo();
            }
            catch
            {
                // For now, just discard any exception and keep going.
            }
        }

        /// <summary>
        /// Runs every second and refreshes peer information while the wheel is reachable.
        /// </summary>
        private void HandleHighFrequencyInformationPollingTimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (!IsTransmissionToWheelPossible)
            {
                return;
            }

            PeerManagementInterface.RequestPeerInfo();
        }

        /// <summary>
        ///     Handle incoming SteerConfigurationDb.Status values.
        ///     When ready, all actions chained thereafter are conditioned upon this state
        ///     and no longer merit a dedicated handler.
        /// </summary>
        /// <param name="status"></param>
        private void HandleSteerConfigDbStatusChanged(in ESteerConfigDbStatus status)
        {
            if (status != ESteerConfigDbStatus.Ready)
            {
                return;
            }

            // Sends the initial queries in one burst: peer info, wheel identity, battery and
            // output flags, then the configuration GUID, LED brightness and all remaining
            // configuration.
            PeerManagementInterface.RequestPeerInfo();

            SteerGenericInterface.RequestDeviceInformation();
            SteerGenericInterface.RequestBatteryInfo();
            SteerGenericInterface.RequestPrimarySecondaryOutputsEnabled();

            SteerConfigurationInterface.RequestGuid();
            SteerConfigurationInterface.RequestLedBrightness();
            SteerConfigurationInterface.RequestAll();
        }

        /// <summary>
        ///     Handle incoming PeerInformation.Status values.
        ///     When not <see cref="EPeerDiscoveryStatus.Connected" />, some clean-up must be done.
        /// </summary>
        /// <param name="status"></param>
        private void HandlePeerDiscoveryStatusChanged(in EPeerDiscoveryStatus status)
        {
            // Connected moves the chain on to the configuration database, while any other state
            // clears the cached wheel values.
            if (status == EPeerDiscoveryStatus.Connected)
            {
                SteerConfigurationInterface.RequestConfigDatabaseStatus();
            }
            else
            {
                // Cached peer and wheel values go back to defaults and pending confirmations are
                // dropped, so nothing from the lost peer stays visible. The database status
                // returns to NotInitialized.
                PeerManagementInterface.Peer.Update(default);
                SteerGenericInterface.DeviceInformation.Update(default);
                SteerGenericInterface.BatteryInfo.Update(default);
                SteerGenericInterface.PrimaryOutputsDisabled.Update(false);
                SteerGenericInterface.SecondaryOutputsDisabled.Update(false);
                SteerConfigurationInterface.DisposePendingMessageConfirmations();
                SteerConfigurationInterface.SteerConfigDbStatus.Update(ESteerConfigDbStatus.NotInitialized);
                SteerConfigurationInterface.LedBrightness.Update(default);
                SteerConfigurationInterface.Guid.Update(Guid.Empty);
            }
        }

        #endregion

        #region Telemetry Demo

        public void StartTelemetryDemo()
        {
            // A second call while the demo is running does nothing.
            if (_shouldTelemetryDemo)
            {
                return;
            }

            _shouldTelemetryDemo = true;
            // A background thread, so it does not keep the process alive on exit.
            _telemetryDemoThread = new Thread(TelemetryDemoThread_Body) {IsBackground = true};
            _telemetryDemoThread.Start();
        }

        private void TelemetryDemoThread_Body()
        {
            // Every ELedColor value becomes a palette entry, in declaration order.
            var colors = System.Enum.GetValues(typeof(ELedColor))
                             .Cast<ELedColor>()
                             .ToArray();

            var colorOffset = 0;
            var phase = 0.0;

            while (_shouldTelemetryDemo)
            {
                // Sine output mapped to [0..1]
                var sineMapped01 = (Math.Sin(phase) + 1.0) / 2.0;
                // The 1.5 power keeps the value in [0..1] but pulls it toward the low end. Worked
                // at phase 0: sin gives 0, mapped to 0.5, 0.5^1.5 ≈ 0.354, times 30 ≈ 10.6,
                // truncated to 10, so gForce is 11.
                var sineExponentiated = Math.Pow(sineMapped01, 1.5);

                // Map integer range [1..31] to the sine
                var gForce = 1 + (int) (sineExponentiated * 30);

                // Steps of 0.1 radian wrapped at 2π give about 63 frames per cycle, roughly 6.3
                // seconds at the 100 ms sleep.
                phase += 0.1;

                if (phase > 2.0 * Math.PI)
                {
                    phase -= 2.0 * Math.PI;
                }

                var leds = new ELedColor[9];

                // LED x shows palette entry (x + colorOffset) modulo the palette length, so
                // neighbouring LEDs differ by one entry. With a palette of 4 and an offset of 2,
                // the LEDs get entries 2, 3, 0, 1, 2, and so on.
                for (var x = 0; x < 9; x++)
                {
                    var colorIndex = (x + colorOffset) % colors.Length;

                    leds[x] = colors[colorIndex];
                }

                TelemetryInterface.SetLeds((byte) gForce,
                                           leds[0],
                                           leds[1],
                                           leds[2],
                                           leds[3],
                                           leds[4],
                                           leds[5],
                                           leds[6],
                                           leds[7],
                                           leds[8]);

                Thread.Sleep(TelemetryDemoInterval);

                // Advancing the offset by one each frame makes the colour pattern shift along the
                // LEDs.
                colorOffset = (colorOffset + 1) % colors.Length;
            }

            // Once the flag is cleared, the loop ends after its current frame and turns every LED
            // off with a zero value.
            TelemetryInterface.SetLeds(0,
                                       ELedColor.Off,
                                       ELedColor.Off,
                                       ELedColor.Off,
                                       ELedColor.Off,
                                       ELedColor.Off,
                                       ELedColor.Off,
                                       ELedColor.Off,
                                       ELedColor.Off,
                                       ELedColor.Off);
        }

        public void StopTelemetryDemo()
        {
            // Only clears the flag. The thread notices it at the top of its next iteration, up to
            // one frame later, and then blanks the LEDs.
            _shouldTelemetryDemo = false;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Replaces protocol interfaces to match the device's protocol version, then initialises
        /// all of them and marks the protocol Ready.
        /// </summary>
        private void SwitchProtocolVersions(EProtocolVersion version)
        {
            // The status stays Initializing until every interface has run Init below.
            ProtocolStatus.Update(EProtocolStatus.Initializing);

            _instrumentation.SwitchingProtocolVersions(version);

            // An undefined version is logged and treated as the newest defined one. A device
            // reporting a number past the enum gets the same interfaces as the last member.
            if (!System.Enum.IsDefined(typeof(EProtocolVersion), version))
            {
                var last = EnumHelpers.LastValue<EProtocolVersion>();
                _instrumentation.UnexpectedProtocolVersionEncountered((uint) version, last);
                version = last;
            }

            switch (version)
            {
                // Builds a full V1 set. All later versions only adjust this set, so this case must
                // have run first, which the constructor's observer ensures.
                case EProtocolVersion.Initialize:
                {
                    DeviceGenericInterface = new DeviceGenericInterfaceV1(this);
                    PeerManagementInterface = new PeerManagementInterfaceV1(this);
                    SteerConfigurationInterface = new SteerConfigurationInterfaceV1(this);
                    SteerGenericInterface = new SteerGenericInterfaceV1(this);
                    TelemetryInterface = new TelemetryInterfaceV1(this);
                    break;
                }

                // Dev1 keeps the V1 interfaces unchanged.
                case EProtocolVersion.Dev1:
                {
                    break;
                }

                case EProtocolVersion.Dev2:
                case EProtocolVersion.Release:
                case EProtocolVersion.ReleasePatch1:
                case EProtocolVersion.ReleasePatch2:
                case EProtocolVersion.ReleasePatch3:
                default:
                {
                    // From Dev2 on, including any defined member that is not listed, only the
                    // configuration interface moves to V2. The other four interfaces stay as they
                    // are.
                    SteerConfigurationInterface = Upgrade<ISteerConfigurationInterface, SteerConfigurationInterfaceV2>(SteerConfigurationInterface,
                                                                                                            () => new SteerConfigurationInterfaceV2(this));
                    break;
                }
            }

            // Init is called on all five interfaces, including those carried over unchanged.
            DeviceGenericInterface.Init();
            PeerManagementInterface.Init();
            SteerConfigurationInterface.Init();
            SteerGenericInterface.Init();
            TelemetryInterface.Init();

            ProtocolStatus.Update(EProtocolStatus.Ready);
        }

        private void HandleDeviceProtocolVersionChanged(in EProtocolVersion value)
        {
            SwitchProtocolVersions(value);
        }

        /// <summary>
        /// If the current instance can upgrade itself to TNew, the result of its Upgrade is used.
        /// Otherwise a new TNew comes from the factory. The TNew : TOld constraint lets the result
        /// be stored back in a property typed as the old interface.
        /// </summary>
        private static TNew Upgrade<TOld, TNew>(TOld upgrade, in Func<TNew> fallbackFactory)
        where TNew : TOld
        {
            return upgrade is IUpgradable<TNew> convertible
                       ? convertible.Upgrade()
                       : fallbackFactory();
        }

        #endregion

        #region USB Input Report Handlers

        protected override void HandleUsbDeviceInputReport(object sender, USBInterface.ReportEventArgs e)
        {
            var report = e.Data;

            try
            {
                // The first byte is the report ID, and IDs not listed fall through unhandled. An
                // empty report throws here and, like any exception from the parsers below, is
                // logged by the catch.
                switch ((EReportId) report[0])
                {
                    case EReportId.JoystickInput:
                    {
                        HandleRawJoystickInputReport(in report);
                        break;
                    }

                    case EReportId.DeviceRx:
                    {
                        HandleRawDeviceRxReport(report);
                        break;
                    }

                    // Telemetry reports are accepted and ignored.
                    case EReportId.TelemetryTx:
                    case EReportId.TelemetryRx:
                            break;
                }
            }
            catch (Exception ex)
            {
                _instrumentation.ExceptionOccuredWhileHandlingIncomingMessage(ex);
            }
        }

        private readonly Timer _highFrequencyInformationPollingTimer;
        private readonly SimWheelOneControllerInstrumentation _instrumentation;
        private readonly Timer _lowFrequencyInformationPollingTimer;
        private readonly SimProfileController _simProfileController;
        /// <summary>
        /// Volatile so that the demo thread sees the write made by StopTelemetryDemo.
        /// </summary>
        private volatile bool _shouldTelemetryDemo;
        private Thread _telemetryDemoThread;

        private void HandleRawJoystickInputReport(in byte[] report)
        {
            // Each report is parsed into its own instance, so subscribers never see it change.
            var joystickInputReport = new JoystickInputReport();

            // Expected layout after the ID byte, little-endian as BinaryReader reads it: eight
            // 16-bit axes, 16 bytes of buttons, two bytes each holding two 4-bit hat switches, one
            // layer byte, and eight signed 16-bit raw clutch and shifter values, 52 bytes in all.
            // A shorter report throws EndOfStreamException, which the caller logs.
            using (var ms = new MemoryStream(report))
            using (var reader = new BinaryReader(ms))
            {
                // Drop the joystick report ID (since there is only one kind of message in this report).
                reader.ReadByte();

                joystickInputReport.X = reader.ReadUInt16();
                joystickInputReport.Y = reader.ReadUInt16();
                joystickInputReport.Z = reader.ReadUInt16();
                joystickInputReport.Rx = reader.ReadUInt16();
                joystickInputReport.Ry = reader.ReadUInt16();
                joystickInputReport.Rz = reader.ReadUInt16();
                joystickInputReport.Slider0 = reader.ReadUInt16();
                joystickInputReport.Slider1 = reader.ReadUInt16();

                // BitArray takes the lowest bit of each byte first, so button n is bit n % 8 of
                // byte n / 8, giving 128 buttons.
                joystickInputReport.Buttons = new BitArray(reader.ReadBytes(16));

                // The high nibble is the first hat of the pair and the low nibble the second. For
                // example, 0x21 gives HatSwitch2 = 2 and HatSwitch3 = 1. The next byte holds hats
                // 0 and 1 the same way.
                var temp = reader.ReadByte();
                joystickInputReport.HatSwitch2 = (EHatswitchDirection) (byte) (temp >> 4);
                joystickInputReport.HatSwitch3 = (EHatswitchDirection) (byte) (temp & 0x0F);

                temp = reader.ReadByte();
                joystickInputReport.HatSwitch0 = (EHatswitchDirection) (byte) (temp >> 4);
                joystickInputReport.HatSwitch1 = (EHatswitchDirection) (byte) (temp & 0x0F);

                // Last byte only uses 2 bits, so this also has to be read.
                joystickInputReport.Layer = (ELayer) (byte) (reader.ReadByte() & 0x03);

                joystickInputReport.Raw.LeftClutchX = reader.ReadInt16();
                joystickInputReport.Raw.LeftClutchY = reader.ReadInt16();
                joystickInputReport.Raw.RightClutchX = reader.ReadInt16();
                joystickInputReport.Raw.RightClutchY = reader.ReadInt16();

                joystickInputReport.Raw.LeftShifterX = reader.ReadInt16();
                joystickInputReport.Raw.LeftShifterY = reader.ReadInt16();
                joystickInputReport.Raw.RightShifterX = reader.ReadInt16();
                joystickInputReport.Raw.RightShifterY = reader.ReadInt16();
            }

            // Updated on the receiving thread, before subscribers are notified.
            ActiveLayer.Update(joystickInputReport.Layer);

            // Subscribers run on the thread pool, so slow handlers do not hold up report handling.
            // Their exceptions are logged instead of reaching the USB event.
            Task.Run(() =>
                     {
                             try
                             {
                                JoystickInputReportReceived?.Raise(joystickInputReport);
                             }
                             catch (Exception e)
                             {
                                 _instrumentation.ExceptionOccuredWhileExecutingJoystickInputReportEventHandler(e);
                             }
                     });
        }

        private void HandleRawDeviceRxReport(byte[] report)
        {
            using (var stream = new MemoryStream(report))
            using (var reader = new BinaryReader(stream))
            {
                // Skips the report ID byte. The next byte names the parameter group, and the
                // reader is handed on positioned just after it.
                stream.Position = 1;

                var messageGroup = (EParameterGroup) reader.ReadByte();

                // Groups that are not listed are ignored, and every configuration-related group
                // shares the one configuration interface.
                switch (messageGroup)
                {
                    case EParameterGroup.DeviceGeneric:
                    {
                        DeviceGenericInterface.ReadReport(reader);
                        break;
                    }

                    case EParameterGroup.PeerManagement:
                    {
                        PeerManagementInterface.ReadReport(reader);
                        break;
                    }

                    case EParameterGroup.SteerGeneric:
                    {
                        SteerGenericInterface.ReadReport(reader);
                        break;
                    }

                    case EParameterGroup.SteerConfig:
                    case EParameterGroup.SteerConfigDigitalInput:
                    case EParameterGroup.SteerConfigEncoder:
                    case EParameterGroup.SteerConfigShifterCalibration:
                    case EParameterGroup.SteerConfigClutchCalibration:
                    case EParameterGroup.SteerConfigClutch:
                    case EParameterGroup.SteerConfigSpline:
                    {
                        SteerConfigurationInterface.ReadReport(reader);
                        break;
                    }
                }
            }
        }

        #endregion

        #region Profile

        /// <summary>
        /// Every send below goes through the configuration interface and is counted on a
        /// BatchApply. The lock keeps two applies from interleaving their messages, for example one
        /// from ResetToDefaultSettings on the thread pool and one from SaveProfileToEeprom.
        /// </summary>
        private void ApplyProfile(SimWheelOneProfile profile)
        {
            BatchApply utility;
            // ReSharper disable once InconsistentlySynchronizedField
            lock (SteerConfigurationInterface)
            {
                // ReSharper disable once InconsistentlySynchronizedField
                SteerConfigurationInterface.DisposePendingMessageConfirmations();
                // Pending confirmations from earlier messages are dropped before the batch starts.
                // Each send is then counted with Increment, and Apply runs once all of them are
                // queued.
                utility = new BatchApply(SteerConfigurationInterface, 16, TimeSpan.FromSeconds(0.5));

                // The profile GUID goes first. Clutch and encoder settings follow, with the
                // Primary and Fn layers sent together in one message per item.
                SteerConfigurationInterface.SetGuid(profile.ProfileId);
                utility.Increment();

                EnumHelpers.ForEach<EClutchId>((clutchId) =>
                                               {
                                                   SteerConfigurationInterface.SetClutchConfiguration(profile[ELayer.Primary][clutchId], profile[ELayer.Fn][clutchId]);
                                                   utility.Increment();
                                               });

                EnumHelpers.ForEach<EEncoderId>((rotaryId) =>
                                                {
                                                    SteerConfigurationInterface.SetEncoderConfiguration(profile[ELayer.Primary][rotaryId], profile[ELayer.Fn][rotaryId]);
                                                    utility.Increment();
                                                });

                // Per layer, every digital input and every spline segment of every clutch is sent
                // separately. That gives 1 + C + E + L × (D + C × S) messages, for C clutches, E
                // encoders, L layers, D digital inputs and S segments.
                EnumHelpers.ForEach<ELayer>((layer) =>
                                            {
                                                EnumHelpers.ForEach<EDigitalInputId>((digitalInputId) =>
                                                                                     {
                                                                                         SteerConfigurationInterface.SetDigitalInputConfiguration(profile[layer][digitalInputId], layer);
                                                                                         utility.Increment();
                                                                                     });

                                                EnumHelpers.ForEach<EClutchId>((clutchId) =>
                                                                               {
                                                                                   var spline = profile[layer][clutchId].Spline;

                                                                                   EnumHelpers.ForEach<ESplineSegmentIndex>((splineIndex) =>
                                                                                                                            {
                                                                                                                                SteerConfigurationInterface.SetSplineConfiguration(clutchId, layer, spline[splineIndex]);
                                                                                                                                utility.Increment();
                                                                                                                            });
                                                                               });
                                            });

                utility.Apply();
            }
        }

        #endregion
    }
}
