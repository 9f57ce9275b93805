/*
 * Connects the device controllers to USB hardware. The constructor builds one controller per
 * device type, all sharing a single SimProfileController, so they exist before any hardware is
 * present. StartScanning creates one DeviceScanner per product ID under the common vendor ID and
 * hooks its DeviceArrived event. When a device turns up, its handler opens a fresh USBDevice and
 * passes it to the matching controller through SetUsbDevice. StopScanning stops and discards every
 * scanner and then closes the controllers' connections, so the expected order is construct,
 * StartScanning, StopScanning.
 */
using System;
using USBInterface;
using LibEvremex.Sim_Pedals_Sprint;
using LibEvremex.Sim_Handbrake_V2;
using LibEvremex.Sim_Pedals_Ultimate;
using LibEvremex.Sim_Pedals_Racecenter;
using LibEvremex.Sim_Wheel_One;
using LibEvremex.Sim_MagShift;
using LibEvremex.Sim_MagShift_Mini;

namespace LibEvremex
{
    public class SimController
    {
        /// <summary>
        /// The one vendor ID used for every product; the product ID alone picks which scanner,
        /// handler and controller belong together.
        /// </summary>
        public const UInt16 EVREMEX_USB_VENDOR_ID = 0x30B7;
        public const UInt16 SIM_PEDALS_SPRINT_USB_PRODUCT_ID = 0x1001;
        public const UInt16 SIM_HANDBRAKE_V2_USB_PRODUCT_ID = 0x1002;
        public const UInt16 SIM_PADELS_ULTIMATE_USB_PRODUCT_ID = 0x1003;
        public const UInt16 SIM_PEDALS_RACECENTER_USB_PRODUCT_ID = 0x1004;
        public const UInt16 SIM_MAGSHIFT_USB_PRODUCT_ID = 0x1005;
        public const UInt16 SIM_MAGSHIFT_MINI_USB_PRODUCT_ID = 0x1006;
        public const UInt16 SIM_WHEEL_ONE_USB_PRODUCT_ID = 0x1008;
        
        /// <summary>
        /// Passed as the last USBDevice constructor argument by the Sprint, Handbrake V2, Ultimate,
        /// Racecenter and MagShift Mini handlers; each value must match that product's report size.
        /// </summary>
        private const int SIM_PEDALS_SPRINT_USB_HID_REPORT_LENGTH = 6;
        private const int SIM_HANDBRAKE_V2_USB_HID_REPORT_LENGTH = 6;
        private const int SIM_PADELS_ULTIMATE_USB_HID_REPORT_LENGTH = 18;
        private const int SIM_PEDALS_RACECENTER_USB_HID_REPORT_LENGTH = 18;
        private const int SIM_MAGSHIFT_USB_HID_REPORT_LENGTH = 64;
        private const int SIM_MAGSHIFT_MINI_USB_HID_REPORT_LENGTH = 64;
        private const int SIM_WHEEL_ONE_USB_HID_REPORT_LENGTH = 64;

        /// <summary>
        /// Given to every DeviceScanner as its scan interval; at 2000 ms, a device plugged in
        /// between polls is reported on the next poll.
        /// </summary>
        private const int SCAN_INTERVAL_IN_MS = 2000;

        /// <summary>
        /// Each scanner is null before StartScanning and again after StopScanning; the null checks
        /// in StopScanning depend on this.
        /// </summary>
        private DeviceScanner? _simPedalsSprintScanner = null;
        private DeviceScanner? _simHandbrakeV2Scanner = null;
        private DeviceScanner? _simPedalsUltimateScanner = null;
        private DeviceScanner? _simPedalsRacecenterScanner = null;
        private DeviceScanner? _simMagShiftScanner = null;
        private DeviceScanner? _simMagShiftMiniScanner = null;
        private DeviceScanner? _simWheelOneScanner = null;

        /// <summary>
        /// The same SimProfileController instance goes to every device controller, so all of them
        /// share one profile state.
        /// </summary>
        public SimController()
        {
            SimProfileController = new SimProfileController();

            SimPedalsSprint = new SimPedalsSprintController(SimProfileController,
                                                            EVREMEX_USB_VENDOR_ID,
                                                            SIM_PEDALS_SPRINT_USB_PRODUCT_ID);
            SimHandbrakeV2 = new SimHandbrakeV2Controller(SimProfileController,
                                                          EVREMEX_USB_VENDOR_ID,
                                                          SIM_HANDBRAKE_V2_USB_PRODUCT_ID);
            SimPedalsUltimate = new SimPedalsUltimateController(SimProfileController,
                                                                EVREMEX_USB_VENDOR_ID,
                                                                SIM_PADELS_ULTIMATE_USB_PRODUCT_ID);
            SimPedalsRacecenter = new SimPedalsRacecenterController(SimProfileController,
                                                                    EVREMEX_USB_VENDOR_ID,
                                                                    SIM_PEDALS_RACECENTER_USB_PRODUCT_ID);
            SimMagShift = new SimMagShiftController(SimProfileController,
                                                    EVREMEX_USB_VENDOR_ID,
                                                    SIM_MAGSHIFT_USB_PRODUCT_ID);
            SimMagShiftMini = new SimMagShiftMiniController(SimProfileController,
                                                    EVREMEX_USB_VENDOR_ID,
                                                    SIM_MAGSHIFT_MINI_USB_PRODUCT_ID);
            // Wheel One's controller takes only the profile controller; its vendor and product IDs
            // come into play only when OnSimWheelOneConnected builds its USBDevice.
            SimWheelOne = new SimWheelOneController(SimProfileController);
        }

