namespace LibEvremex.Serial
{
    /// <summary>
    /// A slightly different representation of a windows machine's
    /// serial com ports, using all attributes within the Win32_PNPEntity WMI class
    /// (see https://www.cim-model.com/cim_v216/root/cimv2/class/Win32_PnPEntity)
    /// </summary>
    public struct Win32SerialPort
    {
        /// <summary>
        /// Constant denoting an invalid value for a given attribute. Instead of null. E.g. VID = UNKNOWN
        /// </summary>
        public const int UNKNOWN = -1;

        /// <summary>
        /// Identifier in windows terms. e.g. "COM3"
        /// </summary>
        /// 
        public string Identifier { get; set; }

        /// <summary>
        /// The PnP ID of the physical device
        /// </summary>
        public string PlugAndPlayDeviceID { get; set; }
        
        /// <summary>
        /// Human readable Description of the device
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// USB Vendor ID
        /// </summary>
        public int VID { get; set; }

        /// <summary>
        /// USB Product ID
        /// </summary>
        public int PID { get; set; }

        public override string ToString()
        {
            // Example: "COM3" [Caption="USB Serial (COM3)", PNP="...", VID="0x30B7",
            // PID="0x0001"]. An unknown id of -1 prints as 0xFFFFFFFF.
            return $"\"{Identifier}\" [Caption=\"{Caption}\", PNP=\"{PlugAndPlayDeviceID}\", VID=\"0x{VID:X4}\", PID=\"0x{PID:X4}\"]";
        }
    }
}
