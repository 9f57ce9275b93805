/*
 * Shared core of a device firmware update: it opens a package, keeps the device sections whose USB
 * ids match the device's application ids, and records the newest firmware of one chosen section.
 * Subclasses supply the bootloader steps through the abstract members and use the shared timeout
 * timer, the Log helpers and the hash helper. OpenFirmwarePackageFile has to run before
 * TransmitFirmware, since it sets PackageFilepath, DeviceSectionCandidates and
 * LatestFirmwareInPackage that the subclasses read. Log writes each message to the NLog logger and
 * raises LogEvent with a timestamped line.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;
using LibEvremex.FirmwareUpdate.Exceptions;
using LibEvremex.FirmwareUpdate.Xml;
using LibEvremex.Framework;
using LibEvremex.Interface;
using LibEvremex.Model;
using NLog;
using static NLog.LogLevel;
using Device = LibEvremex.FirmwareUpdate.Xml.Device;
using LibEvremex.Serial.Exceptions;
using LibEvremex.Serial;
using Ionic.Zip;
using System.Diagnostics.CodeAnalysis;
using static LibEvremex.Model.DeviceSpec;
using System.Net.NetworkInformation;

namespace LibEvremex.FirmwareUpdate
{
    public abstract class FirmwareUpdaterBase : IDisposable
    {
        #region Fields

        private const int FirmwareUpdateTimeoutMs = 40000;

        private readonly Logger _logger;
        protected readonly IEvremexDevice Device;
        /// <summary>
        /// One-shot 40 s timer (AutoReset false); subclasses start it for a transfer, and when it
        /// elapses it only logs a timeout error without stopping the transfer.
        /// </summary>
        protected readonly System.Timers.Timer FirmwareUpdateTimeoutTimer = new System.Timers.Timer { AutoReset = false, Interval = FirmwareUpdateTimeoutMs };




        protected string PackageFilepath { get; private set; }
        private FirmwarePackageContent Package { get; set; }

        /// <summary>
        /// Sections of the opened package whose UsbVendorId and UsbProductId equal the device's
        /// application ids; null until OpenFirmwarePackageFile runs.
        /// </summary>
        protected IList<Device> DeviceSectionCandidates;
        /// <summary>
        /// Section that decides LatestFirmwareInPackage when a package is opened; a subclass may
        /// replace that value once the bootloader tells it the real section.
        /// </summary>
        private Device _initialDeviceSectionGuess;

        /// <summary>
        /// Null before a package is opened or when the chosen section lists no firmware.
        /// </summary>
        public FirmwareVersion? LatestFirmwareInPackage { get; protected set; }

        #endregion
        public abstract bool TryAccessBootloader();

        public abstract void RebootToBootloader();
        public abstract void RebootToApplication();

        public abstract void TransmitFirmware();

        protected FirmwareUpdaterBase(IEvremexDevice device)
        {
            Device = device;

            // DeviceSpec reads Device.DeviceSpec, so a null device throws here before the timer is
            // hooked up.
            _logger = LogManager.GetLogger(DeviceSpec.Name);
            FirmwareUpdateTimeoutTimer.Elapsed += OnFirmwareUpdateTimeoutTimerElapsed;
        }

        protected DeviceSpec DeviceSpec => Device.DeviceSpec;
        /// <summary>
        /// Stops and unhooks the timer before disposing it; the base class owns no other disposable
        /// resource.
        /// </summary>
        public void Dispose()
        {
            FirmwareUpdateTimeoutTimer.Stop();
            FirmwareUpdateTimeoutTimer.Elapsed -= OnFirmwareUpdateTimeoutTimerElapsed;
            FirmwareUpdateTimeoutTimer.Dispose();
        }

        /// <summary>
        /// Raised synchronously from Log with a line such as "14:03:22.517 [Info] Firmware hash
        /// OK".
        /// </summary>
        public event Action<string> LogEvent;

        /// <summary>
        /// Throws FirmwarePackageDoesNotContainFirmwareForDeviceException when no section matches,
        /// after PackageFilepath and Package have already been replaced; deserialization errors
        /// from the extractor pass through unchanged.
        /// </summary>
        public virtual void OpenFirmwarePackageFile(string filepath)
        {
            PackageFilepath = filepath;
            Log($"Opening Firmware package \"{filepath}\"");
            Package = FirmwarePackageContentExtractor.GetFirmwarePackageContent(PackageFilepath);


            DeviceSectionCandidates = Package.Device.
                Where(d => d.UsbVendorId == DeviceSpec.Application.VendorId).
                Where(d => d.UsbProductId == DeviceSpec.Application.ProductId).
                ToList();

            // An ExtendedIdentifier also carries product number and type, so a section matching
            // both is preferred; otherwise the first candidate is used. E.g. two sections share
            // vendor and product id with ProductNummber 2 and 5; a device with product number 5
            // and matching type gets the second.
            switch (DeviceSpec.Application)
            {
                case ExtendedIdentifier extendedHidIdentifier:
                    _initialDeviceSectionGuess = DeviceSectionCandidates.
                        FirstOrDefault(d => d.ProductNummber == extendedHidIdentifier.ProductNumber &&
                                            d.ProductType == extendedHidIdentifier.ProductType) ??
                                                 DeviceSectionCandidates.FirstOrDefault();
                    break;
                default:
                    _initialDeviceSectionGuess = DeviceSectionCandidates.FirstOrDefault();
                    break;
            }



            //Bail out if package is not valid for device
            if (_initialDeviceSectionGuess == null)
            {
                Log("Firmware package does not contain firmware for device", Error);
                throw new FirmwarePackageDoesNotContainFirmwareForDeviceException(filepath, DeviceSpec);
            }

            Log("Firmware package contains firmware for device");
            // If the chosen section lists no firmware this is null, while the package still counts
            // as valid for the device.
            LatestFirmwareInPackage = GetLatestFirmwareVersion(_initialDeviceSectionGuess);
        }

        /// <summary>
        /// Sorts by major, then minor, then revision, all descending, so 2.0.1 beats 1.9.9 and
        /// 1.4.10 beats 1.4.9; null when the list is empty.
        /// </summary>
        protected static FirmwareVersion? GetLatestFirmwareVersion(Device device)
        {
            return device.Firmware.OrderByDescending(fw => fw.MajorVersionNumber).
                                   ThenByDescending(fw => fw.MinorVersionNumber).
                                   ThenByDescending(fw => fw.RevisionVersionNumber).FirstOrDefault();
        }

        /// <summary>
        /// Runs on a thread-pool thread; it stops the timer and logs, and the update in progress
        /// goes on without being notified.
        /// </summary>
        private void OnFirmwareUpdateTimeoutTimerElapsed(object source, ElapsedEventArgs e)
        {
            FirmwareUpdateTimeoutTimer.Stop();
            Log("Timeout on firmware update.", Error);
        }

        protected void Log(string message)
        {
            Log(message, Info);
        }

        protected void Log(string message, LogLevel logLevel)
        {
            // Ids are formatted as four upper-case hex digits, so vendor 0x1A2B and product 0x0C3D
            // appear as 1A2B:0C3D.
            string deviceName = $"{DeviceSpec.Name} ({DeviceSpec.Application.VendorId:X4}:{DeviceSpec.Application.ProductId:X4})";
            _logger.Log(logLevel, "FWU {device} | " + message, deviceName);
            LogEvent?.Invoke($"{DateTime.Now:HH:mm:ss.fff} [{logLevel.Name}] {message}");
        }

        /// <summary>
        /// Returns the 64-byte SHA-512 digest as 128 upper-case hex characters without dashes, the
        /// form compared with FirmwareVersion.Sha512Hash.
        /// </summary>
        protected static string ComputeSha512Hash(byte[] sourceBytes)
        {
            using (System.Security.Cryptography.SHA512 sha512Hash = System.Security.Cryptography.SHA512.Create())
            {
                return BitConverter.ToString(sha512Hash.ComputeHash(sourceBytes)).Replace("-", string.Empty).ToUpper();
            }
        }
    }
}
