/*
 * Base class for handlers bound to one device characteristic. The constructor asks the shared
 * DeviceManager for that characteristic's Transport and, if it gets one, subscribes to its
 * DataChanged event. Text from the socket client goes to OnMessage. Device data goes through
 * dataValueChanged to OnDataValueChanged, where subclasses turn it into text for the Send
 * delegate. The owner must call Destory to detach both the Send side and the transport side.
 */
using log4net;
using ElsaNor;
using Dratatra.websock.server;
using System;

namespace Dratatra.websock
{
    public abstract class BaseCharacteristicHandler
    {

        private static readonly ILog logger = LogManager.GetLogger(typeof(BaseCharacteristicHandler));
        /// <summary>
        /// Stays null when the device manager returns no transport for the GUID, and Destory sets
        /// it back to null.
        /// </summary>
        protected Transport transport;
        protected DeviceManager deviceManager = DeviceManager.Manager();
        /// <summary>
        /// The owner subscribes to this delegate, and subclasses invoke it with JSON text to push
        /// to the client.
        /// </summary>
        public OnSend Send;
        /// <summary>
        /// Kept as text so that Destory can still log the characteristic after transport has been
        /// cleared.
        /// </summary>
        private string uuid;

        private bool isDestoryed = false;
        public BaseCharacteristicHandler(Guid charactGuid)
        {
            transport = deviceManager.GetTransport(charactGuid);
            uuid = charactGuid.ToString();
            if(transport != null)
            {
                setupEvents();
            }
        }

        private void setupEvents()
        {
            transport.DataChanged += dataValueChanged;
            logger.DebugFormat("Handler for characteristic({0}) is ready.", transport?.CharacteristicUuid());
        }
        /// <summary>
        /// Unhooks every OnSend subscriber, leaves the transport's DataChanged event and drops the
        /// transport.
        /// </summary>
        public void Destory()
        {
            if(Send != null)
            {
                // GetInvocationList returns a separate array, so Send can be unsubscribed entry by
                // entry while this loop runs.
                var handlers = Send.GetInvocationList();
                foreach(var h in handlers)
                {
                    Send -= (OnSend)h;
                }
            }
            if (transport != null)
            {
                transport.DataChanged -= dataValueChanged;
            }
            transport = null;
            isDestoryed = true;
            logger.DebugFormat("Handler for characteristic({0}) destoryed.", uuid);
        }
        public abstract void OnMessage(string data);
        public void dataValueChanged(Transport transport,byte[] data)
        {
            // A notification already being raised when Destory runs can still arrive. It is
            // dropped here so nothing is pushed on a closed socket.
            if (isDestoryed)
            {
                logger.Debug("This Handler is destoryed");
                return;
            }
            OnDataValueChanged(transport, data);
        }

        public abstract void OnDataValueChanged(Transport transport, byte[] data);
    }
}
