/*
 * Read-only identity and firmware state of a device, with one EventWrapper for each value that can
 * change, so listeners hear of updates. DeviceName, UsbVendorId and UsbProductId have no change
 * event.
 */
using LibEvremex.Enum;
using LibEvremex.Framework;

namespace LibEvremex.Interface
{
    public interface IDeviceInformation
    {
        string DeviceName { get; }
        int UsbVendorId { get; }
        int UsbProductId { get; }
        int FirmwareVersionMajorNumber { get; }
        int FirmwareVersionMinorNumber { get; }
        int FirmwareVersionRevisionNumber { get; }
        /// <summary>
        /// Product number and type are nullable, so either can be absent, and their change events
        /// carry int? to match.
        /// </summary>
        int? ProductNumber { get; }
        int? ProductType { get; }
        ESimDeviceStatus DeviceStatus { get; }

        EventWrapper<int> FirmwareVersionMajorNumberChanged { get; }
        EventWrapper<int> FirmwareVersionMinorNumberChanged { get; }
        EventWrapper<int> FirmwareVersionRevisionNumberChanged { get; }
        EventWrapper<int?> ProductNumberChanged { get; }
        EventWrapper<int?> ProductTypeChanged { get; }
        EventWrapper<ESimDeviceStatus> DeviceStatusChanged { get; }
    }
}
