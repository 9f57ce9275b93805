using LibEvremex.Enum;
using LibEvremex.Framework;
using System;

namespace LibEvremex.Interface
{
    /// <summary>
    /// Read-only view of a device. Each changing value has a matching EventWrapper that reports it.
    /// </summary>
    public interface IDeviceInformation
    {
        #region DeviceProperties
        /// <summary>
        /// Device Name of the device for the operating system.
        /// </summary>
        string DeviceName { get; }

        /// <summary>
        /// Usb Vendor ID of the device
        /// </summary>
        int UsbVendorId { get; }

        /// <summary>
        /// Usb Product ID of the device.
        /// </summary>
        int UsbProductId { get; }

        /// <summary>
        /// Major Version number of the firmware.
        /// </summary>
        int FirmwareVersionMajorNumber { get; }

        /// <summary>
        /// Minor Version number of the firmware.
        /// </summary>
        int FirmwareVersionMinorNumber { get; }

        /// <summary>
        /// Revision Version number of the firmware.
        /// </summary>
        int FirmwareVersionRevisionNumber { get; }

        /// <summary>
        /// Product number of the device.
        /// </summary>
        int? ProductNumber { get; }

        /// <summary>
        /// Product type of Zero race center.
        /// </summary>
        int? ProductType { get; }

        /// <summary>
        /// Device status of the device.
        /// </summary>
        ESimDeviceStatus DeviceStatus { get; }

        /// <summary>
        /// Event handler for firmware version major number property changes.
        /// </summary>
        EventWrapper<int> FirmwareVersionMajorNumberChanged { get; }

        /// <summary>
        /// Event handler for firmware version minor number property changes.
        /// </summary>
        EventWrapper<int> FirmwareVersionMinorNumberChanged { get; }

        /// <summary>
        /// Event handler for firmware version revision number property changes.
        /// </summary>
        EventWrapper<int> FirmwareVersionRevisionNumberChanged { get; }

        /// <summary>
        /// Event handler for Product number property changes.
        /// </summary>
        EventWrapper<int?> ProductNumberChanged { get; }

        /// <summary>
        /// Event handler for product type property changes.
        /// </summary>
        EventWrapper<int?> ProductTypeChanged { get; }

        /// <summary>
        /// Event handler for device status property changes.
        /// </summary>
        EventWrapper<ESimDeviceStatus> DeviceStatusChanged { get; }
        #endregion DeviceProperties

    }
}
