namespace ElsaNor
{
    /// <summary>
    /// Raised with each device the BLEScanner finds.
    /// </summary>
    public delegate void DeviceFounded(BLEScanner scanner, DeviceInfo foundedDevice);
}
