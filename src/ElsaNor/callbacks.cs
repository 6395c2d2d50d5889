using Windows.Devices.Enumeration;

namespace ElsaNor
{
    /// <summary>
    /// Raised only for devices the filter accepts and that are then cached.
    /// </summary>
    public delegate void DeviceScanFoundHandler(Scanner scanner, DeviceInformation device);
    public delegate void DeviceScanUpdateHandler(Scanner scanner, DeviceInformation updatedDevice);
    public delegate void DeviceScanRemovedHandler(Scanner scanner, DeviceInformation removedDevice);
    public delegate void DeviceScanCompletedHandler(Scanner scanner);
    public delegate void DeviceScanStarted(Scanner scanner);
    public delegate void DeviceScanStoped(Scanner scanner);

    /// <summary>
    /// Filter to being stored in cache
    /// If return value is not true, then not add this device to 
    /// cached device.
    /// </summary>
    public delegate bool DeviceFilter(DeviceInformation device);
}
