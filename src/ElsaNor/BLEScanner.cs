/*
 * Wraps a single shared Scanner and turns its raw device discoveries into DeviceInfo records with
 * a name and a numeric address. The constructor connects the Scanner's found, started and stopped
 * callbacks to this class's Founded and StatusChanged delegates. Callers get the instance through
 * Scanner(), assign handlers, and then call StartScan and StopScan, which pass straight through to
 * the Scanner.
 */
using System;
using Windows.Devices.Enumeration;

using log4net;

namespace ElsaNor
{
    public delegate void DeviceFounded(BLEScanner scanner, DeviceInfo foundedDevice);

    /// <summary>
    /// The shared scanner: runs one Scanner and reports each found peripheral as a DeviceInfo.
    /// </summary>
    public class BLEScanner
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(BLEScanner));
        /// <summary>
        /// Created once when the type initializes, and the private constructor keeps it the only
        /// instance.
        /// </summary>
        static BLEScanner bleScanner = new BLEScanner();
        public static BLEScanner Scanner()
        {
            return bleScanner;
        }

        /// <summary>
        /// These are public delegate fields, not events, so assigning with = replaces earlier
        /// handlers while += adds to them.
        /// </summary>
        public DeviceFounded Founded;
        public ScannerStatusChanged StatusChanged;

        private Scanner scanner = new Scanner();

        private BLEScanner()
        {
            scanner.ScanHandlerFounded += scanFounded;
            scanner.ScanHandlerStarted += delegate { statusChanged(ScannerStatus.Started); };
            scanner.ScanHandlerStoped += delegate { statusChanged(ScannerStatus.Stoped); };
        }

        public void StartScan()
        {
            scanner.StartScan();
        }

        public void StopScan()
        {
            scanner.StopScan();
        }

        private void scanFounded(Scanner sender, DeviceInformation device)
        {
            var deviceInfo = new DeviceInfo();
            deviceInfo.Name = device.Name;
            // The address property reads as "c8:fd:19:a0:b1:c2".
            var address = (string)device.Properties["System.Devices.Aep.DeviceAddress"];
            // Removing the colons leaves a plain hex string such as "c8fd19a0b1c2", which base-16
            // parsing turns into a single ulong.
            deviceInfo.Address = Convert.ToUInt64(address.Replace(":", ""), 16);
            logger.DebugFormat("Device founded: {0},{1}", deviceInfo.Name, deviceInfo.Address);

            if (Founded != null)
            {
                Founded(this, deviceInfo);
            }
        }

        private void statusChanged(ScannerStatus status)
        {
            if (StatusChanged != null)
            {
                StatusChanged(status);
            }
        }
    }
}
