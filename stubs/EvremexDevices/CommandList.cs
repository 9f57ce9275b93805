// A plain stand-in for the real Evremex devices: the command-list report layout they share,
// written from the LibEvremex controllers (UsbDeviceControllerBase, SimMagShiftControllerBase).
using System;
using System.Collections.Generic;

namespace EvremexDevices
{
    /// <summary>
    /// A command list: [0] report id, [1] type 0x01, [2] count, then per entry a command id and a
    /// big-endian 16-bit value.
    /// </summary>
    internal static class CommandList
    {
        public const byte Type = 0x01;
        public const byte ResponseReportId = 0x06;

        public static List<KeyValuePair<byte, ushort>> Read(byte[] report)
        {
            var entries = new List<KeyValuePair<byte, ushort>>();
            for (var i = 0; i < report[2] && 5 + i * 3 < report.Length; i++)
            {
                var offset = 3 + i * 3;
                entries.Add(new KeyValuePair<byte, ushort>(report[offset], (ushort)(report[offset + 1] << 8 | report[offset + 2])));
            }

            return entries;
        }

        public static byte[] Response(IList<KeyValuePair<byte, ushort>> entries)
        {
            var report = new byte[64];
            report[0] = ResponseReportId;
            report[1] = Type;
            report[2] = (byte)entries.Count;
            for (var i = 0; i < entries.Count; i++)
            {
                report[3 + i * 3] = entries[i].Key;
                report[4 + i * 3] = (byte)(entries[i].Value >> 8);
                report[5 + i * 3] = (byte)entries[i].Value;
            }

            return report;
        }
    }
}
