/*
 * Handles the wheel's generic parameter reports: battery info, primary and secondary
 * output-disable flags, reboot and device information. Each value is published through an
 * ObservableValue. Incoming reports are dispatched on the byte at absolute offset 2, and the
 * battery and output-disable handlers seek to offset 3 before reading. Requests are built with
 * CreateRequest(32, id). Changing one output-disable flag sends both flags, taking the other from
 * its observable, and then updates the local observable without waiting for the device's reply.
 */
using System;
using System.IO;
using LibEvremex.Framework;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.Models;
using LibEvremex.Sim_Wheel_One.Protocol.Common;
using LibEvremex.Sim_Wheel_One.Protocol.Models;

namespace LibEvremex.Sim_Wheel_One.Protocol.Versions
{
    public class SteerGenericInterfaceV1 : ISteerGenericInterface
    {
        /// <summary>
        /// These ids are matched against the byte at offset 2 of an incoming report and used as the
        /// parameter byte in requests.
        /// </summary>
        protected enum EParameterId : byte
        {
            DeviceInformation = 1,
            DeviceReboot = 2,
            BatteryInfo = 3,
            OutputDisable = 4
        }

        private readonly SimWheelOneDongleController _dongleController;

        public SteerGenericInterfaceV1(SimWheelOneDongleController dongleController)
        {
            _dongleController = dongleController;

            DeviceInformation = new ObservableValue<DeviceInformationMessage>();
            BatteryInfo = new ObservableValue<BatteryInfo>();
            PrimaryOutputsDisabled = new ObservableValue<bool>();
            SecondaryOutputsDisabled = new ObservableValue<bool>();
        }

        /// <summary>
        /// This constructor uses the given observables instead of creating new ones, so existing
        /// subscribers keep receiving updates.
        /// </summary>
        public SteerGenericInterfaceV1(
            SimWheelOneDongleController dongleController,
            ObservableValue<DeviceInformationMessage> deviceInformation,
            ObservableValue<BatteryInfo> batteryInfo,
            ObservableValue<bool> primaryOutputsDisabled,
            ObservableValue<bool> secondaryOutputsDisabled)
        {
            _dongleController = dongleController;

            DeviceInformation = deviceInformation;
            BatteryInfo = batteryInfo;
            PrimaryOutputsDisabled = primaryOutputsDisabled;
            SecondaryOutputsDisabled = secondaryOutputsDisabled;
        }

        [Obsolete("The DeviceInformation field is never updated, due to it not being implemented in wheel firmware.")]
        public ObservableValue<DeviceInformationMessage> DeviceInformation { get; protected set; }

        public ObservableValue<BatteryInfo> BatteryInfo { get; protected set; }

        public ObservableValue<bool> PrimaryOutputsDisabled { get; protected set; }

        public ObservableValue<bool> SecondaryOutputsDisabled { get; protected set; }

        public void Init()
        {
            // Do nothing
        }

        /// <summary>
        /// The seek is absolute from the start of the stream, whatever the reader's current
        /// position. The base stream must therefore be seekable and hold the whole report from byte
        /// 0. Unknown ids are ignored.
        /// </summary>
        public virtual void ReadReport(in BinaryReader reader)
        {
            reader.BaseStream.Seek(2, SeekOrigin.Begin);
            switch ((EParameterId) reader.ReadByte())
            {
                case EParameterId.DeviceInformation:
                    ReadDeviceInformation(in reader);
                    return;
                case EParameterId.BatteryInfo:
                    ReadBatteryInfoReport(in reader);
                    return;
                // A reboot report carries nothing to read.
                case EParameterId.DeviceReboot:
                    return;
                case EParameterId.OutputDisable:
                    ReadOutputDisableReport(in reader);
                    return;
            }
        }

        /// <summary>
        /// No request is sent, so DeviceInformation only changes if such a report arrives unasked.
        /// </summary>
        public void RequestDeviceInformation()
        {
            // Not implemented in wheel firmware
        }