        /// <summary>
        /// These are assigned only in the constructor, so they hold the same instances for the
        /// lifetime of this object.
        /// </summary>
        public SimProfileController SimProfileController { get; private set; }
        public SimPedalsSprintController SimPedalsSprint { get; private set; }
        public SimHandbrakeV2Controller SimHandbrakeV2 { get; private set; }
        public SimPedalsUltimateController SimPedalsUltimate { get; private set; }
        public SimPedalsRacecenterController SimPedalsRacecenter { get; private set; }
        public SimMagShiftController SimMagShift { get; private set; }
        public SimWheelOneController SimWheelOne { get; private set; }
        public SimMagShiftMiniController SimMagShiftMini { get; private set; }

        /// <summary>
        /// Each scanner gets its handler before StartAsyncScan runs, so the handler is already
        /// attached when the first scan raises DeviceArrived.
        /// </summary>
        public void StartScanning()
        {
            _simPedalsSprintScanner = new DeviceScanner(EVREMEX_USB_VENDOR_ID, 
                                                        SIM_PEDALS_SPRINT_USB_PRODUCT_ID,
                                                        SCAN_INTERVAL_IN_MS);
            _simHandbrakeV2Scanner = new DeviceScanner(EVREMEX_USB_VENDOR_ID,
                                                       SIM_HANDBRAKE_V2_USB_PRODUCT_ID,
                                                       SCAN_INTERVAL_IN_MS);
            _simPedalsUltimateScanner = new DeviceScanner(EVREMEX_USB_VENDOR_ID,
                                                          SIM_PADELS_ULTIMATE_USB_PRODUCT_ID,
                                                          SCAN_INTERVAL_IN_MS);
            _simPedalsRacecenterScanner = new DeviceScanner(EVREMEX_USB_VENDOR_ID,
                                                            SIM_PEDALS_RACECENTER_USB_PRODUCT_ID,
                                                            SCAN_INTERVAL_IN_MS);
            _simMagShiftScanner = new DeviceScanner(EVREMEX_USB_VENDOR_ID,
                                                    SIM_MAGSHIFT_USB_PRODUCT_ID,
                                                    SCAN_INTERVAL_IN_MS);
            _simMagShiftMiniScanner = new DeviceScanner(EVREMEX_USB_VENDOR_ID,
                                                    SIM_MAGSHIFT_MINI_USB_PRODUCT_ID,
                                                    SCAN_INTERVAL_IN_MS);
            _simWheelOneScanner = new DeviceScanner(EVREMEX_USB_VENDOR_ID,
                                                    SIM_WHEEL_ONE_USB_PRODUCT_ID,
                                                    SCAN_INTERVAL_IN_MS);

            _simPedalsSprintScanner.DeviceArrived += OnSimPedalsSprintConnected;
            _simHandbrakeV2Scanner.DeviceArrived += OnSimHandbrakeV2Connected;
            _simPedalsUltimateScanner.DeviceArrived += OnSimPedalsUltimateConnected;
            _simPedalsRacecenterScanner.DeviceArrived += OnSimPedalsRacecenterConnected;
            _simMagShiftScanner.DeviceArrived += OnSimMagShiftConnected;
            _simMagShiftMiniScanner.DeviceArrived += OnSimMagShiftMiniConnected;
            _simWheelOneScanner.DeviceArrived += OnSimWheelOneConnected;

            _simPedalsSprintScanner.StartAsyncScan();
            _simHandbrakeV2Scanner.StartAsyncScan();
            _simPedalsUltimateScanner.StartAsyncScan();
            _simPedalsRacecenterScanner.StartAsyncScan();
            _simMagShiftScanner.StartAsyncScan();
            _simMagShiftMiniScanner.StartAsyncScan();
            _simWheelOneScanner.StartAsyncScan();
        }

