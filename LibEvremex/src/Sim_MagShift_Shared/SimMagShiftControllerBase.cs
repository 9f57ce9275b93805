/*
 * Drives a USB HID device that exchanges 64-byte reports. HandleData reads the report id in byte 0
 * and routes each inbound report to the button, generic-response or raw-input path. Generic
 * responses are split again by report type. Command-list entries update device status, firmware
 * version, product info, profile id parts, output state and the raw-input flag. The
 * change-checking setters raise events only on real changes. Outbound commands are serialised into
 * zeroed 64-byte buffers and passed to the inherited SendCommand(byte[]). Processing a generic
 * response releases the inherited _hidTransmitDataSemaphore when _responsePending is set, which
 * lets a waiting transmit continue.
 */
#region

using LibEvremex.Framework;
using System;
using System.Collections;
using System.IO;
using System.Threading.Tasks;
using LibEvremex.Sim_MagShift_Shared.Enum;
using USBInterface;
using LibEvremex.Interface;
using LibEvremex.Enum;

#endregion

namespace LibEvremex.Sim_MagShift_Shared
{
    public abstract class SimMagShiftControllerBase : UsbFirmwareUpdateBase, IFirmwareRebootable, IEvremexDevice
    {
        /// <summary>
        /// Every outbound buffer in this class is allocated at this size. Bytes after the written
        /// fields stay zero.
        /// </summary>
        private const int SimMagshiftUsbHidReportSize = 64;
        private const int HidReportIdOffset = 0;
        private const int HidReportTypeOffset = 1;
        /// <summary>
        /// The button payload starts right after the one-byte report id, because gamepad reports
        /// carry no report-type byte.
        /// </summary>
        private const int HidGamepadInputReportPayloadOffset = 1;
        /// <summary>
        /// 16 bytes become a 128-bit BitArray, one bit per button.
        /// </summary>
        private const int GamepadInputReportPayloadSize = 16;
        private const byte PayloadSizeOfOne = 1;
        private const byte PayloadSizeOfEight = 8;
        private const ushort NoData = 0;

        protected const int HidSingleCommandReportPayloadSize = 2;
        protected const int HidRawInputReportDataOffset = 1;
        /// <summary>
        /// Generic responses place the report id in byte 0 and the report type in byte 1, so their
        /// payload starts at byte 2.
        /// </summary>
        protected const int HidGenericInterfaceResponseReportPayloadOffset = 2;

        /// <summary>
        ///     Event triggered when a button input report has been received.
        /// </summary>
        public readonly EventWrapper<BitArray> ButtonInputReportReceived;

        /// <summary>
        ///     Event triggered when the magswitch output status has changed.
        /// </summary>
        public readonly EventWrapper OutputStateChanged;

        /// <summary>
        ///     Event triggered when the raw input status has changed.
        /// </summary>
        public readonly EventWrapper RawInputEnabledChanged;

        protected readonly EventWrapper RawInputsStateChanged;

        private bool _isRawInputEnabled;
        private EOutputState _outputState;

        protected SimProfileController SimProfileController;

        /// <summary>
        /// These subscriptions tie the device's life cycle to this class. Connection changes and
        /// status changes go to the handlers. A new firmware major number reported in a command
        /// list triggers ValidateFirmwareVersion.
        /// </summary>
        protected SimMagShiftControllerBase(string deviceName, int usbVendorId, int usbProductId, int supportedFirmwareApiNumber, int usbCommandIdRequestData, int usbCommandIdVersionMajorNumber, int usbCommandIdVersionMinor, int usbCommandIdVersionRevision, int usbCommandIdProductNumber, int usbCommandIdProductType) : base(deviceName, supportedFirmwareApiNumber, usbCommandIdRequestData, usbCommandIdVersionMajorNumber, usbCommandIdVersionMinor, usbCommandIdVersionRevision, usbCommandIdProductNumber, usbCommandIdProductType)
        {
            UsbVendorId = usbVendorId;
            UsbProductId = usbProductId;
            ButtonInputReportReceived = new EventWrapper<BitArray>();
            RawInputsStateChanged = new EventWrapper();
            RawInputEnabledChanged = new EventWrapper();
            OutputStateChanged = new EventWrapper();

            IsUsbDeviceConnectedHasChanged.Subscribe(HandleIsUsbDeviceConnectedHasChanged);
            DeviceStatusChanged.Subscribe(_ => HandleDeviceStatusChanged());
            FirmwareVersionMajorNumberChanged.Subscribe(_ => ValidateFirmwareVersion());
        }

