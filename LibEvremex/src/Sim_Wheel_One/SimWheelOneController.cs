/*
 * Manages a USB HID device and the peer it reaches. It tracks connection through a guarded status
 * state machine, builds protocol interface objects once the device reports its protocol version,
 * parses incoming reports and hands them to those interfaces, and writes profiles out. Control
 * starts when USB connectivity changes. Detected is promoted straight to Normal, which requests
 * device information and peer discovery status. The information reply sets ProtocolVersion, which
 * rebuilds and initialises the interfaces. Two repeating timers poll peer and battery information,
 * but only while IsTransmissionToWheelPossible holds, the same gate SaveProfileToEeprom uses.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using LibEvremex.Enum;
using LibEvremex.Framework;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.Lib;
using LibEvremex.Sim_Wheel_One.Protocol;
using LibEvremex.Sim_Wheel_One.Protocol.Common;
using LibEvremex.Sim_Wheel_One.Protocol.Models;
using LibEvremex.Sim_Wheel_One.Protocol.Versions;
using LibEvremex.Sim_Wheel_One.USB;
using USBInterface;
using Timer = System.Timers.Timer;

namespace LibEvremex.Sim_Wheel_One
{
    public partial class SimWheelOneController : UsbDeviceController, IEvremexDevice
    {
        private readonly SimProfileController _simProfileController;
        private readonly SimWheelOneControllerInstrumentation _instrumentation;

        /// <summary>
        /// Fires every second from construction on; its handler asks for peer information only when
        /// IsTransmissionToWheelPossible holds.
        /// </summary>
        private readonly Timer _highFrequencyInformationPollingTimer;
        /// <summary>
        /// Fires every five seconds; its handler requests battery information under the same gate
        /// as the high-frequency timer.
        /// </summary>
        private readonly Timer _lowFrequencyInformationPollingTimer;
        /// <summary>
        /// Changed only through the DeviceStatus setter, which rejects any transition not listed in
        /// its table.
        /// </summary>
        private ESimDeviceStatus _deviceStatus;

        private static TimeSpan _highFrequencyPollingInterval = TimeSpan.FromSeconds(1);
        private static TimeSpan _lowFrequencyPollingInterval = TimeSpan.FromSeconds(5);

        private Thread _telemetryDemoThread;
        /// <summary>
        /// Volatile so the demo loop sees the write from StopTelemetryDemo on another thread; the
        /// flag is both the start guard and the loop condition.
        /// </summary>
        private volatile bool _shouldTelemetryDemo;
        /// <summary>
        /// Milliseconds slept between LED frames in the demo loop.
        /// </summary>
        private const int TELEMETRY_DEMO_INTERVAL = 100;

        public string DeviceName => "One Steering Wheel";

        public int UsbVendorId => 0x30B7;

        public int UsbProductId => 0x1008;

        public SimWheelOneProfile ActiveProfile => _simProfileController.ActiveProfile.SimWheelOne;

        public ObservableValue<EProtocolStatus> ProtocolStatus { get; } = new ObservableValue<EProtocolStatus>(EProtocolStatus.NoDevice);

        public ObservableValue<EProtocolVersion> ProtocolVersion { get; } = new ObservableValue<EProtocolVersion>(EProtocolVersion.Initial);

        public EventWrapper<ESimDeviceStatus> DeviceStatusChanged { get; } = new EventWrapper<ESimDeviceStatus>();

        public EventWrapper<JoystickInputReport> JoystickInputReportReceived { get; } = new EventWrapper<JoystickInputReport>();

        public ObservableValue<ELayer> ActiveLayer { get; } = new ObservableValue<ELayer>(ELayer.Primary);

        public ObservableValue<string> FirmwareVersion { get; } = new ObservableValue<string>(string.Empty);

        public IDongleGenericInterface DongleGenericInterface { get; private set; }

        public IPeerManagementInterface PeerManagementInterface { get; private set; }

        public ISteerGenericInterface SteerGenericInterface { get; private set; }

        public ISteerConfigurationInterface SteerConfigurationInterface { get; private set; }

        public ITelemetryInterface TelemetryInterface { get; private set; }

        /// <summary>
        /// A single instance is reused for every joystick report: the parser overwrites its fields
        /// in place and passes this same object to subscribers.
        /// </summary>
        private readonly JoystickInputReport _joystickInputReport = new JoystickInputReport();

        public SimWheelOneController(SimProfileController simProfileController)
        {
            _simProfileController = simProfileController;
            _instrumentation = new SimWheelOneControllerInstrumentation();

            // Protocol version changes rebuild the interface objects; see SwitchProtocolVersions.
            ProtocolVersion.Observe(HandleDongleProtocolVersionChanged);
            ProtocolStatus.Observe(_instrumentation.ProtocolStatusChanged);
            ProtocolVersion.Observe(OnProtocolVersionChanged);
            // Device information replies feed ProtocolVersion and FirmwareVersion. Config database
            // readiness triggers a full wheel read, and any loss of the peer connection clears
            // cached wheel state.
            DongleGenericInterface.DongleDeviceInformation.Observe(HandleDongleDeviceInformationReceived);
            SteerConfigurationInterface.SteerConfigDbStatus.Observe(HandleSteerConfigDbStatusChanged);
            PeerManagementInterface.PeerDiscoveryStatus.Observe(HandlePeerDiscoveryStatusChanged);

            // Both timers are enabled with AutoReset, so they keep ticking for the controller's
            // lifetime; their handlers do nothing until transmission to the wheel is possible.
            _highFrequencyInformationPollingTimer =
                new Timer(_highFrequencyPollingInterval.TotalMilliseconds)
                {
                    AutoReset = true,
                    Enabled = true,
                };

            _lowFrequencyInformationPollingTimer =
                new Timer(_lowFrequencyPollingInterval.TotalMilliseconds)
                {
                    AutoReset = true,
                    Enabled = true,
                };

            // USB connect and disconnect drive the status machine; rejected outgoing messages are
            // only logged.
            IsUsbDeviceConnectedHasChanged.Subscribe(OnUsbDeviceConnectivityChanged);
            MessageRejected.Subscribe(HandleUsbMessageRejected);
            // HandleDeviceStatusChanged reacts to each accepted status, including the ones it sets
            // itself.
            DeviceStatusChanged.Subscribe(HandleDeviceStatusChanged);

            _highFrequencyInformationPollingTimer.Elapsed += HandleHighFrequencyInformationPollingTimerElapsed;
            _lowFrequencyInformationPollingTimer.Elapsed += HandleLowFrequencyInformationPollingTimerElapsed;
        }

        /// <summary>
        /// Null messages are ignored. The raw protocol number is cast straight to EProtocolVersion,
        /// so values outside the enum still reach ProtocolVersion; SwitchProtocolVersions maps
        /// those to Release.
        /// </summary>
        private void HandleDongleDeviceInformationReceived(in DongleDeviceInformationMessage dongleDeviceInformation)
        {
            if (dongleDeviceInformation is null)
            {
                return;
            }

            ProtocolVersion.Update(
                (EProtocolVersion)dongleDeviceInformation.ProtocolVersion.AsUint);

            FirmwareVersion.Update(
                dongleDeviceInformation.DeviceVersion.AsString);
        }

        private void HandleDongleProtocolVersionChanged(in EProtocolVersion value)
        {
            SwitchProtocolVersions(value);
        }

        private void HandleUsbMessageRejected(byte[] t)
        {
            _instrumentation.UsbMessageRejectedByDevice(t);
        }

        /// <summary>
        /// Battery polling is skipped unless the status is Normal, the peer is connected and the
        /// config database is ready.
        /// </summary>
        private void HandleLowFrequencyInformationPollingTimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (!IsTransmissionToWheelPossible)
            {
                return;
            }

            SteerGenericInterface.RequestBatteryInfo();
        }

        private void HandleHighFrequencyInformationPollingTimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (!IsTransmissionToWheelPossible)
            {
                return;
            }

            PeerManagementInterface.RequestPeerInfo();
        }

        /// <summary>
        /// Any status other than Ready is ignored, so a full read is requested each time Ready is
        /// reported. For example, HandlePeerDiscoveryStatusChanged resets the status to
        /// NotInitialized, and the wheel later reports Ready again.
        /// </summary>
        private void HandleSteerConfigDbStatusChanged(in ESteerConfigDbStatus configDbStatus)
        {
            if (configDbStatus != ESteerConfigDbStatus.Ready)
            {
                return;
            }

            RequestWheelInformation();
        }

        /// <summary>
        /// The setter is a transition table. The switch reads the current status and accepts value
        /// only if it is listed under that status. Anything else is dropped silently with no event,
        /// for example Normal to Detected or Disconnected during FirmwareUpdateInProgress. The
        /// field is updated before Raise, so handlers that set DeviceStatus again start from the
        /// new state.
        /// </summary>
        public ESimDeviceStatus DeviceStatus
        {
            get => _deviceStatus;
            private set
            {
                if (_deviceStatus == value) return;
                var valid = false;

                switch (DeviceStatus)
                {
                    case ESimDeviceStatus.NotConnected:
                        switch (value)
                        {
                            case ESimDeviceStatus.Detected:
                            case ESimDeviceStatus.FirmwareUpdateInProgress:
                            case ESimDeviceStatus.BootedToBootloader:
                                valid = true;
                                break;
                        }
                        break;
                    case ESimDeviceStatus.Disconnected:
                        switch (value)
                        {
                            case ESimDeviceStatus.Detected:
                                valid = true;
                                break;
                        }
                        break;
                    case ESimDeviceStatus.Detected:
                        switch (value)
                        {
                            case ESimDeviceStatus.Disconnected:
                            case ESimDeviceStatus.Normal:
                            case ESimDeviceStatus.UnsupportedFirmwareDetected:
                                valid = true;
                                break;
                        }
                        break;
                    case ESimDeviceStatus.Normal:
                        switch (value)
                        {
                            case ESimDeviceStatus.Disconnected:
                            case ESimDeviceStatus.CalibrationInProgress:
                            case ESimDeviceStatus.FirmwareUpdateInProgress:
                                valid = true;
                                break;
                        }
                        break;
                    case ESimDeviceStatus.CalibrationInProgress:
                        switch (value)
                        {
                            case ESimDeviceStatus.Disconnected:
                            case ESimDeviceStatus.Normal:
                                valid = true;
                                break;
                        }
                        break;
                    case ESimDeviceStatus.FirmwareUpdateInProgress:
                        switch (value)
                        {
                            case ESimDeviceStatus.FirmwareUpdateDone:
                            case ESimDeviceStatus.BootedToBootloader:
                                valid = true;
                                break;
                        }
                        break;
                    case ESimDeviceStatus.FirmwareUpdateDone:
                        switch (value)
                        {
                            case ESimDeviceStatus.Disconnected:
                            case ESimDeviceStatus.Detected:
                            case ESimDeviceStatus.NotConnected:
                            case ESimDeviceStatus.UnsupportedFirmwareDetected:
                            case ESimDeviceStatus.BootedToBootloader:
                                valid = true;
                                break;
                        }
                        break;
                    case ESimDeviceStatus.UnsupportedFirmwareDetected:
                        switch (value)
                        {
                            case ESimDeviceStatus.Disconnected:
                            case ESimDeviceStatus.FirmwareUpdateInProgress:
                                valid = true;
                                break;
                        }
                        break;
                    case ESimDeviceStatus.BootedToBootloader:
                        switch (value)
                        {
                            case ESimDeviceStatus.Disconnected:
                            case ESimDeviceStatus.FirmwareUpdateInProgress:
                            case ESimDeviceStatus.FirmwareUpdateDone:
                                valid = true;
                                break;
                        }
                        break;
                }

                if (valid)
                {
                    _deviceStatus = value;
                    DeviceStatusChanged.Raise(_deviceStatus);
                }
            }
        }

        public bool IsNormallyAvailable => _deviceStatus is ESimDeviceStatus.Normal;

        /// <summary>
        /// All three must hold: status Normal, peer discovery Connected, and config database Ready.
        /// The polling timers and SaveProfileToEeprom use this as their gate.
        /// </summary>
        public bool IsTransmissionToWheelPossible => (_deviceStatus is ESimDeviceStatus.Normal)
                                                     && (PeerManagementInterface.PeerDiscoveryStatus.GetValue() is EPeerDiscoveryStatus.Connected)
                                                     && SteerConfigurationInterface.SteerConfigDbStatus.GetValue() is ESteerConfigDbStatus.Ready;
        /// <summary>
        /// Works from the current DeviceStatus, not the argument. Setting Normal here raises
        /// DeviceStatusChanged again, so one connect runs this twice. The first pass moves Detected
        /// to Normal; the second, Normal branch then requests device information and discovery
        /// status. The same requests go out when calibration returns to Normal.
        /// </summary>
        private void HandleDeviceStatusChanged(ESimDeviceStatus status)
        {
            switch (DeviceStatus)
            {
                case ESimDeviceStatus.Detected:
                    DeviceStatus = ESimDeviceStatus.Normal;
                    break;
                case ESimDeviceStatus.Normal:
                    DongleGenericInterface.RequestDeviceInformation();
                    PeerManagementInterface.RequestDiscoveryStatus();
                    break;
            }
        }

        /// <summary>
        /// Connected leaves state alone. Every other status marks the config database
        /// NotInitialized and clears peer, battery, LED brightness and GUID, which closes
        /// IsTransmissionToWheelPossible until the wheel is ready again.
        /// </summary>
        private void HandlePeerDiscoveryStatusChanged(in EPeerDiscoveryStatus status)
        {
            if (status == EPeerDiscoveryStatus.Connected)
            {
                return;
            }

            SteerConfigurationInterface.SteerConfigDbStatus.Update(ESteerConfigDbStatus.NotInitialized);
            PeerManagementInterface.Peer.Update(null);
            SteerGenericInterface.BatteryInfo.Update(null);
            SteerConfigurationInterface.LedBrightness.Update(null);
            SteerConfigurationInterface.Guid.Update(System.Guid.Empty);
        }

        /// <summary>
        /// Requests peer info, battery, output enable flags, GUID, LED brightness and the whole
        /// configuration in one burst.
        /// </summary>
        private void RequestWheelInformation()
        {
            PeerManagementInterface.RequestPeerInfo();
            SteerGenericInterface.RequestBatteryInfo();
            SteerGenericInterface.RequestPrimarySecondaryOutputsEnabled();
            SteerConfigurationInterface.RequestGuid();
            SteerConfigurationInterface.RequestLedBrightness();
            SteerConfigurationInterface.RequestAll();
        }

        /// <summary>
        /// Connect asks for Detected and disconnect for Disconnected. The setter decides whether
        /// each transition applies, so a disconnect during a firmware update leaves the status
        /// unchanged.
        /// </summary>
        private void OnUsbDeviceConnectivityChanged(bool deviceIsConnected)
        {
            DeviceStatus = deviceIsConnected ? ESimDeviceStatus.Detected : ESimDeviceStatus.Disconnected;
        }

        /// <summary>
        /// Starts a background thread that animates the LEDs until StopTelemetryDemo is called. A
        /// second call while the flag is set returns at once, and the background flag keeps the
        /// thread from holding the process open.
        /// </summary>
        public void StartTelemetryDemo()
        {
            if (_shouldTelemetryDemo)
            {
                return;
            }

            _shouldTelemetryDemo = true;

            _telemetryDemoThread = new Thread(TelemetryDemoThread_Body)
            {
                IsBackground = true
            };

            _telemetryDemoThread.Start();
        }

        private void TelemetryDemoThread_Body()
        {
            // Six colours rotate across nine LEDs.
            var colors = new[]
            {
                ELedColor.Red,
                ELedColor.Yellow,
                ELedColor.Green,
                ELedColor.Cyan,
                ELedColor.Blue,
                ELedColor.Magenta,
            };

            var idx = 0;
            var theta = 0.0;

            while (_shouldTelemetryDemo)
            {
                // Very simple and sub-optimal effect.
                // This function follows a simple sine function and tries to remap
                // values in a way which would cause slower switching in the beginning and end of the cycle
                // and quicker switching in the middle of the cycle.
                // It doesn't map into the actual motion in a real race, but at least it's smooth.
                var value = Math.Pow((Math.Sin(theta) + 1) / 2, 1.5);
                // Maps the 0..1 curve onto 1..31, and the byte cast then truncates. Worked
                // example: theta 0 gives ((0+1)/2)^1.5 ≈ 0.354, so 1 + 10.6 becomes byte 11. Theta
                // π/2 gives 31, and theta 3π/2 gives 1.
                value = 1 + (value * 30);

                // Steps of 0.1 rad give about 63 frames per cycle, roughly 6.3 s at 100 ms per
                // frame. The wrap keeps theta from growing without bound.
                theta += 0.1;
                if (theta > 2 * Math.PI)
                {
                    theta -= 2 * Math.PI;
                }

                var leds = new ELedColor[9];
                for (var i = 0; i < 9; i++)
                {
                    // LED i takes colour (i + idx) mod 6, so LEDs 0 and 6, 1 and 7, and 2 and 8
                    // always match. With idx 1, LED 0 is Yellow and LED 5 is Red.
                    leds[i] = colors[(i + idx) % colors.Length];
                }

                TelemetryInterface.SetLeds((byte)value, leds[0], leds[1], leds[2], leds[3], leds[4], leds[5], leds[6],
                    leds[7], leds[8]);

                Thread.Sleep(TELEMETRY_DEMO_INTERVAL);
                // Advancing idx shifts the pattern by one LED per frame, and it repeats every six
                // frames.
                idx = (idx + 1) % colors.Length;
            }

            // After finished, turn off
            TelemetryInterface.SetLeds(0, ELedColor.Off, ELedColor.Off, ELedColor.Off, ELedColor.Off, ELedColor.Off,
                ELedColor.Off, ELedColor.Off, ELedColor.Off, ELedColor.Off);
        }

        /// <summary>
        /// Only clears the flag. The thread finishes its current frame and sleep, then sends the
        /// all-off frame and exits.
        /// </summary>
        public void StopTelemetryDemo()
        {
            _shouldTelemetryDemo = false;
        }

        /// <summary>
        /// Initializing is reported first, and Ready only after every interface's Init has run.
        /// </summary>
        private void SwitchProtocolVersions(EProtocolVersion version)
        {
            ProtocolStatus.Update(EProtocolStatus.Initializing);

            _instrumentation.SwitchingProtocolVersions(version);

            // Protocol numbers the enum does not define are logged and treated as Release.
            if (!System.Enum.IsDefined(typeof(EProtocolVersion), version))
            {
                _instrumentation.UnexpectedProtocolVersionEncountered((uint)version, EProtocolVersion.Release);
                version = EProtocolVersion.Release;
            }

            // Cases fall through with goto. Initial creates all five V1 interfaces and then
            // initialises them. Dev2 and Release replace only the steering configuration interface
            // with V2, then initialise. Dev1 initialises whatever objects are already assigned. So
            // after Initial then Release, the dongle, peer, steering and telemetry interfaces
            // remain the V1 objects.
            switch (version)
            {
                case EProtocolVersion.Initial:
                    DongleGenericInterface = new DongleGenericInterfaceV1(this);
                    PeerManagementInterface = new PeerManagementInterfaceV1(this);
                    SteerConfigurationInterface = new SteerConfigurationInterfaceV1(this);
                    SteerGenericInterface = new SteerGenericInterfaceV1(this);
                    TelemetryInterface = new TelemetryInterfaceV1(this);
                    goto case EProtocolVersion.Dev1;
                case EProtocolVersion.Dev2:
                case EProtocolVersion.Release:
                    // A V1 object that can upgrade itself supplies the V2 instance; otherwise a
                    // new V2 is built.
                    SteerConfigurationInterface = Upgrade(SteerConfigurationInterface,
                        () => new SteerConfigurationInterfaceV2(this));
                    goto case EProtocolVersion.Dev1;
                case EProtocolVersion.Dev1:
                    DongleGenericInterface.Init();
                    PeerManagementInterface.Init();
                    SteerConfigurationInterface.Init();
                    SteerGenericInterface.Init();
                    TelemetryInterface.Init();

                    ProtocolStatus.Update(EProtocolStatus.Ready);
                    break;
                // Reached only by a defined EProtocolVersion member that has no case here.
                default:
                    throw new ArgumentOutOfRangeException(nameof(version), version, null);
            }
        }

        /// <summary>
        /// Returns the result of Upgrade if the old object implements IUpgradable&lt;TNew&gt;.
        /// Otherwise the factory builds a fresh one, including when upgrade is null, since the
        /// is-pattern fails on null. The TNew : TOld constraint lets the result be stored back into
        /// a TOld-typed property.
        /// </summary>
        private static TNew Upgrade<TOld, TNew>(TOld upgrade, in Func<TNew> fallbackFactory) where TNew : TOld
        {
            return upgrade is IUpgradable<TNew> upgradable
                ? upgradable.Upgrade()
                : fallbackFactory.Invoke();
        }

        /// <summary>
        /// Byte 0 is the report ID. Empty reports are dropped and unknown IDs ignored. Any
        /// exception from parsing, such as a report too short for its layout, is logged instead of
        /// escaping this handler.
        /// </summary>
        protected override void HandleUsbDeviceInputReport(object sender, ReportEventArgs e)
        {
            var report = e.Data;

            if (report.Length == 0)
            {
                return;
            }

            try
            {
                switch ((EReportId)report[0])
                {
                    case EReportId.JoystickInput:
                        HandleRawJoystickInputReport(report);
                        break;
                    case EReportId.DongleRx:
                        HandleRawDongleRxReport(report);
                        break;
                }
            }
            catch (Exception exception)
            {
                _instrumentation.ExceptionOccuredWhileHandlingIncomingMessage(exception);
            }
        }

        /// <summary>
        /// Only queues the bytes on the base class's TxQueue.
        /// </summary>
        public void SendReport(in byte[] report)
        {
            TxQueue.Enqueue(report);
        }

        /// <summary>
        /// After the ID, read little-endian: eight unsigned 16-bit axes, 128 button bits in 16
        /// bytes, two hat bytes, one layer byte and eight signed 16-bit raw values, 52 bytes in
        /// all. If the report ends before a multi-byte read, EndOfStreamException is thrown and the
        /// caller logs it.
        /// </summary>
        private void HandleRawJoystickInputReport(in byte[] report)
        {
            using (var stream = new MemoryStream(report))
            using (var br = new BinaryReader(stream))
            {
                br.ReadByte(); // skip report id

                _joystickInputReport.X = br.ReadUInt16();
                _joystickInputReport.Y = br.ReadUInt16();
                _joystickInputReport.Z = br.ReadUInt16();
                _joystickInputReport.RX = br.ReadUInt16();
                _joystickInputReport.RY = br.ReadUInt16();
                _joystickInputReport.RZ = br.ReadUInt16();
                _joystickInputReport.Slider0 = br.ReadUInt16();
                _joystickInputReport.Slider1 = br.ReadUInt16();

                // BitArray treats bit 0 of the first byte as button 0, so bit 2 of the second byte
                // is button 10.
                _joystickInputReport.Buttons = new BitArray(br.ReadBytes(16));

                // High nibble first, then low: a byte 0x21 gives HatSwitch2 = 2 and HatSwitch3 =
                // 1. The next byte fills HatSwitch0 and HatSwitch1 the same way.
                var nibbles = br.ReadByte();
                _joystickInputReport.HatSwitch2 = (EHatswitchDirection)(nibbles >> 4);
                _joystickInputReport.HatSwitch3 = (EHatswitchDirection)(nibbles & 0xF);

                nibbles = br.ReadByte();
                _joystickInputReport.HatSwitch0 = (EHatswitchDirection)(nibbles >> 4);
                _joystickInputReport.HatSwitch1 = (EHatswitchDirection)(nibbles & 0xF);

                // Only the low two bits carry the layer; the rest of the byte is discarded.
                _joystickInputReport.Layer = (ELayer)(br.ReadByte() & 0x3);

                _joystickInputReport.Raw.LeftClutchX = br.ReadInt16();
                _joystickInputReport.Raw.LeftClutchY = br.ReadInt16();
                _joystickInputReport.Raw.RightClutchX = br.ReadInt16();
                _joystickInputReport.Raw.RightClutchY = br.ReadInt16();
                _joystickInputReport.Raw.LeftShifterX = br.ReadInt16();
                _joystickInputReport.Raw.LeftShifterY = br.ReadInt16();
                _joystickInputReport.Raw.RightShifterX = br.ReadInt16();
                _joystickInputReport.Raw.RightShifterY = br.ReadInt16();
            }

            // Updated on the reading thread before subscribers are notified.
            ActiveLayer.Update(_joystickInputReport.Layer);

            // Handlers run on the thread pool so subscribers do not hold up report parsing; their
            // exceptions are logged rather than left inside the task.
            Task.Run(() =>
            {
                try
                {
                    JoystickInputReportReceived?.Raise(_joystickInputReport);
                }
                catch (Exception ex)
                {
                    _instrumentation.ExceptionOccuredWhileExecutingJoystickInputReportEventHandler(ex);
                }
            });
        }

        /// <summary>
        /// Byte 1 selects the parameter group, and the chosen interface reads its payload from byte
        /// 2 on through the shared reader. Groups with no case are dropped. The seven configuration
        /// and telemetry-configuration groups all go to the steering configuration interface.
        /// </summary>
        private void HandleRawDongleRxReport(byte[] report)
        {
            using (var stream = new MemoryStream(report))
            using (var br = new BinaryReader(stream))
            {
                br.BaseStream.Position = 1;  // skip report id

                var group = (EParameterGroup)br.ReadByte();

                switch (group)
                {
                    case EParameterGroup.DONGLE_GENERIC:
                        DongleGenericInterface.ReadReport(in br);
                        break;
                    case EParameterGroup.PEER_MANAGEMENT:
                        PeerManagementInterface.ReadReport(in br);
                        break;
                    case EParameterGroup.STEER_GENERIC:
                        SteerGenericInterface.ReadReport(in br);
                        break;
                    case EParameterGroup.STEER_CONFIG_MOZA:
                    case EParameterGroup.STEER_CONFIG_CALIBRATION:
                    case EParameterGroup.STEER_CONFIG_INPUTS:
                    case EParameterGroup.STEER_CONFIG_OUTPUTS:
                    case EParameterGroup.TELEMETRY_CONFIG:
                    case EParameterGroup.TELEMETRY_CONFIG_LAP:
                    case EParameterGroup.TELEMETRY_CONFIG_THRESHOLD:
                        SteerConfigurationInterface.ReadReport(in br);
                        break;
                }
            }
        }

        /// <summary>
        /// Selects the SimWheelOne section of a profile and returns it typed as object.
        /// </summary>
        public object GetMyProfile(SimProfile simProfile)
        {
            return simProfile.SimWheelOne;
        }

        public Guid GetMyProfileId(SimProfile simProfile)
        {
            return simProfile.SimWheelOne.ProfileId;
        }

        /// <summary>
        /// Assigns the source's SimWheelOne section to the target; other sections of the target are
        /// left as they are.
        /// </summary>
        public void UpdateMyProfile(SimProfile simProfileTarget, SimProfile simProfileSource)
        {
            simProfileTarget.SimWheelOne = simProfileSource.SimWheelOne;
        }

        /// <summary>
        /// Re-enables primary and secondary outputs, overwrites the active profile with defaults,
        /// and then sends that profile to the wheel.
        /// </summary>
        public void ResetToDefaultSettings()
        {
            SteerGenericInterface.SetPrimaryOutputsDisabled(false);
            SteerGenericInterface.SetSecondaryOutputsDisabled(false);

            ActiveProfile.LoadDefaultSettings();
            ApplyProfile(ActiveProfile);
        }

        /// <summary>
        /// Three guards each log and return without sending: a null profile, a wheel not ready for
        /// transmission, and a profile without a SimWheelOne section.
        /// </summary>
        public void SaveProfileToEeprom(SimProfile simProfile)
        {
            if (simProfile is null)
            {
                _instrumentation.CanNotSaveNullProfile();
                return;
            }

            if (!IsTransmissionToWheelPossible)
            {
                _instrumentation.WheelNotReadyToSaveProfile();
                return;
            }

            var simWheelOneProfile = simProfile.SimWheelOne;
            if (simWheelOneProfile is null)
            {
                _instrumentation.ProfileDoesNotContainValidSimWheelOneProfile(simProfile);
                return;
            }

            ApplyProfile(simWheelOneProfile);
        }

        /// <summary>
        /// Sends the GUID, then clutch and encoder settings for both layers per call, then, per
        /// layer, every digital input and every spline segment of every clutch. Each setter call is
        /// followed by batchApply.Increment, and Apply runs once at the end; the GUID call is not
        /// counted.
        /// </summary>
        private void ApplyProfile(SimWheelOneProfile profile)
        {
            var batchApply = new BatchApply(SteerConfigurationInterface, 16, TimeSpan.FromSeconds(1));
            SteerConfigurationInterface.SetGuid(profile.ProfileId);

            EnumHelpers.ForEach<EClutchId>(clutchId =>
            {
                SteerConfigurationInterface.SetClutchConfiguration(
                    profile[ELayer.Primary][clutchId],
                    profile[ELayer.Fn][clutchId]);
                batchApply.Increment();
            });
            EnumHelpers.ForEach<EEncoderId>(encoderId =>
            {
                SteerConfigurationInterface.SetEncoderConfiguration(
                    profile[ELayer.Primary][encoderId],
                    profile[ELayer.Fn][encoderId]);
                batchApply.Increment();
            });
            EnumHelpers.ForEach<ELayer>(layer =>
            {
                EnumHelpers.ForEach<EDigitalInputId>(digitalInputId =>
                {
                    SteerConfigurationInterface.SetDigitalInputConfiguration(profile[layer][digitalInputId], layer);
                    batchApply.Increment();
                });
                EnumHelpers.ForEach<EClutchId>(clutchId =>
                {
                    // Each clutch's spline is sent one segment per call, keyed by clutch, layer
                    // and segment index.
                    var spline = profile[layer][clutchId].Spline;
                    EnumHelpers.ForEach<ESplineSegmentIndex>(splineIndex =>
                    {
                        SteerConfigurationInterface.SetSplineConfiguration(clutchId, layer, spline[splineIndex]);
                        batchApply.Increment();
                    });
                });
            });
            batchApply.Apply();
        }
    }
}
