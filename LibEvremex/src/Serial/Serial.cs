using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;

using static System.Globalization.NumberStyles;

namespace LibEvremex.Serial
{
    public static class Serial
    {
        /// <summary>
        /// Retrieves all com ports on a given machine based on its PnP ID, using VID & PID numbers
        /// </summary>
        /// <param name="ports">A list of com ports as Win32SerialPort s</param>
        /// <returns>True if one or more com ports were found, false otherwise</returns>
        public static bool TryGetSerialPorts(out List<Win32SerialPort> ports)
        {
            //
            // Quote from the link below
            // "Devices and drivers should be identified whenever possible by QueryDosDevice, not by Plug and Play information."
            // https://docs.microsoft.com/en-us/windows-hardware/drivers/install/identifying-devices
            //
            // At this point, we'll leave it be, in hopes of Microsoft fixing whatever they broke at some point in the future, extracting 
            // USB PID and VID from a Win32_SerialPort object.
            //

            const string wmiQuery = "SELECT * FROM Win32_PnPEntity " +
                                    "WHERE Caption like '%(COM%'";

            //
            // Patterns for extracting VID, PID and COM port number
            //
            const string regexPatternVid = @"VID_([0-9A-F]{4})";
            // For example "USB\VID_30B7&PID_0001\..." yields 0x30B7 and 0x0001. Exactly four hex
            // digits are required.
            const string regexPatternPid = @"PID_([0-9A-F]{4})";
            // This captures the full "COM3" text as the Identifier, not just the digits.
            const string regexPatternCom = @"COM(\d+)";

            //
            // Text uses Hex numbers
            //
            const NumberStyles numberStyle = HexNumber;

            try
            {
                //
                // Initialize a new scope because we can potentially throw exceptions from this point onwards
                //
                using (var win32USBDevicesQuery = new ManagementObjectSearcher(wmiQuery))
                {
                    // The results are materialised with ToList before the searcher is disposed.
                    ports = win32USBDevicesQuery.Get().Cast<ManagementBaseObject>().ToList().Select(p =>
                    {
                        // A missing property makes ToString throw, which sends the whole query
                        // down the false path.
                        var pnpDeviceID = p.GetPropertyValue("PNPDeviceID").ToString();

                        //
                        // Match Vendor ID in PNP Device ID
                        //
                        var vidMatch = Regex.Match(pnpDeviceID, regexPatternVid, RegexOptions.IgnoreCase);

                        //
                        // Match Product ID in PNP Device ID
                        //
                        var pidMatch = Regex.Match(pnpDeviceID, regexPatternPid, RegexOptions.IgnoreCase);

                        //
                        // Get the "Caption" property of the object, containing 
                        // a device descriptor along with the COM port the device reside  
                        //
                        var caption = p.GetPropertyValue("Caption").ToString();

                        //
                        // Extract the COM port number from the "Caption" property
                        //
                        var com = Regex.Match(caption, regexPatternCom).ToString();


                        return new Win32SerialPort
                        {
                            Identifier = com,
                            PlugAndPlayDeviceID = pnpDeviceID,
                            Caption = caption,
                            VID = vidMatch.Success ? int.Parse(vidMatch.Groups[1].Value, numberStyle) : Win32SerialPort.UNKNOWN,
                            PID = pidMatch.Success ? int.Parse(pidMatch.Groups[1].Value, numberStyle) : Win32SerialPort.UNKNOWN
                        };
                    }).ToList();
                    
                    return true;
                }
            }
            catch
            {
                // Any failure yields null ports, never a partial list.
                ports = null;
                return false;
            }
        }

        /// <summary>
        /// Open a specific serialport based on the Win32_PnPEntity instance passed
        /// </summary>
        /// <param name="port">Win32_PnPEntity instance</param>
        /// <returns>An open serialport</returns>
        public static SerialPort Open(Win32SerialPort port)
        {
            //
            // Just hardcoding settings. Nothing prevents loading up whatever from an ini file
            //
            var result = new SerialPort(port.Identifier)
            {
                DataBits = 8,
                Parity = Parity.None,
                StopBits = StopBits.One,
                WriteTimeout = (int)System.TimeSpan.FromSeconds(5).TotalMilliseconds,
                ReadTimeout = (int)System.TimeSpan.FromSeconds(5).TotalMilliseconds,
                NewLine = "\r\n",
                DtrEnable = true,
                RtsEnable = true
            };

            // Throws UnauthorizedAccessException when the port is in use, and the scanner records
            // such ports as unreachable.
            result.Open();
            return result;
        }
    }
}
