/*
 * Updates devices through an MCU manager client over the bootloader's serial port.
 * TryAccessBootloader records the first port with the bootloader's vendor and product ids;
 * TransmitFirmware extracts the newest package binary to a temporary file, uploads it to that port
 * through SimpleRetry.TryNow, deletes the file and throws if the upload did not succeed.
 * RebootToApplication sends a reset through the same port. The firmware sent is the
 * LatestFirmwareInPackage chosen when the package was opened.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using LibEvremex.FirmwareUpdate.Exceptions;
using LibEvremex.FirmwareUpdate.Xml;
using LibEvremex.Framework;
using LibEvremex.Interface;
using LibEvremex.McuBoot;
using LibEvremex.Serial;
using NLog;

namespace LibEvremex.FirmwareUpdate
{
    public abstract class McuBootFirmwareUpdaterBase : FirmwareUpdaterBase
    {
        private readonly McuMgrClient _mcuMgrClient;
        private Win32SerialPort? _port;

        protected McuBootFirmwareUpdaterBase(IEvremexDevice device) : base(device)
        {
            _mcuMgrClient = new McuMgrClient();
        }

        /// <summary>
        /// Looks for the serial port of the device's bootloader by its vendor and product id; the
        /// port found is the one firmware is uploaded through and the reset is sent to.
        /// </summary>
        public override bool TryAccessBootloader()
        {
            // Cleared first so a failed search keeps no port from an earlier call, which also
            // makes RebootToApplication skip the reset.
            _port = null;
            if (!SerialHelpers.TryGetSerialPorts(out List<Win32SerialPort> serialPorts)) { return false; }

            foreach (Win32SerialPort serialPort in serialPorts)
            {
                if (serialPort.VID == DeviceSpec.Bootloader.VendorId && serialPort.PID == DeviceSpec.Bootloader.ProductId)
                {
                    _port = serialPort;
                    return true;
                }
            }
            return false;
        }

        public override void RebootToApplication()
        {
            // Without a found port the reset is skipped and only logged.
            if (!_port.HasValue)
            {
                Log("Not rebooting to application because serial port is not available");
                return;
            }

            _mcuMgrClient.Reset(_port.Value);
        }

        public override void TransmitFirmware()
        {
            // Extraction comes first, so a null LatestFirmwareInPackage or a failed extract throws
            // before the port is checked.
            if(!TryExtractBinaryToTemporaryFile(out string filepath)) { throw new Exception($"Failed to extract firmware package to file '{filepath}'"); }

            if (!_port.HasValue)
            {
                Log("Can not upload firmware - serial port not available");
                throw new Exception("Bootloader serial port not available");
            }

            // The lambda only ever returns true, so a failed Upload shows up solely as an
            // exception, handled by SimpleRetry.TryNow with the arguments 10 and two seconds.
            bool success = SimpleRetry.TryNow(() =>
            {
                Log($"Uploading firmware... {_port}");
                _mcuMgrClient.Upload(_port.Value, filepath);
                Log("Done uploading firmware.");
                return true;
            }, 10, TimeSpan.FromSeconds(2));

            // The temporary file is deleted whether or not the upload succeeded, before the result
            // is checked; a failed delete is only logged.
            try
            {
                Log("Removing residual files...");
                File.Delete(filepath);
                Log("Residual files removed.");
            }
            catch (Exception)
            {
                Log("Failed to remove residual files (will automatically be removed on next reboot)");
            }

            if (!success)
            {
                Log("Failed to upload firmware to device. Device will reboot in 1 - 2 minutes.");
                throw new Exception("Failed to upload firmware to device.");
            }
        }

        /// <summary>
        /// Writes the entry named by LatestFirmwareInPackage.FileName into the temp directory under
        /// its bare file name, overwriting any file already there; e.g. entry "fw/app.bin" becomes
        /// app.bin in the temp folder.
        /// </summary>
        private bool TryExtractBinaryToTemporaryFile(out string? filepath)
        {
            if (LatestFirmwareInPackage == null)
            {
                filepath = null;
                return false;
            }

            string tempFirmwareBinaryFilename = LatestFirmwareInPackage.FileName;
            filepath = Path.Combine(Path.GetTempPath(), Path.GetFileName(tempFirmwareBinaryFilename));
            try
            {
                using (FileStream fileStream = new FileStream(filepath, FileMode.Create))
                {
                    // The entry is written straight into the file stream, so the file holds the
                    // binary once this returns true.
                    return FirmwarePackageContentExtractor.ExtractFileFromPackage(fileStream, PackageFilepath, LatestFirmwareInPackage.FileName);
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