        /// <summary>
        /// The setter raises RawInputEnabledChanged only when the value actually changes. Repeated
        /// reports of the same state stay silent.
        /// </summary>
        public bool IsRawInputEnabled
        {
            get => _isRawInputEnabled;
            protected set
            {
                if (_isRawInputEnabled == value)
                    return;
                _isRawInputEnabled = value;
                RawInputEnabledChanged.Raise();
            }
        }

        /// <summary>
        /// This is set only from HID_CMD_OUTPUT_DISABLED entries in command-list reports, and
        /// raises OutputStateChanged only on a change.
        /// </summary>
        public EOutputState OutputState
        {
            get => _outputState;
            private set
            {
                if (_outputState == value)
                    return;

                _outputState = value;
                OutputStateChanged.Raise();
            }
        }

        /// <summary>
        /// Subclasses decode the device-specific layouts here. HandleData calls this for RawInput
        /// reports.
        /// </summary>
        protected abstract void ProcessRawInputReport(ReportEventArgs report);

        /// <summary>
        /// This is called for generic responses whose report type is MAGSHIFT_INPUT_SETTINGS.
        /// </summary>
        protected abstract void ProcessInputSettingsReport(ReportEventArgs report);

        /// <summary>
        /// This receives one of the eight 16-bit parts of the active profile id as the HID_CMD_ID_0
        /// to HID_CMD_ID_7 entries arrive.
        /// </summary>
        protected abstract void SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex index, ushort value);

        /// <summary>
        /// Exceptions caught in command-list parsing and in the send paths are passed here instead
        /// of being rethrown.
        /// </summary>
        protected readonly SimMagShiftControllerInstrumentation<SimMagShiftControllerBase>
            Instrumentation = new SimMagShiftControllerInstrumentation<SimMagShiftControllerBase>();

        public void RebootIntoBootloader()
        {
            SendCommand(ESimMagShiftCommand.HID_CMD_START_BOOTLOADER, NoData);
        }

        /// <summary>
        /// Only byte 0 is read here. Report ids other than the three handled ones are ignored
        /// without any action.
        /// </summary>
        protected override void HandleData(object s, ReportEventArgs report)
        {
            using var memoryStream = new MemoryStream(report.Data);
            using var binaryReader = new BinaryReader(memoryStream);
            binaryReader.BaseStream.Position = HidReportIdOffset;
            var reportId = (EReportId)binaryReader.ReadByte();

            switch (reportId)
            {
                case EReportId.GamepadInput:
                    ProcessButtonInputReport(report);
                    break;

                case EReportId.GenericInterfaceResponse:
                    ProcessGenericInterfaceResponseReport(report);
                    break;

                case EReportId.RawInput:
                    ProcessRawInputReport(report);
                    break;
            }
        }

