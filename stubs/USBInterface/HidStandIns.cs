// A replacement for the third-party USBInterface HID wrapper, handing on to HidSharp.
// This part is a seam of its own: the registry of in-process stand-in devices.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace USBInterface
{
    /// <summary>
    /// Registry of stand-in devices by vendor and product id. It is consulted before HidSharp by
    /// <see cref="UsbHelpers.FindDevicePath"/>, <see cref="USBDevice"/>,
    /// <see cref="HidSharp.HidSharpUsbDevice"/> and <see cref="HidSharp.HidSharpDeviceScanner"/>.
    /// A stand-in's device path is "standin:VVVV:PPPP" (hex) and matches any usage.
    /// </summary>
    public static class HidStandIns
    {
        private const string PathPrefix = "standin:";

        private static readonly object _lock = new object();
        private static readonly Dictionary<string, IHidStandIn> _devices = new Dictionary<string, IHidStandIn>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Raised after a stand-in was unregistered; devices opened on it report a disconnect.
        /// </summary>
        internal static event Action<IHidStandIn> Unregistered;

        /// <summary>
        /// Plugs a stand-in in. Throws if one is already registered for these ids.
        /// </summary>
        public static void Register(ushort vendorId, ushort productId, IHidStandIn device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            var path = PathOf(vendorId, productId);
            lock (_lock)
            {
                if (_devices.ContainsKey(path))
                {
                    throw new InvalidOperationException($"A stand-in is already registered as {path}.");
                }

                _devices.Add(path, device);
            }
        }

        /// <summary>
        /// Unplugs the stand-in: open devices on it raise DeviceDisconnectedEvent at once, scanners
        /// report it gone on their next poll. Returns false if none was registered.
        /// </summary>
        public static bool Unregister(ushort vendorId, ushort productId)
        {
            var path = PathOf(vendorId, productId);
            IHidStandIn device;
            lock (_lock)
            {
                if (!_devices.TryGetValue(path, out device))
                {
                    return false;
                }

                _devices.Remove(path);
            }

            Unregistered?.Invoke(device);
            return true;
        }

        internal static string PathOf(ushort vendorId, ushort productId)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}{1:X4}:{2:X4}", PathPrefix, vendorId, productId);
        }

        internal static bool IsStandInPath(string devicePath)
        {
            return devicePath != null && devicePath.StartsWith(PathPrefix, StringComparison.OrdinalIgnoreCase);
        }

        internal static bool IsRegistered(ushort vendorId, ushort productId)
        {
            return TryGet(PathOf(vendorId, productId), out _);
        }

        internal static bool TryGet(string devicePath, out IHidStandIn device)
        {
            device = null;
            if (!IsStandInPath(devicePath))
            {
                return false;
            }

            lock (_lock)
            {
                return _devices.TryGetValue(devicePath, out device);
            }
        }
    }
}
