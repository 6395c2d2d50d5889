/*
 * Binds to one GATT characteristic. It turns the characteristic's value-change notifications into
 * byte arrays for the DataChanged delegate, and WriteData sends byte arrays to it. The constructor
 * hooks the value-change event, asks the peripheral to send indications and notifications, and
 * subscribes to the DeviceManager's connection status so that a disconnect calls Destory. Writes
 * and descriptor setup are started asynchronously and never awaited, and their completion handlers
 * only log success.
 */
using System;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Storage.Streams;
using System.Runtime.InteropServices.WindowsRuntime;

using log4net;

namespace ElsaNor
{
    public delegate void DataValueChanged(Transport transport, Byte[] data);
    /// <summary>
    /// Bluetooth transport
    /// </summary>
    public partial class Transport
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(Transport));

        private GattCharacteristic bindedCharacteristic;

        public DataValueChanged DataChanged;

        /// <summary>
        /// Obtained through DeviceManager.Manager() when the Transport is constructed, before the
        /// constructor body runs.
        /// </summary>
        DeviceManager deviceManager = DeviceManager.Manager();

        public Transport(GattCharacteristic characteristic)
        {
            // Subscribes to the status of every device, not just this characteristic's device, so
            // any DisConnected report reaches deviceConnState.
            deviceManager.StatusChanged += new DeviceConnState(deviceConnState);

            bindedCharacteristic = characteristic;
            setupEvents(bindedCharacteristic);
        }

        private void setupEvents(GattCharacteristic gc)
        {
            bindedCharacteristic.ValueChanged += valueChange;
            setIndicateAndNotifySupported(gc);
        }

        /// <summary>
        /// Two separate descriptor writes start back to back without waiting for each other, and a
        /// failure or any other status leaves no log entry.
        /// </summary>
        private void setIndicateAndNotifySupported(GattCharacteristic c)
        {
            {
                var ces = c.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.Indicate);
                ces.Completed = delegate
                {
                    if(ces.Status == Windows.Foundation.AsyncStatus.Completed)
                    {
                        logger.DebugFormat("WriteClientCharacteristicConfigurationDescriptorAsync （Indicate）->ok");
                    }
                };
            }
            {
                var ces = c.WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue.Notify);
                ces.Completed = delegate
                {
                    if (ces.Status == Windows.Foundation.AsyncStatus.Completed)
                    {
                        logger.DebugFormat("WriteClientCharacteristicConfigurationDescriptorAsync（Notify）->ok");
                    }
                };
            }

        }

        public Guid CharacteristicUuid()
        {
            return this.bindedCharacteristic.Uuid;
        }


        protected void valueChange(GattCharacteristic characteristic, GattValueChangedEventArgs eventArgs)
        {
            // Converts the notified buffer to a byte array through DataConverter before handing it
            // to listeners.
            var data = DataConverter.BufferToBytes(eventArgs.CharacteristicValue);

            if (DataChanged != null)
            {
                DataChanged(this, data);
            }
        }
           
            
        /// <summary>
        /// Returns as soon as the write starts, so the caller gets no result, and only a successful
        /// completion is logged.
        /// </summary>
        public void WriteData(byte[] data)
        {
            var buffer = DataConverter.BytesToBuffer(data);
            var writeCharacteristicOut = this.bindedCharacteristic.WriteValueAsync(buffer);
            writeCharacteristicOut.Completed = delegate
            {
                if(writeCharacteristicOut.Status == Windows.Foundation.AsyncStatus.Completed)
                {
                    logger.InfoFormat("Write Data OK");
                }

            };
        }

        private void deviceConnState(DeviceManager manager, DeviceInfo device, ConnStatus status)
        {
            // Connected and Disable are ignored, and the device argument is not checked.
            if (status == ConnStatus.DisConnected)
            {
                Destory();
                logger.DebugFormat("Transport destory bye self for disconnection.");
            }
        }





    }
}
