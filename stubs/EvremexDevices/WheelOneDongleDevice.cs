// A plain stand-in for the real Evremex Wheel One dongle with its wheel paired, written from the
// LibEvremex controller (SimWheelOneDongleController and its protocol interfaces).
using System;
using System.Collections.Generic;
using USBInterface;

namespace EvremexDevices
{
    /// <summary>
    /// Requests come as report 0x05 (group | 0x80, parameter id, correlation id, command flag,
    /// payload), answers go out as 0x06. Answered: device information (firmware version, protocol 1.0.0), peer status
    /// Connected, configuration database Ready. Steer configuration commands (groups 0x21..0x27)
    /// are stored and confirmed by echoing them with their correlation id; requests for them are
    /// answered with the stored payload and the correlation id sent.
    /// </summary>
    public class WheelOneDongleDevice : IHidStandIn
    {
        private const byte DeviceGeneric = 0x00;
        private const byte PeerManagement = 0x10;
        private const byte SteerConfig = 0x21;
        private const byte SteerConfigSpline = 0x27;

        private readonly object _lock = new object();
        private readonly Dictionary<int, byte[]> _stored = new Dictionary<int, byte[]>();
        private readonly byte[] _firmwareVersion;

        public WheelOneDongleDevice(byte major = 1, byte minor = 0, byte patch = 0)
        {
            _firmwareVersion = new[] { major, minor, patch, (byte)0 };
        }

        public event Action<byte[]> InputReport;

        public void ReceiveFeatureReport(byte[] report)
        {
            if (report.Length < 4 || report[0] != 0x05)
            {
                return;
            }

            var group = (byte)(report[1] & 0x7F);
            var isRequest = (report[1] & 0x80) != 0;
            var reply = new byte[64];
            reply[0] = 0x06;
            reply[1] = group;
            reply[2] = report[2];
            if (group == DeviceGeneric && isRequest && report[2] == 2)
            {
                Array.Copy(_firmwareVersion, 0, reply, 3, 4);
                reply[7] = 1;
            }
            else if (group == PeerManagement && isRequest && report[2] == 8)
            {
                reply[3] = 6;
            }
            else if (group == SteerConfig && isRequest && report[2] == 6)
            {
                reply[3] = 2;
            }
            else if (group >= SteerConfig && group <= SteerConfigSpline)
            {
                Array.Copy(report, 3, reply, 3, Math.Min(report.Length, 64) - 3);
                var key = group << 8 | report[2];
                lock (_lock)
                {
                    if (!isRequest)
                    {
                        _stored[key] = (byte[])reply.Clone();
                    }
                    else if (_stored.TryGetValue(key, out var stored))
                    {
                        Array.Copy(stored, 5, reply, 5, 59);
                    }
                }
            }
            else
            {
                return;
            }

            InputReport?.Invoke(reply);
        }
    }
}
