// A plain stand-in for the real Evremex Wheel One dongle with its wheel paired, written from the
// LibEvremex controller (SimWheelOneDongleController and its protocol interfaces).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using USBInterface;

namespace EvremexDevices
{
    /// <summary>
    /// Requests come as report 0x05 (group | 0x80, parameter id, correlation id, command flag,
    /// payload), answers go out as 0x06. Answered: device information (firmware version, protocol
    /// 1.0.0) and the configuration database status (Ready while the wheel is connected). The peer
    /// state starts Connected to the paired wheel and follows the peer-management commands
    /// (group 0x10): discovery start and stop, Connect to the wheel's address, Disconnect, and a
    /// rename that is stored. Discovery reports the wheel while it is not connected; Connect sends
    /// the status and the wheel's information. The discovery status, peer info (with its signal
    /// strength) and battery requests are answered from that state. Steer configuration commands
    /// (groups 0x21..0x27) are stored and confirmed by echoing them with their correlation id;
    /// requests for them are answered with the stored payload and the correlation id sent. The
    /// wheel's clutch and shifter sensors are read by SendSensorReadings.
    /// </summary>
    public class WheelOneDongleDevice : IHidStandIn
    {
        private const byte DeviceGeneric = 0x00;
        private const byte PeerManagement = 0x10;
        private const byte SteerGeneric = 0x20;
        private const byte SteerConfig = 0x21;
        private const byte SteerConfigSpline = 0x27;

        private const byte DiscoveryStart = 1;
        private const byte DiscoveryStop = 2;
        private const byte Connect = 3;
        private const byte Disconnect = 4;
        private const byte PeerName = 6;
        private const byte DiscoveryInfoEvent = 7;
        private const byte Status = 8;
        private const byte PeerInfo = 9;
        private const byte BatteryInfo = 3;

        private const ushort Idle = 1;
        private const ushort DiscoveryRunning = 2;
        private const ushort Connected = 6;
        private const ushort Disconnected = 8;

        private static readonly byte[] WheelAddress = { 0x10, 0x20, 0x30, 0x40, 0x50, 0x60 };
        private static readonly byte[] WheelVersion = { 1, 0, 0, 0 };
        private const sbyte WheelRssi = -60;
        private const byte BatteryPercentage = 80;

        private readonly object _lock = new object();
        private readonly Dictionary<int, byte[]> _stored = new Dictionary<int, byte[]>();
        private readonly byte[] _firmwareVersion;
        private readonly byte[] _wheelName = new byte[32];
        private ushort _peerStatus = Connected;

        public WheelOneDongleDevice(byte major = 1, byte minor = 0, byte patch = 0)
        {
            _firmwareVersion = new[] { major, minor, patch, (byte)0 };
            Encoding.UTF8.GetBytes("Stand-in wheel").CopyTo(_wheelName, 0);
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
            if (group == PeerManagement)
            {
                ReceivePeerManagement(report, isRequest);
                return;
            }

            var reply = new byte[64];
            reply[0] = 0x06;
            reply[1] = group;
            reply[2] = report[2];
            if (group == DeviceGeneric && isRequest && report[2] == 2)
            {
                Array.Copy(_firmwareVersion, 0, reply, 3, 4);
                reply[7] = 1;
            }
            else if (group == SteerGeneric && isRequest && report[2] == BatteryInfo)
            {
                // Cable not connected, percentage, seconds left, Discharging, Good.
                reply = Reply(SteerGeneric, BatteryInfo, w => { w.Write((byte)0); w.Write(BatteryPercentage); w.Write(7200u); w.Write((byte)2); w.Write((byte)1); });
            }
            else if (group == SteerConfig && isRequest && report[2] == 6)
            {
                lock (_lock)
                {
                    reply[3] = (byte)(_peerStatus == Connected ? 2 : 0);
                }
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

        /// <summary>
        /// Sends a joystick input report (id 0x01) with the wheel's raw sensor readings, in the order
        /// left clutch X and Y, right clutch X and Y, left shifter X and Y, right shifter X and Y;
        /// axes, buttons and layer at rest, hats centred.
        /// </summary>
        public void SendSensorReadings(params short[] raw)
        {
            var report = new byte[64];
            using (var writer = new BinaryWriter(new MemoryStream(report)))
            {
                writer.Write((byte)0x01);
                writer.Write(new byte[32]);
                writer.Write((ushort)0xFFFF);
                writer.Write((byte)0);
                Array.ForEach(raw, writer.Write);
            }

            InputReport?.Invoke(report);
        }

        /// <summary>
        /// Commands change the peer state and send the new status; requests read it.
        /// </summary>
        private void ReceivePeerManagement(byte[] report, bool isRequest)
        {
            var replies = new List<byte[]>();
            lock (_lock)
            {
                if (!isRequest)
                {
                    switch (report[2])
                    {
                        case DiscoveryStart:
                            _peerStatus = _peerStatus == Connected ? Connected : DiscoveryRunning;
                            break;
                        case DiscoveryStop:
                            _peerStatus = _peerStatus == DiscoveryRunning ? Idle : _peerStatus;
                            break;
                        case Connect:
                            _peerStatus = report.Skip(3).Take(6).SequenceEqual(WheelAddress) ? Connected : Disconnected;
                            break;
                        case Disconnect:
                            _peerStatus = Disconnected;
                            break;
                        case PeerName:
                            Array.Clear(_wheelName, 0, 32);
                            Array.Copy(report, 3, _wheelName, 0, Math.Min(32, report.Length - 3));
                            return;
                        default:
                            return;
                    }

                    replies.Add(StatusReply());
                    if (report[2] == DiscoveryStart && _peerStatus == DiscoveryRunning)
                    {
                        replies.Add(Reply(PeerManagement, DiscoveryInfoEvent, w => { w.Write(WheelAddress); w.Write(_wheelName); w.Write(WheelRssi); w.Write(WheelVersion); w.Write(WheelVersion, 0, 3); }));
                    }
                    else if (report[2] == Connect && _peerStatus == Connected)
                    {
                        replies.Add(PeerInfoReply());
                    }
                }
                else if (report[2] == Status)
                {
                    replies.Add(StatusReply());
                }
                else if (report[2] == PeerInfo)
                {
                    replies.Add(PeerInfoReply());
                }
            }

            replies.ForEach(reply => InputReport?.Invoke(reply));
        }

        private byte[] StatusReply()
        {
            return Reply(PeerManagement, Status, w => { w.Write(_peerStatus); w.Write((ushort)0); });
        }

        /// <summary>
        /// Connected, address, name, signal strength, device and protocol version, then the
        /// hardware id: product number, type letter and number, revision letter and number, patch.
        /// </summary>
        private byte[] PeerInfoReply()
        {
            return Reply(PeerManagement, PeerInfo, w =>
            {
                w.Write(_peerStatus == Connected);
                w.Write(WheelAddress);
                w.Write(_wheelName);
                w.Write(WheelRssi);
                w.Write(WheelVersion);
                w.Write(WheelVersion, 0, 3);
                w.Write((ushort)0x1A2B);
                w.Write((byte)'W');
                w.Write((byte)1);
                w.Write((byte)'B');
                w.Write((byte)2);
                w.Write((byte)0);
            });
        }

        private static byte[] Reply(byte group, byte parameterId, Action<BinaryWriter> payload)
        {
            var reply = new byte[64];
            using (var writer = new BinaryWriter(new MemoryStream(reply)))
            {
                writer.Write((byte)0x06);
                writer.Write(group);
                writer.Write(parameterId);
                payload(writer);
            }

            return reply;
        }
    }
}