        public virtual void RequestBatteryInfo()
        {
            _dongleController.SendReport(ReportHelpers.CreateRequest(
                (byte) 32,
                (byte) EParameterId.BatteryInfo));
        }

        public void RequestPrimarySecondaryOutputsEnabled()
        {
            _dongleController.SendReport(ReportHelpers.CreateRequest(
                (byte) 32,
                (byte) EParameterId.OutputDisable));
        }

        /// <summary>
        /// The current secondary value is resent together with the new primary flag, so the device
        /// receives both. The local observable is updated after sending, whatever the device later
        /// reports back.
        /// </summary>
        public ISteerGenericInterface SetPrimaryOutputsDisabled(bool disablePrimaryOutput)
        {
            WriteOutputsDisabled(disablePrimaryOutput, SecondaryOutputsDisabled.GetValue());
            PrimaryOutputsDisabled.Update(in disablePrimaryOutput);
            return this;
        }

        /// <summary>
        /// This mirrors SetPrimaryOutputsDisabled, keeping the current primary flag.
        /// </summary>
        public ISteerGenericInterface SetSecondaryOutputsDisabled(bool disableSecondaryOutput)
        {
            WriteOutputsDisabled(PrimaryOutputsDisabled.GetValue(), disableSecondaryOutput);
            SecondaryOutputsDisabled.Update(in disableSecondaryOutput);
            return this;
        }

        /// <summary>
        /// Only BatteryInfo is disposed; the other observables are left as they are.
        /// </summary>
        public void Dispose()
        {
            BatteryInfo?.Dispose();
        }

        /// <summary>
        /// The report is written byte by byte: 5, 32, the OutputDisable id, then the flags. In the
        /// flags byte, bit 0 is primary and bit 1 is secondary. For example, primary on and
        /// secondary off gives 0x01, and both on give 0x03.
        /// </summary>
        private void WriteOutputsDisabled(bool primary, bool secondary)
        {
            _dongleController.SendReport(ReportHelpers.CreateReport(report =>
                {
                    report.Write((byte) 5);
                    report.Write((byte) 32);
                    report.Write((byte) EParameterId.OutputDisable);
                    report.Write(
                        (byte) ((primary
                                     ? 0x01
                                     : 0x00) | (secondary ? 0x01 : 0x00) << 1));
                }
            ));
        }

        private void ReadBatteryInfoReport(in BinaryReader reader)
        {
            // The payload is cable status, percentage, a 32-bit seconds count, battery status and
            // health. C# evaluates object initializers top to bottom, so the reads follow this
            // listed order.
            reader.BaseStream.Seek(3, SeekOrigin.Begin);
            BatteryInfo.Update(
                new BatteryInfo
                {
                    UsbCableStatus = (EUsbCableStatus) reader.ReadByte(),
                    BatteryPercentage = reader.ReadByte(),
                    BatteryTime = TimeSpan.FromSeconds(reader.ReadUInt32()),
                    BatteryStatus = (EBatteryStatus) reader.ReadByte(),
                    BatteryHealth = (EBatteryHealth) reader.ReadByte()
                }
            );
        }

        private void ReadOutputDisableReport(in BinaryReader reader)
        {
            reader.BaseStream.Seek(3, SeekOrigin.Begin);
            var result = reader.ReadByte();

            // This decodes the same bit layout WriteOutputsDisabled sends: bit 0 for primary and
            // bit 1 for secondary. Higher bits are ignored.
            var primaryDisabled = (result & 0x1) == 0x1;
            PrimaryOutputsDisabled.Update(in primaryDisabled);

            // secondary flag
            var secondaryDisabled = (result >> 1 & 0x1) == 0x1;
            SecondaryOutputsDisabled.Update(in secondaryDisabled);
        }

        private void ReadDeviceInformation(in BinaryReader reader)
        {
            // DeviceInformationMessage.Read reads from the byte after the parameter id.
            DeviceInformation.Update(
                DeviceInformationMessage.Read(in reader)
            );
        }
    }
}
