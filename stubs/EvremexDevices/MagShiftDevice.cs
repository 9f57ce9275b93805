// A plain stand-in for the real Evremex MagShift and MagShift Mini, written from the LibEvremex
// controllers (SimMagShiftControllerBase, SimMagShiftController, SimMagShiftMiniController).
using System;
using System.Collections.Generic;
using System.Linq;
using USBInterface;

namespace EvremexDevices
{
    /// <summary>
    /// Command lists (report 0x05 type 0x01) store each value under its command id; request-data
    /// (16) is answered with the stored value, any other command with HID_CMD_OK (0xFC), all in one
    /// list (0x06). Input settings (0x05 type 0x10) are stored per input id and sent back
    /// (0x06 type 0x10) after they were written and on HID_CMD_SETTINGS_GET (34), 0xFF meaning all
    /// inputs. Ids 0, 1 and 2 hold the firmware version.
    /// </summary>
    public class MagShiftDevice : IHidStandIn
    {
        private const byte RequestData = 16;
        private const byte SettingsGet = 34;
        private const byte Ok = 0xFC;
        private const byte InputSettingsType = 0x10;
        private const int InputSettingsLength = 20;

        private readonly object _lock = new object();
        private readonly Dictionary<byte, ushort> _values = new Dictionary<byte, ushort>();
        private readonly SortedDictionary<byte, byte[]> _inputSettings = new SortedDictionary<byte, byte[]>();

        public MagShiftDevice(ushort major = 1, ushort minor = 0, ushort revision = 0)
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
            if (report.Length < 3 || report[0] != 0x05)
            {
                return;
            }

            var answers = new List<KeyValuePair<byte, ushort>>();
            var settingsToSend = new List<byte[]>();
            lock (_lock)
            {
                if (report[1] == InputSettingsType && report.Length >= InputSettingsLength)
                {
                    var settings = new byte[InputSettingsLength];
                    Array.Copy(report, settings, InputSettingsLength);
                    settings[0] = CommandList.ResponseReportId;
                    _inputSettings[report[2]] = settings;
                    answers.Add(new KeyValuePair<byte, ushort>(Ok, InputSettingsType));
                    settingsToSend.Add(settings);
                }
                else if (report[1] == CommandList.Type)
                {
                    foreach (var entry in CommandList.Read(report))
                    {
                        if (entry.Key == RequestData)
                        {
                            _values.TryGetValue((byte)entry.Value, out var stored);
                            answers.Add(new KeyValuePair<byte, ushort>((byte)entry.Value, stored));
                            continue;
                        }

                        if (entry.Key == SettingsGet)
                        {
                            settingsToSend.AddRange(_inputSettings.Where(s => entry.Value == 0xFF || s.Key == entry.Value).Select(s => s.Value));
                        }
                        else
                        {
                            _values[entry.Key] = entry.Value;
                        }

                        answers.Add(new KeyValuePair<byte, ushort>(Ok, entry.Key));
                    }
                }
            }

            InputReport?.Invoke(CommandList.Response(answers));
            foreach (var settings in settingsToSend)
            {
                InputReport?.Invoke(settings);
            }
        }

        /// <summary>
        /// Sends a gamepad report (0x01) with 16 bytes of button bits.
        /// </summary>
        public void SendButtons(byte[] buttons)
        {
            var report = new byte[17];
            report[0] = 0x01;
            Array.Copy(buttons, 0, report, 1, Math.Min(16, buttons.Length));
            InputReport?.Invoke(report);
        }

        /// <summary>
        /// Sends a raw input report (0x09) with the inputs' state byte.
        /// </summary>
        public void SendRawInputs(byte state)
        {
            InputReport?.Invoke(new byte[] { 0x09, state });
        }
    }
}
