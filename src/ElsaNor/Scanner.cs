/*
 * Discovers nearby Bluetooth LE peripherals with a Windows DeviceWatcher, keeps a cache of
 * accepted devices keyed by device Id, and forwards the watcher's events to its public delegate
 * fields. StartScan builds a new watcher and an empty cache when none exists, then starts the
 * watcher. StopScan stops the watcher and discards it, so the next scan starts fresh. Each added
 * device must pass the optional Filtered check before it enters the cache. Later updates and
 * removals are reported only for devices that are in the cache.
 */
using System;
using System.Collections.Generic;

using Windows.Devices.Enumeration;
using System.Runtime.InteropServices.WindowsRuntime;

namespace ElsaNor
{
    /// <summary>
    /// BLE scaner for discovering peripherals which can be scanned
    /// </summary>
    public class Scanner
    {
        /// <summary>
        /// AQS filter text for searching devices in specified protocol with low protocol IDs.
        /// https://docs.microsoft.com/en-us/windows/desktop/PropertiesSystem/propkey-system-devices-aep-protocolid
        /// https://docs.microsoft.com/en-us/windows/desktop/PropertiesSystem/propkey-system-devices-aep-category
        /// </summary>
        const String BluetoothLeDeviceWatcherAqs = "(System.Devices.Aep.ProtocolId:=\"{bb7bb05e-5972-42b5-94fc-76eaa7084d49}\")";

        /// <summary>
        /// Null before the first scan and again after StopScan, and StartScan checks it to decide
        /// whether to rebuild.
        /// </summary>
        private DeviceWatcher deviceWatcher = null;
        /// <summary>
        /// Holds only the devices that passed the filter, and the Updated and Removed handlers look
        /// them up here by Id.
        /// </summary>
        private Dictionary<String, DeviceInformation> cachedDevices;

        public DeviceScanFoundHandler ScanHandlerFounded;
        public DeviceScanUpdateHandler ScanHandlerUpdated;
        public DeviceScanRemovedHandler ScanHandlerRemoved;
        public DeviceScanCompletedHandler ScanHandlerCompleted;

        public DeviceScanStoped ScanHandlerStoped;
        public DeviceScanStarted ScanHandlerStarted;

        public DeviceFilter Filtered;

        /// <summary>
        /// Extra properties requested with each device so they appear in
        /// DeviceInformation.Properties, where BLEScanner reads the DeviceAddress entry.
        /// </summary>
        private string[] reqProtities = { 
            "System.Devices.Aep.Category",
            "System.Devices.Aep.ContainerId",
            "System.Devices.Aep.DeviceAddress", 
            "System.Devices.Aep.IsConnected",
            "System.Devices.Aep.IsPaired",
            "System.Devices.Aep.IsPresent",
            "System.Devices.Aep.ProtocolId",
            "System.Devices.Aep.Bluetooth.Le.IsConnectable",
        };

        public Scanner()
        {
            Console.WriteLine("[libroble.Dratatra] Dratatra created...");
        }

        private void initDeviceWatcher()
        {
            // Enumerates association endpoints that match the AQS protocol filter and carry the
            // requested properties.
            this.deviceWatcher = DeviceInformation.CreateWatcher(
                                                                     BluetoothLeDeviceWatcherAqs,
                                                                     this.reqProtities,
                                                                     DeviceInformationKind.AssociationEndpoint);

            // Register event handlers before starting the watcher.
            deviceWatcher.Added += PeripheralAdded;
            deviceWatcher.Updated += PeripheralUpdated;
            deviceWatcher.Removed += PeripheralRemoved;
            deviceWatcher.EnumerationCompleted += EnumerationCompleted;
            deviceWatcher.Stopped += DeviceWatcherStopped;
        }

        /// <summary>
        /// Both steps must run before Start, because PeripheralAdded writes into the cache as soon
        /// as devices arrive.
        /// </summary>
        private void init()
        {
            initDeviceWatcher();
            initCacheData();
        }

