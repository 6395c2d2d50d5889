// Stand-in for the Windows Runtime Bluetooth LE API on machines without one: device enumeration,
// where a watcher reports the peripherals that the folder BLE_DEVICES holds.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    public enum DeviceInformationKind
    {
        AssociationEndpoint,
    }

    public sealed class DeviceInformation
    {
        internal DeviceInformation(ulong address, string name)
        {
            var colonAddress = Regex.Replace(address.ToString("x12"), "(..)(?!$)", "$1:");
            Id = "BluetoothLE#" + colonAddress;
            Name = name;
            Properties = new Dictionary<string, object> { { "System.Devices.Aep.DeviceAddress", colonAddress } };
        }

        public string Id { get; private set; }
        public string Name { get; private set; }
        public IReadOnlyDictionary<string, object> Properties { get; private set; }

        public void Update(DeviceInformationUpdate updateInfo)
        {
            if (updateInfo.Name != null)
            {
                Name = updateInfo.Name;
            }
        }

        /// <summary>
        /// The filter, the extra properties and the kind are ignored, so every peripheral is
        /// reported. A real watcher reports only the devices that match the AQS filter.
        /// </summary>
        public static DeviceWatcher CreateWatcher(string aqsFilter, IEnumerable<string> additionalProperties, DeviceInformationKind kind)
        {
            return new DeviceWatcher();
        }
    }

    public sealed class DeviceInformationUpdate
    {
        internal readonly string Name;

        internal DeviceInformationUpdate(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; private set; }
    }

    /// <summary>
    /// Once started, looks at the folder five times a second until stopped: every peripheral is
    /// Added on the first look, then EnumerationCompleted; later a new folder is Added, a removed
    /// one Removed and a changed name Updated.
    /// </summary>
    public sealed class DeviceWatcher
    {
        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Updated;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Removed;
        public event TypedEventHandler<DeviceWatcher, object> EnumerationCompleted;
        public event TypedEventHandler<DeviceWatcher, object> Stopped;

        private readonly object sync = new object();
        private Timer timer;
        private Dictionary<string, DeviceInformation> seen;

        internal DeviceWatcher()
        {
        }

        public void Start()
        {
            lock (sync)
            {
                // A Start while already running is ignored here. The real watcher throws unless
                // its status is Created, Stopped or Aborted.
                if (timer == null)
                {
                    seen = null;
                    timer = new Timer(look, null, 0, 200);
                }
            }
        }

        public void Stop()
        {
            lock (sync)
            {
                // A Stop on a watcher that is not running just returns here, where the real one
                // throws.
                if (timer == null)
                {
                    return;
                }
                timer.Dispose();
                timer = null;
            }
            ThreadPool.QueueUserWorkItem(delegate { Stopped?.Invoke(this, null); });
        }

        private void look(object state)
        {
            lock (sync)
            {
                if (timer == null)
                {
                    return;
                }
                var found = new Dictionary<string, DeviceInformation>();
                try
                {
                    foreach (var peripheral in Radio.Peripherals())
                    {
                        var info = new DeviceInformation(peripheral.Key, Radio.Name(peripheral.Value));
                        found[info.Id] = info;
                    }
                }
                catch (IOException)
                {
                    // A folder removed while it was read: the next look sees it gone.
                    return;
                }
                var first = seen == null;
                var before = seen ?? new Dictionary<string, DeviceInformation>();
                seen = found;
                foreach (var info in found.Values)
                {
                    DeviceInformation old;
                    if (!before.TryGetValue(info.Id, out old))
                    {
                        Added?.Invoke(this, info);
                    }
                    else if (old.Name != info.Name)
                    {
                        Updated?.Invoke(this, new DeviceInformationUpdate(info.Id, info.Name));
                    }
                }
                foreach (var id in before.Keys)
                {
                    if (!found.ContainsKey(id))
                    {
                        Removed?.Invoke(this, new DeviceInformationUpdate(id, null));
                    }
                }
                if (first)
                {
                    EnumerationCompleted?.Invoke(this, null);
                }
            }
        }
    }
}
