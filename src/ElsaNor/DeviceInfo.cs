namespace ElsaNor
{
    /// <summary>
    /// A device as pages see it: found by the scanner, and sent back to connect to it by its
    /// 48-bit Bluetooth address.
    /// </summary>
    public class DeviceInfo
    {
        public string Name;
        public ulong Address;
    }
}
