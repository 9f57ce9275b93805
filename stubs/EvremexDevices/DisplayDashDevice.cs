// A plain stand-in for the real Evremex DisplayDash, written from the LibEvremex controller
// (SimDisplayDashController and its DeviceInfoGroup).
using System;
using USBInterface;

namespace EvremexDevices
{
    /// <summary>
    /// Answers the device information request (report 0x05, group 0x80, message 1) with report
    /// 0x06: the firmware version and protocol version 1.0.0. Other groups the controller does not
    /// read, so nothing else is answered.
    /// </summary>
    public class DisplayDashDevice : IHidStandIn
    {
        private readonly byte[] _firmwareVersion;

        public DisplayDashDevice(byte major = 1, byte minor = 0, byte patch = 0)
        {
            _firmwareVersion = new[] { major, minor, patch, (byte)0 };
        }

        public event Action<byte[]> InputReport;

        public void ReceiveFeatureReport(byte[] report)
        {
            if (report.Length < 3 || report[0] != 0x05 || report[1] != 0x80 || report[2] != 1)
            {
                return;
            }

            var reply = new byte[64];
            reply[0] = 0x06;
            reply[2] = 1;
            Array.Copy(_firmwareVersion, 0, reply, 3, 4);
            reply[7] = 1;
            InputReport?.Invoke(reply);
        }
    }
}