        private void initCacheData()
        {
            this.cachedDevices = new Dictionary<String, DeviceInformation>();
        }

        /// <summary>
        /// Empties the dictionary but keeps the object, which the next init replaces anyway.
        /// </summary>
        private void clear()
        {
            this.deviceWatcher = null;
            this.cachedDevices.Clear();
        }

        /// <summary>
        /// Fires once the watcher has reported its initial set of devices, and the watcher keeps
        /// running and can still report additions afterwards.
        /// </summary>
        public void EnumerationCompleted(DeviceWatcher watcher, object obj)
        {
            if (ScanHandlerCompleted != null)
            {
                ScanHandlerCompleted(this);
            }
        }

        public void PeripheralAdded(DeviceWatcher watcher, DeviceInformation deviceInfo)
        {
            var filterResult = Filtered?.Invoke(deviceInfo);
            // Filtered is read as a nullable result: with no Filtered set every device passes,
            // otherwise only a true value caches and reports the device.
            if (filterResult ?? true)
            {
                // The cache is keyed by Id, and Dictionary.Add throws if the same Id is added a
                // second time.
                this.cachedDevices.Add(deviceInfo.Id, deviceInfo);

                if (ScanHandlerFounded != null)
                {
                    ScanHandlerFounded(this, deviceInfo);
                }
            }
        }

        private void PeripheralUpdated(DeviceWatcher watcher, DeviceInformationUpdate updatedDeviceInfo)
        {
            // Updates for devices the filter rejected, or that were never cached, are ignored.
            if (this.cachedDevices.ContainsKey(updatedDeviceInfo.Id))
            {
                var cachedDevice = this.cachedDevices[updatedDeviceInfo.Id];
                // Update the cached device info with any properties from the updated device info
                cachedDevice.Update(updatedDeviceInfo);

                // Notify the user the properties have been updated
                if (ScanHandlerUpdated != null)
                {
                    ScanHandlerUpdated(this, cachedDevice);
                }
            }
        }
        private void PeripheralRemoved(DeviceWatcher watcher, DeviceInformationUpdate updatedDeviceInfo)
        {
            if (this.cachedDevices.ContainsKey(updatedDeviceInfo.Id))
            {
                // Get the cached device, update any properties from the update's new information
                var cachedDevice = this.cachedDevices[updatedDeviceInfo.Id];
                // Refreshes the cached object with the final update so that removal handlers
                // receive its last known properties.
                cachedDevice.Update(updatedDeviceInfo);

                this.cachedDevices.Remove(updatedDeviceInfo.Id);

                if (ScanHandlerRemoved != null)
                {
                    ScanHandlerRemoved(this, cachedDevice);
                }
            }
        }

        private void DeviceWatcherStopped(DeviceWatcher watcher, Object obj)
        {
            // Raised by the watcher's Stopped event, which arrives after Stop is called, not
            // directly from StopScan.
            if (ScanHandlerStoped != null)
            {
                ScanHandlerStoped(this);
            }
        }


        /// <summary>
        /// start scaning nearby bluetooth LE peripheral 
        /// </summary>
        public void StartScan()
        {
            if(this.deviceWatcher == null)
            {
                this.init();
            }

            Console.WriteLine("[libroble.Dratatra] start scan...");

            // Started is reported as soon as Start returns, before the watcher has produced any
            // results.
            this.deviceWatcher.Start();

            if (ScanHandlerStarted != null)
            {
                ScanHandlerStarted(this);
            }
        }

        /// <summary>
        /// Stop scanning peripherals
        /// </summary>
        public void StopScan()
        {
            // Stopping when no scan is running, or stopping a second time, does nothing.
            if(this.deviceWatcher == null)
            {
                return;
            }

            Console.WriteLine("[libroble.Dratatra] stop scan...");

            this.deviceWatcher.Stop();
            // Dropping the watcher here means the next StartScan creates a new one and registers
            // its handlers again.
            clear();
        }

    }
}
