using Windows.Storage.Streams;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;


namespace ElsaNor
{
    /// <summary>
    /// The connection Status of Device
    /// </summary>
    public enum ConnStatus
    {
        /// <summary>
        /// The link to the device is up.
        /// </summary>
        Connected,
        /// <summary>
        /// The device has dropped the link, which makes any Transport that receives it tear itself
        /// down.
        /// </summary>
        DisConnected,
        Disable,
    }
}
