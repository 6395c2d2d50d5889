/*
 * Declares a callback type that receives the reporting scanner and a found device.
 */
using System.Runtime.CompilerServices;
using Windows.Storage;


namespace ElsaNor
{
    public delegate void DeviceFounded2(Scanner scanner, DeviceInfo foundedDevice);
}
