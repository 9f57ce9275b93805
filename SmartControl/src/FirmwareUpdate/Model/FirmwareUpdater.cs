/*
 * Loads a firmware package, picks the package section that matches the device's USB vendor and
 * product ids, and flashes firmware through a bootloader serial port. OpenFirmwarePackageFile must
 * run before UpdateFirmware, because the update walks the candidate sections that the open call
 * stores. UpdateFirmware maps bootloader ids to sections and finds a port whose bootloader reports
 * a known id. It checks the binary's SHA-512 against the package, enters update mode and starts
 * transmission, with results arriving through callbacks. A 25-second one-shot timer races the
 * completion callback. Both claim _updateFinished with Interlocked.Exchange, so only the first one
 * proceeds. Every log line goes to NLog and to the in-memory UpdateLog.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Timers;
using LibEvremex;

using LibEvremex.Serial;
using LibEvremex.Serial.Exceptions;

using XModemProtocol.EventData;
using LogLevel = NLog.LogLevel;

namespace SmartControl.FirmwareUpdate.Model
{
    public class FirmwareUpdater : IDisposable
    {
        /// <summary>
        /// 25 * 1000 = 25,000 ms. The timer starts when UpdateFirmware begins and is stopped by
        /// completion, abort or timeout.
        /// </summary>
        private const int FIRMWARE_UPDATE_TIMEOUT_MS = 25 * 1000;

        /// <summary>
        /// An in-memory transcript of this update run. Both OpenFirmwarePackageFile and
        /// CloseFirmwarePackage clear it.
        /// </summary>
        public List<string> UpdateLog { get; private set; }
        public Device InitialDeviceSectionGuess { get; private set; }
        public FirmwareVersion LatestFirmware { get; private set; }

        private readonly Logger _logger;
        /// <summary>
        /// Every package section whose vendor and product ids match the device. This stays null
        /// until a package has been opened.
        /// </summary>
        private IEnumerable<Device> _deviceSectionCandidates;
        private readonly UsbDeviceInformationBase _usbDeviceInformation;
        private readonly FirmwarePackageContentExtractor _firmwarePackageContentExtractor;
        protected FirmwarePackageContent FirmwarePackageContent;

        public event Action FirmwarePackageLoaded;
        public event Action FirmwareTransmissionCompleted;
        public event Action FirmwareTransmissionFailed;
        /// <summary>
        /// AutoReset is false, so the timer fires at most once per Start.
        /// </summary>
        public System.Timers.Timer FirmwareUpdateTimeoutTimer;

        public FirmwareUpdater(UsbDeviceInformationBase usbDeviceInformation, Logger logger = null)
        {
            // Without an injected logger, the NLog logger is named after the device.
            _logger = logger ?? LogManager.GetLogger(usbDeviceInformation.DeviceName);
            _usbDeviceInformation = usbDeviceInformation;
            // 1024 is only the starting capacity. The list grows past it as needed.
            UpdateLog = new List<string>(1024);
            _firmwarePackageContentExtractor = new FirmwarePackageContentExtractor();
            FirmwareUpdateTimeoutTimer = new System.Timers.Timer
            {
                AutoReset = false,
                Interval = FIRMWARE_UPDATE_TIMEOUT_MS
            };
            FirmwareUpdateTimeoutTimer.Elapsed += OnFirmwareUpdateTimeOut;
        }

        /// <summary>
        /// Besides stopping the timer, this clears every event so that no subscriber is called
        /// after disposal.
        /// </summary>
        public void Dispose()
        {
            FirmwareUpdateTimeoutTimer.Stop();
            FirmwareUpdateTimeoutTimer.Elapsed -= OnFirmwareUpdateTimeOut;
            FirmwareUpdateTimeoutTimer.Dispose();
            
            FirmwarePackageLoaded = null;
            FirmwareTransmissionCompleted = null;
            FirmwareTransmissionFailed = null;
            DeviceAskedToReboot = null;
            FirmwareUpdateCompleted = null;
            FirmwareUpdateAborted = null;
        }

        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread. Exchange sets the flag to
        /// 1 and returns the old value, so if completion already claimed it, the timeout does
        /// nothing. Unlike Abort, this path raises FirmwareUpdateAborted without rebooting the
        /// bootloader.
        /// </summary>
        private void OnFirmwareUpdateTimeOut(object source, ElapsedEventArgs e)
        {
            if (System.Threading.Interlocked.Exchange(ref _updateFinished, 1) == 1)
            {
                return;
            }
            FirmwareUpdateTimeoutTimer.Stop();
            Log("Timeout on firmware update.", LogLevel.Error);
            FirmwareUpdateAborted?.Invoke();
        }

        private void Log(string message)
        {
            Log(message, NLog.LogLevel.Info);
        }

        private void Log(string message, LogLevel logLevel)
        {
            // The ids are printed as four-digit uppercase hex. For example, vendor id 255 and
            // product id 1 give "(00FF:0001)".
            string deviceName = $"{_usbDeviceInformation.DeviceName} ({_usbDeviceInformation.UsbVendorId:X4}:{_usbDeviceInformation.UsbProductId:X4})";
            // The message is concatenated into the template, while the device name is passed as
            // the structured {device} parameter.
            _logger.Log(logLevel, "FWU {device} | " + message, deviceName);
            // The timestamp uses local time to the millisecond, e.g. "yy-MM-dd HH:mm:ss.fff".
            UpdateLog.Add($"{DateTime.Now:yy-MM-dd HH:mm:ss.fff} | {deviceName} | {logLevel.Name}: {message}");
        }

        public void OpenFirmwarePackageFile(string pathToFirmwarePackage)
        {
            UpdateLog.Clear();
            Log("Using firmware package \"" + pathToFirmwarePackage + "\"");

            _firmwarePackageContentExtractor.PathToZipFile = pathToFirmwarePackage;
            FirmwarePackageContent = _firmwarePackageContentExtractor.GetFirmwarePackageContent();

            // ToList materialises the filter once, so later queries and UpdateFirmware reuse the
            // same list.
            _deviceSectionCandidates = FirmwarePackageContent
                .Device
                .Where(d => d.UsbVendorId == _usbDeviceInformation.UsbVendorId)
                .Where(d => d.UsbProductId == _usbDeviceInformation.UsbProductId)
                .ToList();
            // Prefers a section that also matches the product number and product type. Otherwise
            // it takes the first vendor/product match. For example, if two sections share the ids
            // but neither matches the product number, the first one is used.
            InitialDeviceSectionGuess = _deviceSectionCandidates.Where(d => d.ProductNummber == _usbDeviceInformation.ProductNumber)
                                                                .Where(d => d.ProductType == _usbDeviceInformation.ProductType)
                                                                .FirstOrDefault()
                                     ?? _deviceSectionCandidates.FirstOrDefault();

            if (InitialDeviceSectionGuess == null)
            {
                Log("Could not find any section for device in firmware package", LogLevel.Error);
                throw new FirmwarePackageDoesNotContainFirmwareForDeviceException(pathToFirmwarePackage, _usbDeviceInformation);
            }

            Log("Found section for device in firmware package");
            // This is null if the chosen section lists no firmware. The loaded event is still
            // raised in that case.
            LatestFirmware = GetLatestFirmwareVersion(InitialDeviceSectionGuess);
            FirmwarePackageLoaded?.Invoke();
        }

        public void CloseFirmwarePackage()
        {
            UpdateLog.Clear();
            InitialDeviceSectionGuess = null;
            LatestFirmware = null;
            FirmwarePackageContent = null;
        }

        /// <summary>
        /// Keeps only serial ports that report these fixed USB ids. A failed port query yields an
        /// empty list, so callers see no bootloader instead of an exception.
        /// </summary>
        List<Win32SerialPort> GetBootloaderSerialPorts()
        {
            bool serialPortsRetrieveSuccess = Serial.TryGetSerialPorts(out List<Win32SerialPort> winSerialPorts);

            if (serialPortsRetrieveSuccess)
            {
                List<Win32SerialPort> bootloaderSerialPorts = winSerialPorts
                                                              .Where(serialPort => serialPort.VID.Equals(0x30B7))
                                                              .Where(serialPort => serialPort.PID.Equals(0x0001))
                                                              .ToList();

                return bootloaderSerialPorts;
            }
            else
            {
                Log("Could not fetch serial ports, probably due to a WMI access error.", NLog.LogLevel.Warn);
                return new List<Win32SerialPort>();
            }
        }

        public void RebootDeviceBootedToBootloader()
        {
            // Reuses the communicator kept by UpdateFirmware if there is one. Otherwise it opens a
            // communicator on the first matching port.
            var bootloader = _bootloader ?? GetBootloaderSerialPorts().Select(serialPort => new BootloaderCommunicator(Serial.Open(serialPort)))
                                                                      .FirstOrDefault();

            try
            {
                // A BootloaderException thrown by this call is ignored, and nothing is raised to
                // the caller.
                bootloader?.Reboot();
            }
            catch (BootloaderException)
            {
            }
        }

        public event Action DeviceAskedToReboot;
        private BootloaderCommunicator _bootloader;
        /// <summary>
        /// Holds 0 while an update runs and 1 once completion or the timeout has claimed the
        /// result.
        /// </summary>
        private int _updateFinished;

        public event Action FirmwareUpdateCompleted;
        public event Action FirmwareUpdateAborted;

        private FirmwareVersion GetLatestFirmwareVersion(Device device)
        {
            // Sorts numerically by major, then minor, then revision. For example, 1.10.0 ranks
            // above 1.9.5, and 2.0.0 above both. It returns null when the section has no firmware
            // entries.
            return device.Firmware.OrderByDescending(fw => fw.MajorVersionNumber)
                         .ThenByDescending(fw => fw.MinorVersionNumber)
                         .ThenByDescending(fw => fw.RevisionVersionNumber)
                         .FirstOrDefault();
        }

        public async Task UpdateFirmware()
        {
            // Resets the claim flag before the timer starts, so a run after an earlier one can
            // still complete or time out.
            System.Threading.Interlocked.Exchange(ref _updateFinished, 0);
            FirmwareUpdateTimeoutTimer.Start();
            
            Dictionary<string, Device> bootloaderIdToDeviceSectionMapping = new Dictionary<string, Device>();
            foreach (Device deviceSectionCandidate in _deviceSectionCandidates)
            {
                IEnumerable<string> bootloaderIdsForDeviceSectionCandidate = deviceSectionCandidate.Bootloader.Select(bootloaderId => bootloaderId.Id);
                foreach (string bootloaderId in bootloaderIdsForDeviceSectionCandidate)
                {
                    // Dictionary.Add throws ArgumentException if two candidate sections list the
                    // same bootloader id.
                    bootloaderIdToDeviceSectionMapping.Add(bootloaderId, deviceSectionCandidate);
                }
            }

            _bootloader = null;
            // Each port is opened and asked for its id. A match is kept in _bootloader. A
            // non-match is disposed. If the query throws, the communicator is disposed and the
            // exception propagates out of UpdateFirmware.
            foreach (Win32SerialPort serialPort in GetBootloaderSerialPorts())
            {
                var communicator = new BootloaderCommunicator(Serial.Open(serialPort));
                try
                {
                    if (bootloaderIdToDeviceSectionMapping.ContainsKey(communicator.GetBootloaderId()))
                    {
                        _bootloader = communicator;
                        break;
                    }
                }
                catch
                {
                    communicator.Dispose();
                    throw;
                }
                communicator.Dispose();
            }
            
            if (_bootloader == null)
            {
                Abort("Bootloader not detected", NLog.LogLevel.Error);
                return;
            }
            
            Log("Bootloader detected");

            // The section is chosen by the id the bootloader reports. It can differ from
            // InitialDeviceSectionGuess, which is why LatestFirmware is recomputed.
            Device device = bootloaderIdToDeviceSectionMapping[_bootloader.GetBootloaderId()];
            LatestFirmware = GetLatestFirmwareVersion(device);

            if (LatestFirmware == null)
            {
                Abort("Could not find firmware for device", NLog.LogLevel.Error);
                return;
            }

            Log($"Newest firmware in package: {LatestFirmware.MajorVersionNumber}.{LatestFirmware.MinorVersionNumber}.{LatestFirmware.RevisionVersionNumber}");

            byte[] firmwareBinary = _firmwarePackageContentExtractor.GetFirmwareBinary(LatestFirmware.FileName);
            // ComputeSha512Hash returns uppercase hex, and != is an ordinal comparison. The
            // package's Sha512Hash must therefore be uppercase hex with no separators to match.
            var actualFirmwareHash = ComputeSha512Hash(firmwareBinary.ToArray());
            if (actualFirmwareHash != LatestFirmware.Sha512Hash)
            {
                Abort("Actual firmware hash \"" + actualFirmwareHash + "\" did not match expected hash", NLog.LogLevel.Error);
                return;
            }

            Log("Firmware hash OK");

            Log("Preparing device to accept firmware...");
            _bootloader.EnterUpdateMode();
            // Waits 250 ms between EnterUpdateMode and the start of transmission.
            await Task.Delay(TimeSpan.FromMilliseconds(250));

            Log("Transmitting firmware...");
            byte[] firmwareBytes = firmwareBinary.ToArray();
            // The outcome is reported only through these two callbacks, not through the Task this
            // method returns.
            _bootloader.TransmitFirmware(ref firmwareBytes, new EventHandler<CompletedEventArgs>((a, _) => WhenFirmwareTransmissionCompleted()),
                                                            new EventHandler<AbortedEventArgs>((a, _) => WhenFirmwareTransmissionAborted()));
        }

        /// <summary>
        /// An async void handler, so its exceptions cannot reach a caller. That is why the reboot
        /// step catches everything. After claiming the flag, it raises
        /// FirmwareTransmissionCompleted, waits 100 ms, reboots the device, raises
        /// DeviceAskedToReboot, waits 8 s and then raises FirmwareUpdateCompleted. A reboot failure
        /// is only logged, and FirmwareUpdateCompleted is then not raised.
        /// </summary>
        private async void WhenFirmwareTransmissionCompleted()
        {
            if (System.Threading.Interlocked.Exchange(ref _updateFinished, 1) == 1)
            {
                return;
            }
            FirmwareUpdateTimeoutTimer.Stop();
            
            Log("Firmware transmission succesful");
            FirmwareTransmissionCompleted?.Invoke();
            
            await Task.Delay(TimeSpan.FromMilliseconds(100));
            
            try
            {
                Log("Asking device to reboot...");
                await _bootloader.Reboot();

                DeviceAskedToReboot?.Invoke();

                await Task.Delay(TimeSpan.FromSeconds(8));
                FirmwareUpdateCompleted?.Invoke();
            }
            catch (Exception e)
            {
                Log("Failed to ask device to reboot: " + e.Message, LogLevel.Error);
            }
        }

        /// <summary>
        /// Does not check _updateFinished. It raises FirmwareTransmissionFailed first, then Abort
        /// raises FirmwareUpdateAborted.
        /// </summary>
        private void WhenFirmwareTransmissionAborted()
        {
            FirmwareUpdateTimeoutTimer.Stop();
            
            Log("Firmware transmission failed", NLog.LogLevel.Error);
            FirmwareTransmissionFailed?.Invoke();
            Abort("Could not send firmware binary to device", NLog.LogLevel.Error);
        }

        /// <summary>
        /// Stops the timer, logs, then reboots and disposes the bootloader. If Reboot throws a
        /// BootloaderException, the Dispose and null steps are skipped, but FirmwareUpdateAborted
        /// is still raised.
        /// </summary>
        void Abort(string message, NLog.LogLevel logLevel)
        {
            FirmwareUpdateTimeoutTimer.Stop();
            Log(message, logLevel);

            try
            {
                _bootloader?.Reboot();
                _bootloader?.Dispose();
                _bootloader = null;
            }
            catch (BootloaderException e)
            {
                _logger.Info(e, "Failed to reboot bootloader (this could be expected): {message}", e.Message);
            }

            FirmwareUpdateAborted?.Invoke();
        }

        /// <summary>
        /// Produces 128 uppercase hex characters, from the 64-byte digest with BitConverter's
        /// dashes removed, for comparison with the package's expected hash.
        /// </summary>
        private static string ComputeSha512Hash(byte[] sourceBytes)
        {
            using (var sha256Hash = SHA512.Create())
            {
                byte[] sourceHashBytes = sha256Hash.ComputeHash(sourceBytes);
                return BitConverter.ToString(sourceHashBytes)
                                   .Replace("-", string.Empty)
                                   .ToUpper();
            }
        }
    }
}
