/*
 * Lists serial ports on Windows through WMI and opens one of them with fixed line settings.
 * TryGetSerialPorts queries PnP entities of one device setup class. It takes the COM name from
 * each caption and the vendor and product ids from each PnP device id, and it either returns the
 * whole list or fails. TryGetSerialPort picks one entry from that list by its ids. Open turns an
 * entry into an open SerialPort that the caller owns from then on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Management;
using System.Text.RegularExpressions;
using NLog;
using System.Linq;

namespace LibEvremex.Serial
{
    /// <summary>
    /// VID and PID hold UNKNOWN (-1) when the PnP id has no such field. ToString then prints them
    /// as 0xFFFFFFFF, because X4 shows the full two's-complement hex of a negative int.
    /// </summary>
    public struct Win32SerialPort
    {
        public const int UNKNOWN = -1;
        public string Identifier { get; set; }
        public string PlugAndPlayDeviceID { get; set; }
        public string Caption { get; set; }
        public int VID { get; set; }
        public int PID { get; set; }

        public override string ToString()
        {
            return $"\"{Identifier}\" [Caption=\"{Caption}\", PNP=\"{PlugAndPlayDeviceID}\", VID=\"0x{VID:X4}\", PID=\"0x{PID:X4}\"]";
        }
    }

    public static class SerialHelpers
    {
        private const string WmiScope = "root\\cimv2";

        private const string
            WmiQueryString = "SELECT * FROM Win32_PnPEntity WHERE ClassGuid='{4d36e978-e325-11ce-bfc1-08002be10318}'";

        private const string SerialPortDefaultNewline = "\r\n";
        private const string PropertyNameDeviceId = "PNPDeviceID";
        private const string PropertyNameCaption = "Caption";
        /// <summary>
        /// Each pattern captures exactly four hex digits. They match with IgnoreCase, and HexNumber
        /// parses lower-case digits too. Example: an id containing "VID_2341&amp;PID_8036" gives
        /// VID 9025 and PID 32822.
        /// </summary>
        private const string RegexPatternVid = "VID_([0-9A-F]{4})";
        private const string RegexPatternPid = "PID_([0-9A-F]{4})";
        /// <summary>
        /// Case-sensitive, and only the first match is used. A caption such as "USB Serial Device
        /// (COM5)" gives "COM5"; with no match the identifier is an empty string.
        /// </summary>
        private const string RegexPatternCom = "COM(\\d+)";
        private const NumberStyles NumberStyle = NumberStyles.HexNumber;

        /// From https://docs.microsoft.com/en-gb/dotnet/api/system.management.managementobjectsearcher
        public static bool TryGetSerialPorts(out List<Win32SerialPort> ports)
        {
            // Any exception, such as WMI being unavailable or a null property whose ToString
            // fails, discards the whole scan. In that case ports is null and the result is false;
            // a partial list is never returned.
            try
            {
                using (var query = new ManagementObjectSearcher(WmiScope, WmiQueryString))
                {
                    ports = query.Get()
                        .Cast<ManagementBaseObject>()
                        .ToList()
                        .Select(p => {
                            var deviceId = p.GetPropertyValue(PropertyNameDeviceId).ToString();
                            var vidMatch = Regex.Match(deviceId, RegexPatternVid, RegexOptions.IgnoreCase);
                            var pidMatch = Regex.Match(deviceId, RegexPatternPid, RegexOptions.IgnoreCase);

                            var caption = p.GetPropertyValue(PropertyNameCaption).ToString();
                            var captionMatch = Regex.Match(caption, RegexPatternCom).ToString();

                            return new Win32SerialPort
                            {
                                Identifier = captionMatch,
                                PlugAndPlayDeviceID = deviceId,
                                Caption = caption,
                                VID = vidMatch.Success
                                    ? int.Parse(vidMatch.Groups[1].Value, NumberStyle)
                                    : Win32SerialPort.UNKNOWN,
                                PID = pidMatch.Success
                                    ? int.Parse(pidMatch.Groups[1].Value, NumberStyle)
                                    : Win32SerialPort.UNKNOWN
                            };
                        })
                        .ToList();

                    return true;
                }
            }
            catch
            {
                ports = null;
                return false;
            }
        }

        /// <summary>
        /// Returns false both when the scan fails and when no entry matches, and port stays null in
        /// both cases. Among duplicates the first in WMI order wins. Passing UNKNOWN for both ids
        /// selects a port whose PnP id has neither field.
        /// </summary>
        public static bool TryGetSerialPort(int vid, int pid, out Win32SerialPort? port)
        {
            port = null;
            if (!TryGetSerialPorts(out var ports))
                return false;

            if (!ports.Any(p => p.VID.Equals(vid) && p.PID.Equals(pid))) return false;

            port = ports.First(p => p.VID.Equals(vid) && p.PID.Equals(pid));
            return true;
        }

        public static SerialPort Open(Win32SerialPort port)
        {
            // Settings are 8 data bits, no parity and one stop bit, with 5 s timeouts and CRLF
            // ending each ReadLine. The baud rate keeps the SerialPort default, and DTR and RTS
            // are asserted. LegacyBootloader overwrites both timeouts with its own values.
            var serialPort = new SerialPort(port.Identifier)
            {
                DataBits = 8,
                Parity = Parity.None,
                StopBits = StopBits.One,
                WriteTimeout = (int) TimeSpan.FromSeconds(5).TotalMilliseconds,
                ReadTimeout = (int) TimeSpan.FromSeconds(5).TotalMilliseconds,
                NewLine = SerialPortDefaultNewline,
                DtrEnable = true,
                RtsEnable = true
            };
            // Open throws when the port cannot be opened, so a returned port is always open.
            serialPort.Open();
            return serialPort;
        }
    }
}
