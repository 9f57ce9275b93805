// A replacement for the third-party USBInterface HID wrapper, handing on to HidSharp.
// Written from its callers in LibEvremex.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using HidSharp;

namespace USBInterface
{
    /// <summary>
    /// Finding HID devices: registered stand-ins first, then HidSharp's device list.
    /// </summary>
    public static class UsbHelpers
    {
        /// <summary>
        /// Returns the path of the device's HID interface whose top-level collection has the given
        /// usage on the given usage page (4, 1 is a Generic Desktop joystick, 5, 1 a gamepad). If
        /// no interface has that usage the first one is taken. Null when the device is absent.
        /// </summary>
        public static string FindDevicePath(ushort vendorId, ushort productId, int usage, int usagePage)
        {
            return FindDevicePath(vendorId, productId, ((uint)usagePage << 16) | (ushort)usage);
        }

        /// <summary>
        /// Like the public overload; a null usage takes the first interface.
        /// </summary>
        internal static string FindDevicePath(ushort vendorId, ushort productId, uint? usage = null)
        {
            if (HidStandIns.IsRegistered(vendorId, productId))
            {
                return HidStandIns.PathOf(vendorId, productId);
            }

            var devices = GetHidDevices(vendorId, productId).ToList();
            var device = usage == null
                ? devices.FirstOrDefault()
                : devices.FirstOrDefault(d => HasUsage(d, usage.Value)) ?? devices.FirstOrDefault();
            return device?.DevicePath;
        }

        /// <summary>
        /// The HidSharp device at this path, or null.
        /// </summary>
        internal static HidDevice FindHidDevice(string devicePath)
        {
            try
            {
                return DeviceList.Local.GetHidDevices().FirstOrDefault(d => d.DevicePath == devicePath);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("USBInterface: listing HID devices failed: {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Which of the product ids are present now, as stand-ins or as real devices.
        /// </summary>
        internal static HashSet<ushort> FindPresentProductIds(ushort vendorId, IEnumerable<ushort> productIds)
        {
            var wanted = new HashSet<ushort>(productIds);
            var present = new HashSet<ushort>(wanted.Where(pid => HidStandIns.IsRegistered(vendorId, pid)));
            foreach (var device in GetHidDevices(vendorId, null))
            {
                if (wanted.Contains((ushort)device.ProductID))
                {
                    present.Add((ushort)device.ProductID);
                }
            }

            return present;
        }

        private static IEnumerable<HidDevice> GetHidDevices(ushort vendorId, ushort? productId)
        {
            try
            {
                return DeviceList.Local.GetHidDevices(vendorId, productId).ToList();
            }
            catch (Exception ex)
            {
                // No HID support on this machine (e.g. no libudev): only stand-ins are found.
                Trace.TraceWarning("USBInterface: listing HID devices failed: {0}", ex.Message);
                return Enumerable.Empty<HidDevice>();
            }
        }

        private static bool HasUsage(HidDevice device, uint usage)
        {
            try
            {
                return device.GetReportDescriptor().DeviceItems.Any(item => item.Usages.GetAllValues().Contains(usage));
            }
            catch (Exception)
            {
                // An unreadable report descriptor counts as no match.
                return false;
            }
        }
    }
}
