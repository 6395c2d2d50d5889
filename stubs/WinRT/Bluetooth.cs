// Stand-in for the Windows Runtime Bluetooth LE API on machines without one: a peripheral is held
// from its folder under BLE_DEVICES, where its characteristics' writes and notifications are files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth
{
    public enum BluetoothConnectionStatus
    {
        Disconnected,
        Connected,
    }

    /// <summary>
    /// While held, looks at its folder five times a second: a removed folder drops the link, and
    /// each line appended to a characteristic's .notify file is raised as its ValueChanged.
    /// </summary>
    public sealed class BluetoothLEDevice : IDisposable
    {
        private readonly object sync = new object();
        private readonly string folder;
        private readonly GattCharacteristic[] characteristics;
        private Timer timer;

        private BluetoothLEDevice(string folder)
        {
            this.folder = folder;
            var uuids = File.ReadAllLines(Path.Combine(folder, "characteristics")).Where(line => line.Trim().Length > 0);
            characteristics = uuids.Select(uuid => new GattCharacteristic(folder, Guid.Parse(uuid.Trim()))).ToArray();
            // All characteristics sit in a single service here, whereas a real device lists one
            // GattDeviceService per GATT service it offers.
            GattServices = new[] { new GattDeviceService(characteristics) };
            ConnectionStatus = BluetoothConnectionStatus.Connected;
            timer = new Timer(look, null, 200, 200);
        }

        public BluetoothConnectionStatus ConnectionStatus { get; private set; }
        public IReadOnlyList<GattDeviceService> GattServices { get; private set; }
        public event TypedEventHandler<BluetoothLEDevice, object> ConnectionStatusChanged;

        /// <summary>
        /// Gives null for an address with no folder.
        /// </summary>
        public static IAsyncOperation<BluetoothLEDevice> FromBluetoothAddressAsync(ulong bluetoothAddress)
        {
            return new AsyncOperation<BluetoothLEDevice>(delegate
            {
                string folder;
                return Radio.Peripherals().TryGetValue(bluetoothAddress, out folder) ? new BluetoothLEDevice(folder) : null;
            });
        }

        private void look(object state)
        {
            lock (sync)
            {
                if (timer == null)
                {
                    return;
                }
                if (Directory.Exists(folder))
                {
                    foreach (var characteristic in characteristics)
                    {
                        // Notifications are raised whether or not a client configuration
                        // descriptor was written. On a real device, ValueChanged fires only after
                        // notify or indicate is enabled.
                        characteristic.RaiseNotified();
                    }
                    return;
                }
                Dispose();
                ConnectionStatus = BluetoothConnectionStatus.Disconnected;
            }
            // Raised outside the lock, as a handler may dispose of the device on another thread.
            ConnectionStatusChanged?.Invoke(this, null);
        }

        public void Dispose()
        {
            lock (sync)
            {
                timer?.Dispose();
                timer = null;
            }
        }
    }
}

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    public enum GattCommunicationStatus
    {
        /// <summary>
        /// Only Success exists here. The real enum also has failure values such as Unreachable, so
        /// every write in this stub reports success.
        /// </summary>
        Success,
    }

    public enum GattClientCharacteristicConfigurationDescriptorValue
    {
        Notify,
        Indicate,
    }

    public sealed class GattDeviceService
    {
        private readonly IReadOnlyList<GattCharacteristic> characteristics;

        internal GattDeviceService(IReadOnlyList<GattCharacteristic> characteristics)
        {
            this.characteristics = characteristics;
        }

        public IReadOnlyList<GattCharacteristic> GetAllCharacteristics()
        {
            return characteristics;
        }
    }

    public sealed class GattValueChangedEventArgs
    {
        internal GattValueChangedEventArgs(IBuffer value)
        {
            CharacteristicValue = value;
        }

        public IBuffer CharacteristicValue { get; private set; }
    }

    /// <summary>
    /// Writes are appended to the file "uuid.written", and lines appended to "uuid.notify" are
    /// raised as values, both as two-digit hex bytes separated by spaces.
    /// </summary>
    public sealed class GattCharacteristic
    {
        private readonly string path;
        private int notifyRead;

        internal GattCharacteristic(string folder, Guid uuid)
        {
            Uuid = uuid;
            path = Path.Combine(folder, uuid.ToString());
            notifyRead = readNotify().Length;
        }

        public Guid Uuid { get; private set; }
        public event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> ValueChanged;

        public IAsyncOperation<GattCommunicationStatus> WriteValueAsync(IBuffer value)
        {
            return new AsyncOperation<GattCommunicationStatus>(delegate
            {
                var line = string.Join(" ", value.ToArray().Select(b => b.ToString("X2")));
                lock (this)
                {
                    File.AppendAllText(path + ".written", line + "\n");
                }
                return GattCommunicationStatus.Success;
            });
        }

        public IAsyncOperation<GattCommunicationStatus> WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue clientCharacteristicConfigurationDescriptorValue)
        {
            // Nothing is written and Success is always given. The real call writes the descriptor
            // to the device and can fail.
            return new AsyncOperation<GattCommunicationStatus>(() => GattCommunicationStatus.Success);
        }

        private string readNotify()
        {
            try
            {
                return File.ReadAllText(path + ".notify");
            }
            catch (IOException)
            {
                return "";
            }
        }

        internal void RaiseNotified()
        {
            var text = readNotify();
            int end;
            while ((end = text.IndexOf('\n', notifyRead)) >= 0)
            {
                var line = text.Substring(notifyRead, end - notifyRead).Trim();
                notifyRead = end + 1;
                if (line.Length > 0)
                {
                    var value = line.Split(' ').Where(h => h.Length > 0).Select(h => Convert.ToByte(h, 16)).ToArray();
                    ValueChanged?.Invoke(this, new GattValueChangedEventArgs(value.AsBuffer()));
                }
            }
        }
    }
}
