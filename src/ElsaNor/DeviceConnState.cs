/*
 * Callback signature used to report a device's change in connection status.
 */
using Windows.Devices.Bluetooth.GenericAttributeProfile;

namespace ElsaNor
{
    public delegate void DeviceConnState(DeviceManager manager, DeviceInfo device, ConnStatus status);
}
