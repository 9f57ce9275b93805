/*
 * Updates devices whose serial bootloader reports a bootloader id string. Opening a package maps
 * every bootloader id listed in the candidate sections to its section; TryAccessBootloader opens
 * matching serial ports and keeps the first bootloader whose id is in that map, and
 * TransmitFirmware uses the same id to choose the section, checks the newest binary's SHA-512 hash
 * and sends it. Failures go through CancelFirmwareUpdateProcedure, which stops the timer, reboots
 * the bootloader to the application and drops it so the next TryAccessBootloader searches again.
 */
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Linq;
using System.Threading;
using LibEvremex.FirmwareUpdate.Xml;
using LibEvremex.Framework;
using LibEvremex.Interface;
using LibEvremex.Serial;
using LibEvremex.Serial.Exceptions;
using NLog;
using XModemProtocol.EventData;
using static NLog.LogLevel;

namespace LibEvremex.FirmwareUpdate
{
    public class LegacyFirmwareUpdater : FirmwareUpdaterBase
    {
        /// <summary>
        /// Filled by OpenFirmwarePackageFile; since Add is used, a package listing the same
        /// bootloader id twice makes opening it throw.
        /// </summary>
        private readonly Dictionary<string, Device> _bootloaderIdToDeviceSectionMapping = new Dictionary<string, Device>();

        /// <summary>
        /// Open bootloader kept between TryAccessBootloader and TransmitFirmware; null when none
        /// was found or after a cancel.
        /// </summary>
        private LegacyBootloader _bootloader;

        public LegacyFirmwareUpdater(UsbDeviceInformationBase usbDeviceInformation) : base(usbDeviceInformation) { }

        public override void RebootToApplication()
        {
            try
            {
                // Does nothing without an open bootloader; a BootloaderException is logged at Info
                // and not rethrown.
                _bootloader?.Reboot();
            }
            catch (BootloaderException ex)
            {
                Log($"Failed to reboot bootloader (this could be expected): {ex.Message}");
            }
        }

        public override void OpenFirmwarePackageFile(string filepath)
        {
            base.OpenFirmwarePackageFile(filepath);

            // Cleared so ids from a previously opened package neither linger nor collide with the
            // new ones.
            _bootloaderIdToDeviceSectionMapping.Clear();

            foreach (Device device in DeviceSectionCandidates)
            {
                foreach (string bootloaderId in device.Bootloader.Select(bootloaderId => bootloaderId.Id))
                {
                    _bootloaderIdToDeviceSectionMapping.Add(bootloaderId, device);
                }
            }
        }

        public override bool TryAccessBootloader()
        {
            // Returns at once when a bootloader is already open, so repeated calls keep the same
            // connection.
            if (_bootloader != null) { return true; }


            if (!SerialHelpers.TryGetSerialPorts(out List<Win32SerialPort>? serialPorts))
            {
                _bootloader = null;
                return false;
            }

            // The query is lazy: ports with the bootloader's vendor and product id are opened one
            // at a time and the search stops at the first known id, so later ports are never
            // opened.
            _bootloader = serialPorts
                .Where(serialPort => serialPort.VID == DeviceSpec.Bootloader.VendorId)
                .Where(serialPort => serialPort.PID == DeviceSpec.Bootloader.ProductId)
                .Select(serialPort => new LegacyBootloader(SerialHelpers.Open(serialPort)))
                .FirstOrDefault(candidate =>
                {
                    string bootloaderId = candidate.BootloaderId;
                    bool isKnownBootloader = _bootloaderIdToDeviceSectionMapping.ContainsKey(bootloaderId);
                    // Bootloaders with unknown ids are disposed here, as only the chosen one is
                    // kept and disposed later by a cancel.
                    if (!isKnownBootloader) { candidate.Dispose(); }
                    return isKnownBootloader;
                });

            return _bootloader != null;
        }

        public override void RebootToBootloader()
        {
            // Only devices implementing IFirmwareRebootable are rebooted; for any other device
            // this does nothing.
            if (Device is IFirmwareRebootable device) { device.RebootIntoBootloader(); }
        }

        public override void TransmitFirmware()
        {
            // Started before the checks; each failure path below stops it again through
            // CancelFirmwareUpdateProcedure.
            FirmwareUpdateTimeoutTimer.Start();

            if (_bootloader == null)
            {
                CancelFirmwareUpdateProcedure("Bootloader not detected", Error);
                return;
            }

            Log("Bootloader detected");


            // The section is chosen again by the id the bootloader reported, which may differ from
            // the guess made when the package was opened, so LatestFirmwareInPackage is replaced.
            Device device = _bootloaderIdToDeviceSectionMapping[_bootloader.BootloaderId];
            LatestFirmwareInPackage = GetLatestFirmwareVersion(device);
            if (LatestFirmwareInPackage == null)
            {
                CancelFirmwareUpdateProcedure("Could not find firmware for device", Error);
                return;
            }

            Log($"Latest firmware in package: {LatestFirmwareInPackage.GetVersion()}");
            // A missing entry throws FailedToReadFirmwareBinaryException out of this method rather
            // than going through CancelFirmwareUpdateProcedure.
            byte[] firmwareBinary = FirmwarePackageContentExtractor.GetFirmwareBinary(PackageFilepath, LatestFirmwareInPackage.FileName);

            string binaryHash = ComputeSha512Hash(firmwareBinary.ToArray());
            // The string comparison is case-sensitive, so the package must store the hash in the
            // upper-case hex that ComputeSha512Hash returns.
            if (binaryHash != LatestFirmwareInPackage.Sha512Hash)
            {
                CancelFirmwareUpdateProcedure(
                    $"Actual firmware hash \"{binaryHash}\" did not match expected hash",
                    Error);
                return;
            }

            Log("Firmware hash OK");

            Log("Preparing device to accept firmware...");
            _bootloader.EnterUpdateMode();
            Thread.Sleep(150);

            Log("Transmitting firmware...");
            // Returns once the transfer has ended. The handlers below report the result.
            _bootloader.TransmitFirmware(firmwareBinary.ToArray(),
                this.HandleFirmwareTransmissionCompleted,
                this.HandleFirmwareTransmissionAborted);
        }

        /// <summary>
        /// Only a completed transfer stops the timer without cancelling; the bootloader stays open.
        /// </summary>
        private void HandleFirmwareTransmissionCompleted(object _,CompletedEventArgs __)
        {
            FirmwareUpdateTimeoutTimer.Stop();
            Log("Firmware transmission succesful");
        }

        /// <summary>
        /// An aborted transfer is logged, then cancelled, which reboots the bootloader to the
        /// application and releases it.
        /// </summary>
        private void HandleFirmwareTransmissionAborted(object _, AbortedEventArgs __)
        {
            Log("Firmware transmission failed", Error);
            CancelFirmwareUpdateProcedure("Could not send firmware binary to device", Error);
        }

        /// <summary>
        /// The reboot needs the bootloader still open, so it runs before Dispose; clearing the
        /// field makes the next TryAccessBootloader search the ports again.
        /// </summary>
        private void CancelFirmwareUpdateProcedure(string message, LogLevel logLevel)
        {
            FirmwareUpdateTimeoutTimer.Stop();
            Log(message, logLevel);
            RebootToApplication();
            _bootloader?.Dispose();
            _bootloader = null;
        }
    }
}
