/*
 * Handles the wheel's generic parameter group. Incoming reports are dispatched on a sub-parameter
 * byte to parsers that update the observable battery info and the output-disable flags. Requests
 * and settings go out through the controller. The two output-disable flags are always sent
 * together, so each setter reads the other flag's cached value. The cache is updated by the
 * setters after sending and again whenever the device reports the flags.
 */
using System;
using System.IO;

using LibEvremex.Framework;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.Models;
using LibEvremex.Sim_Wheel_One.Protocol.Common;

namespace LibEvremex.Sim_Wheel_One.Protocol.Versions
{
    public class SteerGenericInterfaceV1 : ISteerGenericInterface
{
        private readonly SimWheelOneController _controller;
        protected enum EParameterId : byte
        {
            DeviceInformation = 0x01,
            DeviceReboot      = 0x02,
            BatteryInfo       = 0x03,
            OutputDisable     = 0x04
        }

        public ObservableValue<BatteryInfo> BatteryInfo { get; protected set; }
        public ObservableValue<bool> PrimaryOutputsDisabled { get; protected set; }
        public ObservableValue<bool> SecondaryOutputsDisabled { get; protected set; }

        public SteerGenericInterfaceV1(SimWheelOneController controller)
        {
            _controller                    = controller;
            BatteryInfo                    = new ObservableValue<BatteryInfo>();
            PrimaryOutputsDisabled         = new ObservableValue<bool>();
            SecondaryOutputsDisabled       = new ObservableValue<bool>();
        }

        public void Init()
        {
        }

        /// <summary>
        /// The sub-parameter id sits at byte offset 2, so the stream is repositioned there however
        /// far it had been read; DeviceReboot and unlisted ids are ignored.
        /// </summary>
        public virtual void ReadReport(in BinaryReader reader)
        {
            reader.BaseStream.Position = 2;
            var group = (EParameterId) reader.ReadByte();

            switch (group)
            {
                case EParameterId.DeviceInformation:
                    ReadDeviceInformation(in reader);
                    break;

                case EParameterId.BatteryInfo:
                    ReadBatteryInfoReport(in reader);
                    break;

                case EParameterId.OutputDisable:
                    ReadOutputDisableReport(in reader);
                    break;
            }
        }

        public virtual void RequestBatteryInfo() => _controller.SendReport(DongleInterface.CreateRequest(
            (byte) EParameterGroup.STEER_GENERIC,
            (byte) EParameterId.BatteryInfo
        ));

        public void RequestPrimarySecondaryOutputsEnabled() => _controller.SendReport(DongleInterface.CreateRequest(
            (byte) EParameterGroup.STEER_GENERIC,
            (byte) EParameterId.OutputDisable
        ));

        public ISteerGenericInterface SetPrimaryOutputsDisabled(bool disablePrimaryOutput)
        {
            // The report is sent before the cache is updated; if SendReport throws,
            // PrimaryOutputsDisabled keeps its old value.
            WriteOutputsDisabled(disablePrimaryOutput, SecondaryOutputsDisabled.GetValue());
            PrimaryOutputsDisabled.Update(disablePrimaryOutput);

            return this;
        }

        public ISteerGenericInterface SetSecondaryOutputsDisabled(bool disableSecondaryOutput)
        {
            WriteOutputsDisabled(PrimaryOutputsDisabled.GetValue(), disableSecondaryOutput);
            SecondaryOutputsDisabled.Update(disableSecondaryOutput);

            return this;
        }

        private void WriteOutputsDisabled(bool primary, bool secondary)
        {
            _controller.SendReport(DongleInterface.CreateReport(report =>
            {
                // Byte layout is 0x05, group, sub-parameter, then a flag byte with bit 0 primary
                // and bit 1 secondary; e.g. primary false, secondary true gives 0b10 = 2.
                report.Write((byte) 0x05);
                report.Write((byte) EParameterGroup.STEER_GENERIC);
                report.Write((byte) EParameterId.OutputDisable);
                report.Write((byte) ((primary   ? 1 : 0)
                                  | (secondary ? 1 : 0) << 1));
            }));
        }

        private void ReadBatteryInfoReport(in BinaryReader reader)
        {
            // The payload starts at offset 3, just after the sub-parameter byte: USB status,
            // percentage, a little-endian uint32 of seconds, battery status and health, 8 bytes in
            // all.
            reader.BaseStream.Position = 3;

            var batteryInfo = new BatteryInfo
            {
                UsbCableStatus  = (EUsbCableStatus) reader.ReadByte(),
                BatteryPercentage = reader.ReadByte(),
                BatteryTime     = TimeSpan.FromSeconds(reader.ReadUInt32()),
                BatteryStatus   = (EBatteryStatus) reader.ReadByte(),
                BatteryHealth   = (EBatteryHealth) reader.ReadByte()
            };

            BatteryInfo.Update(batteryInfo);
        }

        private void ReadOutputDisableReport(in BinaryReader reader)
        {
            reader.BaseStream.Position = 3;

            var outputs             = reader.ReadByte();

            // Decodes the same two bits WriteOutputsDisabled sends; all higher bits are ignored.
            PrimaryOutputsDisabled.Update((outputs & 1) == 1);
            SecondaryOutputsDisabled.Update(((outputs >> 1) & 1) == 1);
        }

        private void ReadDeviceInformation(in BinaryReader reader)
        {
        }

        public void Dispose()
        {
            BatteryInfo?.Dispose();
        }
    }
}