        /// <summary>
        /// Each scanner is checked for null, stopped and then cleared, so calling this before
        /// StartScanning or more than once skips the missing scanners.
        /// </summary>
        public void StopScanning()
        {
            if (_simPedalsSprintScanner != null)
            { 
                _simPedalsSprintScanner.StopAsyncScan();
                _simPedalsSprintScanner = null;
            }
            if (_simHandbrakeV2Scanner != null)
            {
                _simHandbrakeV2Scanner.StopAsyncScan();
                _simHandbrakeV2Scanner = null;
            }
            if (_simPedalsUltimateScanner != null)
            {
                _simPedalsUltimateScanner.StopAsyncScan();
                _simPedalsUltimateScanner = null;
            }
            if (_simPedalsRacecenterScanner != null)
            {
                _simPedalsRacecenterScanner.StopAsyncScan();
                _simPedalsRacecenterScanner = null;
            }
            if (_simMagShiftScanner != null)
            {
                _simMagShiftScanner.StopAsyncScan();
                _simMagShiftScanner = null;
            }
            if (_simMagShiftMiniScanner != null)
            {
                _simMagShiftMiniScanner.StopAsyncScan();
                _simMagShiftMiniScanner = null;
            }
            if (_simWheelOneScanner != null)
            {
                _simWheelOneScanner.StopAsyncScan();
                _simWheelOneScanner = null;
            }
            
            // Connections are closed only after all scanners have been stopped and cleared.
            SimPedalsSprint.CloseConnection();
            SimHandbrakeV2.CloseConnection();
            SimPedalsUltimate.CloseConnection();
            SimPedalsRacecenter.CloseConnection();
            SimMagShift.CloseConnection();
            SimMagShiftMini.CloseConnection();
        }
        /// <summary>
        /// Each arrival builds a new USBDevice from the vendor ID, product ID and report length and
        /// hands it to the controller; the sender and event arguments are not used.
        /// </summary>
        private void OnSimPedalsSprintConnected(object? s, EventArgs a)
        {
            SimPedalsSprint.SetUsbDevice(new USBDevice(EVREMEX_USB_VENDOR_ID, SIM_PEDALS_SPRINT_USB_PRODUCT_ID, null, true, SIM_PEDALS_SPRINT_USB_HID_REPORT_LENGTH));
        }

        private void OnSimHandbrakeV2Connected(object? s, EventArgs a)
        {
            SimHandbrakeV2.SetUsbDevice(new USBDevice(EVREMEX_USB_VENDOR_ID, SIM_HANDBRAKE_V2_USB_PRODUCT_ID, null, true, SIM_HANDBRAKE_V2_USB_HID_REPORT_LENGTH));
        }

        private void OnSimPedalsUltimateConnected(object? s, EventArgs a)
        {
            SimPedalsUltimate.SetUsbDevice(new USBDevice(EVREMEX_USB_VENDOR_ID, SIM_PADELS_ULTIMATE_USB_PRODUCT_ID, null, true, SIM_PADELS_ULTIMATE_USB_HID_REPORT_LENGTH));
        }

        private void OnSimPedalsRacecenterConnected(object? s, EventArgs a)
        {
            SimPedalsRacecenter.SetUsbDevice(new USBDevice(EVREMEX_USB_VENDOR_ID, SIM_PEDALS_RACECENTER_USB_PRODUCT_ID, null, true, SIM_PEDALS_RACECENTER_USB_HID_REPORT_LENGTH));
        }

        private void OnSimMagShiftConnected(object? s, EventArgs a)
        {
            // Uses a different USBDevice overload than the pedal handlers: two extra numeric
            // arguments and false, with no report length.
            SimMagShift.SetUsbDevice(new USBDevice(EVREMEX_USB_VENDOR_ID, SIM_MAGSHIFT_USB_PRODUCT_ID, 0x05, 0x01, false));
        }

        private void OnSimWheelOneConnected(object? s, EventArgs a)
        {
            // Same overload as MagShift with a different first number; the object initializer also
            // sets UsbProtocolMode to Interrupt, which no other handler here does.
            SimWheelOne.SetUsbDevice(new USBDevice(EVREMEX_USB_VENDOR_ID, SIM_WHEEL_ONE_USB_PRODUCT_ID, 0x04, 0x01, false)
                {UsbProtocolMode = EUsbProtocolMode.Interrupt});
        }
        private void OnSimMagShiftMiniConnected(object? s, EventArgs a)
        {
            // Combines both forms: the numeric arguments from the MagShift overload, followed by
            // true and the 64-byte report length.
            SimMagShiftMini.SetUsbDevice(new USBDevice(EVREMEX_USB_VENDOR_ID, SIM_MAGSHIFT_MINI_USB_PRODUCT_ID, 0x05, 0x01, true, SIM_MAGSHIFT_MINI_USB_HID_REPORT_LENGTH));
        }
    }
}
