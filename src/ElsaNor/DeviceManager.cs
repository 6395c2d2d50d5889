using System;
using System.Collections.Generic;
using Windows.Devices.Bluetooth;

using log4net;

namespace ElsaNor
{
    /// <summary>
    /// The one shared link to a device: holds a Transport per GATT characteristic while connected
    /// and reports each change of the link through StatusChanged.
    /// </summary>
    public class DeviceManager
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(DeviceManager));
        static DeviceManager manager = new DeviceManager();
        public static DeviceManager Manager()
        {
            return manager;
        }

        public DeviceConnState StatusChanged;

        private readonly object sync = new object();
        private BluetoothLEDevice device;
        private DeviceInfo deviceInfo;
        private Dictionary<Guid, Transport> transports = new Dictionary<Guid, Transport>();

        private DeviceManager()
        {
        }

        /// <summary>
        /// Drops the link held, if any, then raises Connected once the device and its transports
        /// are ready, or Disable when the device cannot be had.
        /// </summary>
        public void Connect(DeviceInfo info)
        {
            Disconnect();
            var fromAddress = BluetoothLEDevice.FromBluetoothAddressAsync(info.Address);
            fromAddress.Completed = delegate
            {
                var bleDevice = fromAddress.Status == Windows.Foundation.AsyncStatus.Completed ? fromAddress.GetResults() : null;
                if (bleDevice == null)
                {
                    logger.WarnFormat("Device({0}) is not available.", info.Address);
                    statusChanged(info, ConnStatus.Disable);
                    return;
                }
                lock (sync)
                {
                    // A link made by a connect that finished in the meantime is dropped first, so
                    // Connected and DisConnected always take turns.
                    Disconnect();
                    device = bleDevice;
                    deviceInfo = info;
                    foreach (var service in bleDevice.GattServices)
                    {
                        foreach (var characteristic in service.GetAllCharacteristics())
                        {
                            transports[characteristic.Uuid] = new Transport(characteristic);
                        }
                    }
                    bleDevice.ConnectionStatusChanged += connectionStatusChanged;
                    logger.InfoFormat("Device({0}) connected.", info.Address);
                    statusChanged(info, ConnStatus.Connected);
                }
            };
        }

        /// <summary>
        /// Releases the device and raises DisConnected; does nothing when no device is held.
        /// </summary>
        public void Disconnect()
        {
            BluetoothLEDevice bleDevice;
            DeviceInfo info;
            lock (sync)
            {
                if (device == null)
                {
                    return;
                }
                bleDevice = device;
                info = deviceInfo;
                device = null;
                deviceInfo = null;
                transports.Clear();
                bleDevice.ConnectionStatusChanged -= connectionStatusChanged;
                logger.InfoFormat("Device({0}) disconnected.", info.Address);
                statusChanged(info, ConnStatus.DisConnected);
            }
            bleDevice.Dispose();
        }

        public bool IsConnected()
        {
            return device != null;
        }

        public Transport GetTransport(Guid characteristicUuid)
        {
            Transport transport;
            lock (sync)
            {
                transports.TryGetValue(characteristicUuid, out transport);
            }
            return transport;
        }

        private void connectionStatusChanged(BluetoothLEDevice sender, object args)
        {
            if (sender.ConnectionStatus == BluetoothConnectionStatus.Disconnected)
            {
                Disconnect();
            }
        }

        private void statusChanged(DeviceInfo info, ConnStatus status)
        {
            if (StatusChanged != null)
            {
                StatusChanged(this, info, status);
            }
        }
    }
}
