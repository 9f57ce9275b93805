// A plain stand-in for the real Evremex legacy devices (Sprint, Ultimate+ and Racecenter pedals,
// Handbrake V2), written from the LibEvremex controllers (UsbLegacyDeviceBase and its subclasses).
using System;
using System.Collections.Generic;
using USBInterface;

namespace EvremexDevices
{
    /// <summary>
    /// Stores every value set under its command id and answers it with that id and the value now
    /// stored; request-data (16) is answered with the value stored under the id asked for. Ids 0,
    /// 1 and 2 hold the firmware version. Single commands
    /// (report 0x02) are answered with report 0x03, command lists (0x05) with one list (0x06),
    /// which also acknowledges a list that asked for nothing.
    /// </summary>
    public class LegacyPedalDevice : IHidStandIn
    {
        public const byte RequestData = 16;

        private readonly object _lock = new object();
        private readonly Dictionary<byte, ushort> _values = new Dictionary<byte, ushort>();

        public LegacyPedalDevice(ushort major = 1, ushort minor = 10, ushort revision = 0)
        {
            _values[0] = major;
            _values[1] = minor;
            _values[2] = revision;
        }

        public event Action<byte[]> InputReport;

        /// <summary>
        /// The value stored under a command id, or null if none was set.
        /// </summary>
        public ushort? this[int commandId]
        {
            get
            {
                lock (_lock)
                {
                    return _values.TryGetValue((byte)commandId, out var value) ? value : (ushort?)null;
                }
            }
        }

        public void ReceiveFeatureReport(byte[] report)
        {
            if (report.Length >= 4 && report[0] == 0x02)
            {
                var answer = Handle(report[1], (ushort)(report[2] << 8 | report[3]));
                InputReport?.Invoke(new byte[] { 0x03, answer.Key, (byte)(answer.Value >> 8), (byte)answer.Value, 0, 0, 0 });
            }
            else if (report.Length >= 3 && report[0] == 0x05 && report[1] == CommandList.Type)
            {
                var answers = new List<KeyValuePair<byte, ushort>>();
                foreach (var entry in CommandList.Read(report))
                {
                    answers.Add(Handle(entry.Key, entry.Value));
                }

                InputReport?.Invoke(CommandList.Response(answers));
            }
        }

        /// <summary>
        /// Sends a position report (0x01): each axis as a little-endian 16-bit value.
        /// </summary>
        public void SendPosition(params ushort[] axes)
        {
            var report = new byte[1 + axes.Length * 2];
            report[0] = 0x01;
            for (var i = 0; i < axes.Length; i++)
            {
                report[1 + i * 2] = (byte)axes[i];
                report[2 + i * 2] = (byte)(axes[i] >> 8);
            }

            InputReport?.Invoke(report);
        }

        private KeyValuePair<byte, ushort> Handle(byte commandId, ushort value)
        {
            lock (_lock)
            {
                if (commandId != RequestData)
                {
                    _values[commandId] = value;
                }
                else
                {
                    commandId = (byte)value;
                }

                _values.TryGetValue(commandId, out var stored);
                return new KeyValuePair<byte, ushort>(commandId, stored);
            }
        }
    }
}
