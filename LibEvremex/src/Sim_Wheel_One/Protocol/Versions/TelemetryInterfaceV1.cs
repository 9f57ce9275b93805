/*
 * Sends LED commands to the wheel through the dongle controller and reads nothing back. SetLeds
 * writes one 13-byte report: report id, group id, report type, the clamped brightness, seven rpm
 * LED colours and two status LED colours, one byte each.
 */
using System;
using System.IO;
using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.Protocol.Common;

namespace LibEvremex.Sim_Wheel_One.Protocol.Versions
{
    public class TelemetryInterfaceV1 : ITelemetryInterface
    {
        // Report ID for TelemetryReport, usage page specific.
        private const byte TelemetryReportId = 0x09;

        private const byte GroupId = 1;

        /// <summary>
        /// 31 is the largest value that fits in the 5-bit brightness field.
        /// </summary>
        private const byte MaxBrightness = 31;
        private readonly SimWheelOneDongleController _dongleController;

        public TelemetryInterfaceV1(SimWheelOneDongleController dongleController)
        {
            _dongleController = dongleController;
        }

        public void Init()
        {
            // Do nothing
        }

        public void ReadReport(in BinaryReader reader)
        {
            //This device does not report anything
        }

        /// <summary>
        /// Every parameter has a default, so SetLeds() with no arguments sends brightness 0 with
        /// all LEDs off.
        /// </summary>
        public void SetLeds(
            byte brightness = 0,
            ELedColor rpm1 = ELedColor.Off,
            ELedColor rpm2 = ELedColor.Off,
            ELedColor rpm3 = ELedColor.Off,
            ELedColor rpm4 = ELedColor.Off,
            ELedColor rpm5 = ELedColor.Off,
            ELedColor rpm6 = ELedColor.Off,
            ELedColor rpm7 = ELedColor.Off,
            ELedColor statusLeft = ELedColor.Off,
            ELedColor statusRight = ELedColor.Off)
        {
            _dongleController.SendReport(ReportHelpers.CreateReport(report =>
                {
                    report.Write(TelemetryReportId); // ReportId         1 Byte
                    report.Write(GroupId); // GroupId          1 Byte
                    // The report-type byte is written with the same value, 1, as the group id.
                    report.Write(GroupId); // ReportType       1 Byte
                    // Math.Min over two bytes returns a byte, so exactly one byte is written. For
                    // example, brightness 200 is sent as 31.
                    report.Write(Math.Min(brightness, MaxBrightness)); // Brightness (5 bits)
                    // The nine colour bytes follow in fixed order: rpm1 to rpm7, then left and
                    // right status.
                    report.Write((byte) rpm1);
                    report.Write((byte) rpm2);
                    report.Write((byte) rpm3);
                    report.Write((byte) rpm4);
                    report.Write((byte) rpm5);
                    report.Write((byte) rpm6);
                    report.Write((byte) rpm7);
                    report.Write((byte) statusLeft);
                    report.Write((byte) statusRight);
                }
            ));
        }

        public void Dispose()
        {
            // Do nothing
        }

        /// <summary>
        /// The explicit interface member forwards to the public ReadReport, which does nothing.
        /// </summary>
        void IDongleInterface.ReadReport(in BinaryReader reader)
        {
            ReadReport(in reader);
        }
    }
}
