/*
 * Finds serial ports whose USB IDs match a fixed vendor/product pair, opens each one, asks for its
 * bootloader id and records which known bootloader families answered. If port enumeration fails,
 * the method returns an empty result. Ports that refuse access are listed, and ids that match no
 * case are collected as unknown. Any exception other than UnauthorizedAccessException propagates
 * out of the method and ends the scan.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LibEvremex.Serial
{
    public static class BootloaderScanner
    {
        /// <summary>
        /// Each flag is set when any scanned port reported one of that family's ids. Several flags
        /// can be true at once when more than one device is connected.
        /// </summary>
        public class ScanResult
        {
            public bool SimPedalsSprintBootloaderDetected = false;
            public bool SimHandbrakeV2BootloaderDetected = false;
            public bool SimPedalsUltimateBootloaderDetected = false;
            public bool MagShiftBootloaderDetected = false;
            public bool SimPedalsRacecenterBootloaderDetected = false;
            public bool MagShiftMiniBootloaderDetected = false;
            public readonly List<string> UnreachableComPorts = new List<string>();
            public readonly List<string> UnknownBootloaders = new List<string>();
        }

        public static ScanResult ScanForBootloaders()
        {
            var result = new ScanResult();

            // With no port list there is nothing to scan, so the all-false result is returned, the
            // same as for a machine with no devices.
            if(Serial.TryGetSerialPorts(out List<Win32SerialPort> ports) == false)
                return result;

            // Ports whose IDs could not be parsed carry Win32SerialPort.UNKNOWN (-1), so they
            // never pass this filter.
            ports.Where(p=> p.VID.Equals(0x30B7) && p.PID.Equals(0x0001))
                .ToList()
                .ForEach(comPort =>
                {
                    try
                    {
                        // Serial.Open opens the port itself and can throw
                        // UnauthorizedAccessException when another process holds it. The catch
                        // below records that port as unreachable.
                        var communicator = new BootloaderCommunicator(Serial.Open(comPort));
                        var bootloaderId = communicator.GetBootloaderId();

                        switch (bootloaderId)
                        {
                            case "BOOTLOADER SHC    v1.00":
                            case "BOOTLOADER SHC309 v1.00":
                                result.SimHandbrakeV2BootloaderDetected = true;
                                break;

                            case "BOOTLOADER version 2.06":
                            case "BOOTLOADER SPC-S G18 v1.0.0":
                                result.SimPedalsSprintBootloaderDetected = true;
                                break;

                            case "BOOTLOADER SPC-U  v1.00":
                                result.SimPedalsUltimateBootloaderDetected = true;
                                break;
                            
                            case "MagShift Bootloader version 1.0.0":
                            case "MagShift Bootloader version 2.0.0":
                                result.MagShiftBootloaderDetected = true;
                                break;
                            
                            case "Evremex RaceCenter Bootloader version 2.0.1":
                                result.SimPedalsRacecenterBootloaderDetected = true;
                                break;
                            
                            case "MagShift Mini Bootloader version 2.0.0":
                                result.MagShiftMiniBootloaderDetected = true;
                                break;
                            

                            // A failed identifier request returns an empty string, which also
                            // lands here, so UnknownBootloaders may contain "".
                            default:
                                result.UnknownBootloaders.Add(bootloaderId);
                                break;
                        }
                        // Closes and disposes the port. This only runs when the switch completes
                        // without an exception.
                        communicator.Dispose();
                    }
                    catch (UnauthorizedAccessException)
                    {
                        result.UnreachableComPorts.Add(comPort.Identifier);
                    }
                });

            return result;
        }
    }
}
