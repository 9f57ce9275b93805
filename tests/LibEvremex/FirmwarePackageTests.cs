/*
 * Tests LegacyFirmwareUpdater against firmware packages written on the fly. WritePackage
 * serializes a manifest for one device with two firmware versions, zips it with both binaries into
 * a temp file, and each test then opens that file through the updater. Each test gets its own temp
 * file and SimController, and Dispose deletes the file. The wizard test also registers a
 * LegacyPedalDevice through HidStandIns, so the scanner finds it under the RaceCenterEdition
 * product id, and removes it in a finally block. The collection attribute keeps these tests from
 * running in parallel with other classes in the same collection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Xml.Serialization;
using EvremexDevices;
using Ionic.Zip;
using LibEvremex;
using LibEvremex.Enum;
using LibEvremex.FirmwareUpdate;
using LibEvremex.FirmwareUpdate.Exceptions;
using LibEvremex.FirmwareUpdate.Xml;
using LibEvremex.Sim_Pedals_Racecenter.Enum;
using USBInterface;
using Xunit;

namespace Tests.LibEvremex
{
    /// <summary>
    /// Firmware packages are zips holding a Contents.xml manifest and the firmware binaries it
    /// names. The legacy updater finds a device's section by its USB vendor and product id.
    /// </summary>
    [Collection("Evremex devices")]
    public class FirmwarePackageTests : IDisposable
    {
        private static readonly byte[] Binary = { 0x0C, 0x94, 0x34, 0x00, 0xFF };
        /// <summary>
        /// GetTempFileName creates an empty file; zip.Save then overwrites it.
        /// </summary>
        private readonly string _file = Path.GetTempFileName();
        private readonly SimController _sim = new SimController();

        public void Dispose() => File.Delete(_file);

        private void WritePackage(int productId, string sha512Hash)
        {
            var device = new Device { Name = "Sprint", UsbVendorId = 0x30B7, UsbProductId = productId, Bootloader = new List<BootloaderId> { new BootloaderId { Id = "BOOTLOADER version 2.06" } } };
            // Both versions carry the same hash, although the 1.10 entry holds different bytes;
            // only the newest entry is used below.
            device.Firmware.Add(new FirmwareVersion { MajorVersionNumber = 1, MinorVersionNumber = 10, FileName = "sprint-1.10.0.bin", Sha512Hash = sha512Hash });
            device.Firmware.Add(new FirmwareVersion { MajorVersionNumber = 1, MinorVersionNumber = 11, FileName = "sprint-1.11.0.bin", Sha512Hash = sha512Hash });
            var content = new FirmwarePackageContent { Major = 1 };
            content.Device.Add(device);

            // The manifest is serialized into memory first because AddEntry takes its bytes.
            var manifest = new MemoryStream();
            new XmlSerializer(typeof(FirmwarePackageContent)).Serialize(manifest, content);
            using (var zip = new ZipFile())
            {
                zip.AddEntry("Contents.xml", manifest.ToArray());
                zip.AddEntry("sprint-1.10.0.bin", new byte[] { 1 });
                zip.AddEntry("sprint-1.11.0.bin", Binary);
                zip.Save(_file);
            }
        }

        [Fact]
        public void PackageIsOpenedAndTheNewestFirmwareForTheDeviceIsFound()
        {
            // The hash is the SHA-512 of Binary as uppercase hex: BitConverter.ToString yields
            // pairs such as "0C-94", and removing the dashes leaves "0C94".
            WritePackage(0x1001, BitConverter.ToString(SHA512.Create().ComputeHash(Binary)).Replace("-", ""));
            var updater = new LegacyFirmwareUpdater(_sim.SimPedalsSprint);

            updater.OpenFirmwarePackageFile(_file);

            // Version 1.11 is expected over 1.10, so the updater picks the entry with the higher
            // version.
            Assert.Equal("sprint-1.11.0.bin", updater.LatestFirmwareInPackage.FileName);
            Assert.Equal(Binary, FirmwarePackageContentExtractor.GetFirmwareBinary(_file, updater.LatestFirmwareInPackage.FileName));
        }

        /// <summary>
        /// The steps of the update wizard (GenericFirmwareUpdateWindowViewModel) as it calls them:
        /// the package is opened, the device is asked to reboot into its bootloader, which is then
        /// polled for. Serial bootloaders are found through WMI, which Mono lacks, so here none
        /// answers and the transfer is refused before the hash is checked.
        /// </summary>
        [Fact]
        public void WizardOpensThePackageRebootsTheDeviceAndRefusesToTransmitWithoutABootloader()
        {
            var device = new LegacyPedalDevice();
            HidStandIns.Register(0x30B7, (ushort)EProductId.RaceCenterEdition, device);
            try
            {
                _sim.StartScanning();
                var racecenter = _sim.SimPedalsRacecenter;
                var watch = Stopwatch.StartNew();
                // One stopwatch serves both waits, so the scan and the reboot command share a
                // 20-second budget, polled every 5 ms.
                while (!racecenter.IsNormallyAvailable && watch.ElapsedMilliseconds < 20000) { Thread.Sleep(5); }
                WritePackage((int)EProductId.RaceCenterEdition, "not the hash");
                var updater = new LegacyFirmwareUpdater(racecenter);
                var log = new List<string>();
                updater.LogEvent += log.Add;

                updater.OpenFirmwarePackageFile(_file);
                // Opening the package must also find firmware newer than the version the scanned
                // device reports.
                Assert.True(updater.LatestFirmwareInPackage.GetVersion() > racecenter.FirmwareVersion.GetValue());

                updater.RebootToBootloader();
                // Waits until the device has something under the HID_CMD_START_BOOTLOADER index,
                // which the next assert requires.
                while (device[(int)ESimPedalsRacecenterCommand.HID_CMD_START_BOOTLOADER] == null && watch.ElapsedMilliseconds < 20000) { Thread.Sleep(5); }
                Assert.NotNull(device[(int)ESimPedalsRacecenterCommand.HID_CMD_START_BOOTLOADER]);
                Assert.False(updater.TryAccessBootloader());

                // TransmitFirmware does not throw here; the refusal is seen only as the error line
                // in the log.
                updater.TransmitFirmware();
                Assert.Contains(log, line => line.EndsWith("[Error] Bootloader not detected"));
                updater.Dispose();
            }
            finally
            {
                // Scanning stops and the registration is removed even when an assert fails, so
                // later tests cannot find this device.
                _sim.StopScanning();
                HidStandIns.Unregister(0x30B7, (ushort)EProductId.RaceCenterEdition);
            }
        }

        [Fact]
        public void PackageWithoutTheDeviceIsRefused()
        {
            // Only the product id differs from the first test, which opens its package with the
            // same Sprint device, so this package names no device the updater looks for.
            WritePackage(0x1002, "");
            var updater = new LegacyFirmwareUpdater(_sim.SimPedalsSprint);

            Assert.Throws<FirmwarePackageDoesNotContainFirmwareForDeviceException>(() => updater.OpenFirmwarePackageFile(_file));
        }
    }
}
