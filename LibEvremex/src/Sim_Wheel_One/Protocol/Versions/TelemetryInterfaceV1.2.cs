/*
 * Sends LED telemetry frames to the wheel through the controller, while incoming reports are
 * accepted and ignored. The explicit IDongleInterface.ReadReport only forwards to the public
 * ReadReport.
 */
using System;
using System.IO;

using LibEvremex.Sim_Wheel_One.Enum;
using LibEvremex.Sim_Wheel_One.Protocol.Common;

namespace LibEvremex.Sim_Wheel_One.Protocol.Versions
{
    public class TelemetryInterfaceV1 : ITelemetryInterface, IDongleInterface, IDisposable
{
        private const byte TelemetryReportId = 0x09;
        private const byte GroupId = 0x01;
        /// <summary>
        /// The upper bound for the brightness byte; SetLeds clamps larger values, so 200 is sent as
        /// 31.
        /// </summary>
        private const byte MaxBrightness = 31;

        private readonly SimWheelOneController _controller;

        public TelemetryInterfaceV1(SimWheelOneController controller)
        {
            _controller = controller;
        }

        public void Init()
        {
        }

        public void ReadReport(in BinaryReader reader)
        {
        }

        /// <summary>
        /// Each call sends one frame carrying the brightness and all nine LED colours; any colour
        /// not passed is sent as Off, so setting one LED clears the others.
        /// </summary>
        public void SetLeds(byte brightness = 0, ELedColor rpm1 = ELedColor.Off,
                                                 ELedColor rpm2 = ELedColor.Off,
                                                 ELedColor rpm3 = ELedColor.Off,
                                                 ELedColor rpm4 = ELedColor.Off,
                                                 ELedColor rpm5 = ELedColor.Off,
                                                 ELedColor rpm6 = ELedColor.Off,
                                                 ELedColor rpm7 = ELedColor.Off,
                                                 ELedColor statusLeft = ELedColor.Off,
                                                 ELedColor statusRight = ELedColor.Off)
        {
            _controller.SendReport(DongleInterface.CreateReport(report =>
            {
                report.Write(TelemetryReportId);
                report.Write(GroupId);
                report.Write((byte)0x01);
                // Math.Min on two bytes returns a byte, so brightness occupies exactly one byte of
                // the frame.
                report.Write(Math.Min(brightness, MaxBrightness));
                // Colours are written as their enum byte values in fixed order: seven RPM LEDs,
                // then the left and right status LEDs.
                report.Write((byte) rpm1);
                report.Write((byte) rpm2);
                report.Write((byte) rpm3);
                report.Write((byte) rpm4);
                report.Write((byte) rpm5);
                report.Write((byte) rpm6);
                report.Write((byte) rpm7);
                report.Write((byte) statusLeft);
                report.Write((byte) statusRight);
            }));
        }

        public void Dispose()
        {
        }
        void IDongleInterface.ReadReport(  in BinaryReader reader) { ReadReport(in reader);  }
    }
}