        /// <summary>
        /// BitArray maps bit 0 of the first byte to index 0. For example, a first payload byte of
        /// 0x05 sets indices 0 and 2. The event is raised on a thread-pool task, so subscribers run
        /// off the receive path. Any exception they throw is discarded.
        /// </summary>
        private void ProcessButtonInputReport(ReportEventArgs report)
        {
            try
            {
                using var memoryStream = new MemoryStream(report.Data);
                using var binaryReader = new BinaryReader(memoryStream);
                binaryReader.BaseStream.Position = HidGamepadInputReportPayloadOffset;
                var buttons = new BitArray(binaryReader.ReadBytes(GamepadInputReportPayloadSize));

                Task.Run(() =>
                {
                    try
                    {
                        ButtonInputReportReceived.Raise(buttons);
                    }
                    catch
                    {
                    }
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads the report type at byte 1 and dispatches on it. The semaphore is released only
        /// after the report has been processed. A sender waiting for this response therefore sees
        /// the updated properties. If reading or processing throws, the catch swallows the
        /// exception, and both the pending flag and the semaphore stay as they were.
        /// </summary>
        private void ProcessGenericInterfaceResponseReport(ReportEventArgs report)
        {
            try
            {
                using var memoryStream = new MemoryStream(report.Data);
                using var binaryReader = new BinaryReaderBigEndian(memoryStream);
                binaryReader.BaseStreamPosition = HidReportTypeOffset;
                var reportType = (EReportType?)binaryReader.ReadByte() ??
                                 throw new Exception("Faild to read the report type.");

                switch (reportType)
                {
                    case EReportType.COMMAND_LIST:
                        ProcessCommandListReport(report);
                        break;

                    case EReportType.MAGSHIFT_INPUT_SETTINGS:
                        ProcessInputSettingsReport(report);
                        break;
                }

                // Unsolicited responses leave the semaphore alone, so it is released only once per
                // pending request.
                if (!_responsePending)
                    return;

                _hidTransmitDataSemaphore.Release();
                _responsePending = false;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The payload is a count byte at offset 2, followed by that many 3-byte entries. Each
        /// entry is a command id and a big-endian ushort value. For example, count 2 with entries
        /// [VERSION_MAJOR, 00 03] and [VERSION_MINOR, 00 01] sets major 3 and minor 1.
        /// </summary>
        private void ProcessCommandListReport(ReportEventArgs report)
        {
            try
            {
                using var memoryStream = new MemoryStream(report.Data);
                using var binaryReader = new BinaryReaderBigEndian(memoryStream);
                binaryReader.BaseStreamPosition = HidGenericInterfaceResponseReportPayloadOffset;

                var commandListSize = binaryReader.ReadByte() ??
                                      throw new Exception("Failed to read the command list size.");

                // Both the id and the value are read for every entry, including ignored ones,
                // which keeps the reader aligned on the next entry.
                for (var i = 0; i < commandListSize; i++)
                {
                    var commandId = binaryReader.ReadByte() ??
                                    throw new Exception("Failed to read the command ID.");

                    var value = binaryReader.ReadUInt16() ??
                                throw new Exception(
                                    $"Failed to read value from message with command ID: {commandId}.");

                    switch ((ESimMagShiftCommand)commandId)
                    {
                        // Here continue and break both move to the next entry, because the switch
                        // is the last statement in the loop. The values of these acknowledgement
                        // and request ids are ignored.
                        case ESimMagShiftCommand.HID_CMD_OK:
                            continue;

                        case ESimMagShiftCommand.HID_CMD_ERR:
                            continue;

                        case ESimMagShiftCommand.HID_CMD_DEVICE_STATUS:
                            // The raw value is cast straight to the enum. An unknown number still
                            // becomes a status value and raises the usual change notification.
                            DeviceStatus = (ESimDeviceStatus)value;
                            break;

                        case ESimMagShiftCommand.HID_CMD_REQUEST_DATA:
                            continue;

                        case ESimMagShiftCommand.HID_CMD_VERSION_REQUEST:
                            continue;

                        case ESimMagShiftCommand.HID_CMD_START_BOOTLOADER:
                            continue;

                        case ESimMagShiftCommand.HID_CMD_VERSION_MAJOR:
                            FirmwareVersionMajorNumber = value;
                            break;

                        case ESimMagShiftCommand.HID_CMD_VERSION_MINOR:
                            FirmwareVersionMinorNumber = value;
                            break;

                        case ESimMagShiftCommand.HID_CMD_VERSION_REV:
                            FirmwareVersionRevisionNumber = value;
                            break;

                        case ESimMagShiftCommand.HID_CMD_PRODUCT_NUMBER:
                            ProductNumber = value;
                            break;

                        case ESimMagShiftCommand.HID_CMD_PRODUCT_TYPE:
                            ProductType = value;
                            break;

                        case ESimMagShiftCommand.HID_CMD_ID_0:
                            SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Zero, value);
                            break;

                        case ESimMagShiftCommand.HID_CMD_ID_1:
                            SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.One, value);
                            break;

                        case ESimMagShiftCommand.HID_CMD_ID_2:
                            SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Two, value);
                            break;

                        case ESimMagShiftCommand.HID_CMD_ID_3:
                            SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Three, value);
                            break;

                        case ESimMagShiftCommand.HID_CMD_ID_4:
                            SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Four, value);
                            break;

                        case ESimMagShiftCommand.HID_CMD_ID_5:
                            SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Five, value);
                            break;

                        case ESimMagShiftCommand.HID_CMD_ID_6:
                            SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Six, value);
                            break;

                        case ESimMagShiftCommand.HID_CMD_ID_7:
                            SetActiveProfileGuidId(EActiveProfileGuidIdMessageIndex.Seven, value);
                            break;

                        case ESimMagShiftCommand.HID_CMD_OUTPUT_DISABLED:
                            // The value is cast directly to EOutputState, so the device's
                            // numbering must match that enum.
                            OutputState = (EOutputState)value;
                            break;

                        case ESimMagShiftCommand.HID_CMD_RAW_INPUT_REPORT_ENABLED:
                            // Convert.ToBoolean turns any nonzero value into true and 0 into
                            // false.
                            IsRawInputEnabled = Convert.ToBoolean(value);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed read stops the loop. Entries already applied from this report stay
                // applied.
                Instrumentation.ExceptionOccurredWhileProcessingCommandListReport(ex);
            }
        }

        protected void SendCommandSaveSettingsToEeprom()
        {
            // The command takes no argument, so 0 fills the value field.
            SendCommand(ESimMagShiftCommand.HID_CMD_SETTINGS_SAVE, 0);
        }

        /// <summary>
        /// Layout is [0] CommandListHostToDevice, [1] COMMAND_LIST, [2] count 1, [3] command id, [4..5]
        /// big-endian value. Example: 0x0102 goes out as 01 02. Failures are logged, not thrown, so
        /// callers get no error.
        /// </summary>
        protected void SendCommand(ESimMagShiftCommand simMagShiftCommand, ushort value)
        {
            try
            {
                // The payload uses 6 bytes and the rest stays zero.
                var buffer = new byte[SimMagshiftUsbHidReportSize];

                using var memoryStream = new MemoryStream(buffer);
                using var binaryWriter = new BinaryWriterBigEndian(memoryStream);
                binaryWriter.BaseStreamPosition = HidReportIdOffset;

                _ = binaryWriter.Write((byte)EReportId.CommandListHostToDevice) ??
                    throw new Exception("Failed to write the report id.");

                _ = binaryWriter.Write((byte)EReportType.COMMAND_LIST) ??
                    throw new Exception("Failed to write the report type.");

                _ = binaryWriter.Write((byte)PayloadSizeOfOne) ??
                    throw new Exception("Failed to write the report size.");

                _ = binaryWriter.Write((byte)simMagShiftCommand) ??
                    throw new Exception("Failed to write the command id.");

                _ = binaryWriter.Write((ushort)value) ??
                    throw new Exception("Failed to write the value.");

                SendCommand(buffer);
            }
            catch (Exception ex)
            {
                Instrumentation.ExceptionOccurredWhileSendingCommand(ex, simMagShiftCommand, value);
            }
        }

        /// <summary>
        /// Sends one command list with eight entries, each [HID_CMD_REQUEST_DATA, HID_CMD_ID_0 +
        /// i], filling bytes 3 to 26. The device's replies come back as HID_CMD_ID_0 to
        /// HID_CMD_ID_7 entries and go to SetActiveProfileGuidId. Adding i depends on those eight
        /// ids having consecutive values.
        /// </summary>
        protected void SendCommandRequestProfileId()
        {
            try
            {
                var buffer = new byte[SimMagshiftUsbHidReportSize];

                using var memoryStream = new MemoryStream(buffer);
                using var binaryWriter = new BinaryWriterBigEndian(memoryStream);
                binaryWriter.BaseStreamPosition = HidReportIdOffset;

                _ = binaryWriter.Write((byte)EReportId.CommandListHostToDevice) ?? throw new Exception("Failed to write the report id.");
                _ = binaryWriter.Write((byte)EReportType.COMMAND_LIST) ??
                    throw new Exception("Failed to write the report type.");

                _ = binaryWriter.Write((byte)PayloadSizeOfEight) ??
                    throw new Exception("Failed to set the report size.");

                for (var i = 0; i < PayloadSizeOfEight; i++)
                {
                    _ = binaryWriter.Write((byte)ESimMagShiftCommand.HID_CMD_REQUEST_DATA) ??
                        throw new Exception("Failed to write the command id.");

                    _ = binaryWriter.Write((ushort)(ESimMagShiftCommand.HID_CMD_ID_0 + i)) ??
                        throw new Exception("Failed to write the value.");
                }

                SendCommand(buffer);
            }
            catch (Exception ex)
            {
                Instrumentation.ExceptionOccuredWhileRequestingProfileId(ex);
            }
        }

        /// <summary>
        /// Splits the 16 GUID bytes into eight ushorts, pairing bytes 2i and 2i+1, and sends each
        /// one as entry HID_CMD_ID_0 + i. The values are written big-endian, so the bytes go out in
        /// the order Guid.ToByteArray returns them. In .NET that order is little-endian for the
        /// first three GUID fields.
        /// </summary>
        public void SendCommandSetProfileId(Guid profileId)
        {
            try
            {
                var buffer = new byte[SimMagshiftUsbHidReportSize];

                using var memoryStream = new MemoryStream(buffer);
                using var binaryWriter = new BinaryWriterBigEndian(memoryStream);
                binaryWriter.BaseStreamPosition = HidReportIdOffset;

                _ = binaryWriter.Write((byte)EReportId.CommandListHostToDevice) ?? throw new Exception("Failed to write the report id.");
                _ = binaryWriter.Write((byte)EReportType.COMMAND_LIST) ??
                    throw new Exception("Failed to write the report type.");

                _ = binaryWriter.Write((byte)PayloadSizeOfEight) ??
                    throw new Exception("Failed to set the report size.");

                var guidBytes = profileId.ToByteArray();
                for (var i = 0; i < PayloadSizeOfEight; i++)
                {
                    _ = binaryWriter.Write((byte)(ESimMagShiftCommand.HID_CMD_ID_0 + i)) ??
                        throw new Exception("Failed to write the command id.");

                    // For example, guidBytes[0]=0xAB and guidBytes[1]=0xCD give 0xABCD, which is
                    // written as AB CD.
                    var high = guidBytes[i * 2] << 8;
                    var low = guidBytes[i * 2 + 1];

                    var value = (ushort)(high | low);
                    _ = binaryWriter.Write(value) ??
                        throw new Exception("Failed to write the value.");
                }

                SendCommand(buffer);
            }
            catch (Exception ex)
            {
                Instrumentation.ExceptionOccuredWhileSettingProfileId(ex, profileId);
            }
        }

        /// <summary>
        /// Uses the standard BinaryWriter, which is little-endian, unlike the big-endian writers
        /// used for command lists. There is no count byte. Byte 2 holds the input id, byte 3 the
        /// secondary function type, then the activation time at its type's width. Each
        /// configuration then follows as mode, device type, 2-byte device value, edge and 2-byte
        /// pulse duration, with primary before secondary. For example, PulseDuration 100 is written
        /// as 64 00.
        /// </summary>
        public void SendCommandSetInputSettings(Settings settings)
        {
            try
            {
                var buffer = new byte[SimMagshiftUsbHidReportSize];

                using var memoryStream = new MemoryStream(buffer);
                using var binaryWriter = new BinaryWriter(memoryStream);
                binaryWriter.BaseStream.Position = 0;

                binaryWriter.Write((byte)EReportId.CommandListHostToDevice);
                binaryWriter.Write((byte)EReportType.MAGSHIFT_INPUT_SETTINGS);

                binaryWriter.Write((byte)settings.InputId);
                binaryWriter.Write((byte)settings.SecondaryFunctionType);
                binaryWriter.Write(settings.SecondaryFunctionActivationTime);

                binaryWriter.Write((byte)settings.PrimaryInputConfiguration.Mode);
                binaryWriter.Write((byte)settings.PrimaryInputConfiguration.InputDeviceType);
                binaryWriter.Write(settings.PrimaryInputConfiguration.InputDeviceValue);
                binaryWriter.Write((byte)settings.PrimaryInputConfiguration.ActivationEdge);
                binaryWriter.Write(settings.PrimaryInputConfiguration.PulseDuration);

                binaryWriter.Write((byte)settings.SecondaryInputConfiguration.Mode);
                binaryWriter.Write((byte)settings.SecondaryInputConfiguration.InputDeviceType);
                binaryWriter.Write(settings.SecondaryInputConfiguration.InputDeviceValue);
                binaryWriter.Write((byte)settings.SecondaryInputConfiguration.ActivationEdge);
                binaryWriter.Write(settings.SecondaryInputConfiguration.PulseDuration);

                SendCommand(buffer);
            }
            catch (Exception ex)
            {
                Instrumentation.ExceptionOccurredWhileSendingInputSettings(ex);
            }
        }

        public void SendCommandRequestOutputDisabled(EOutputState outputState)
        {
            // The enum's numeric value is sent unchanged. Any resulting state change arrives later
            // through a command-list reply that updates OutputState.
            SendCommand(ESimMagShiftCommand.HID_CMD_OUTPUT_DISABLED, (ushort)outputState);
        }

        public void SendCommandSetRawInputStatus(ERawInputState rawInputStatus)
        {
            // The reported state comes back as HID_CMD_RAW_INPUT_REPORT_ENABLED and updates
            // IsRawInputEnabled.
            SendCommand(ESimMagShiftCommand.HID_CMD_RAW_INPUT_REPORT_ENABLED, (ushort)rawInputStatus);
        }

        public void SendCommandRequestDeviceStatus()
        {
            // The value names the item to report. The device's HID_CMD_DEVICE_STATUS reply sets
            // DeviceStatus.
            SendCommand(ESimMagShiftCommand.HID_CMD_REQUEST_DATA, (ushort)ESimMagShiftCommand.HID_CMD_DEVICE_STATUS);
        }
    }
}
