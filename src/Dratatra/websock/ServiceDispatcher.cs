/*
 * Serves a socket connection that controls a device. Each JSON message is first read as a BaseVO
 * to get its ServiceType: conn messages are handled here, and other types go to the characteristic
 * handler registered under that key. Handlers exist only while the device is connected. The
 * StatusChanged event creates them on Connected and destroys them on DisConnected, pushing a
 * status message in both cases. Closing the socket destroys the handlers, unsubscribes and
 * disconnects the device.
 */
using log4net;
using ElsaNor;
using Dratatra.websock.server;
using Dratatra.websock.vo;
using SuperSocket.SocketBase;
using System;
using System.Collections.Generic;
using static Dratatra.websock.vo.Constants;

namespace Dratatra.websock
{
    public class ServiceDispatcher : SocketHandler
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(ServiceDispatcher));

        private DeviceManager deviceManager = DeviceManager.Manager();
        /// <summary>
        /// Keyed by ServiceType. It is empty until a Connected status arrives, so characteristic
        /// requests sent before that find no handler and are only logged.
        /// </summary>
        private Dictionary<string, BaseCharacteristicHandler> handlerMapping = new Dictionary<string, BaseCharacteristicHandler>();

        public ServiceDispatcher()
        {
            setupDeviceStatusEvents();
        }

        private void setupDeviceStatusEvents()
        {
            deviceManager.StatusChanged += deviceConnState;
        }
        private void clearDeviceStatusEvents()
        {
            deviceManager.StatusChanged -= deviceConnState;
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException on a duplicate key, so this must run only while
        /// the map is empty. A second Connected without a DisConnected in between would throw
        /// before pushConnectionOk.
        /// </summary>
        private void setupTransportHandlers()
        {
            // Each handler's constructor fetches its transport from DeviceManager at this point. A
            // handler built while no transport exists keeps a null one.
            var hCmdReq = new HandleCmdReq();
            hCmdReq.Send += onSend;
            handlerMapping.Add(ServiceCharacteristicCmdReq.ServeCharacteristicCmdReq, hCmdReq);

            var hCmdResp = new HandleCmdResp();
            hCmdResp.Send += onSend;
            handlerMapping.Add(ServiceCharacteristicCmdResp.ServeCharacteristicCmdResp, hCmdResp);

            var hNotify = new HandleNotify();
            hNotify.Send += onSend;
            handlerMapping.Add(ServiceCharacteristicNotify.ServeCharacteristicNotify, hNotify);

            var hWriting = new HandleWriting();
            hWriting.Send += onSend;
            handlerMapping.Add(ServiceCharacteristicWriting.ServeCharacteristicWriting, hWriting);

            var hoWriting = new HandleOfflineWriting();
            hoWriting.Send += onSend;
            handlerMapping.Add(ServiceCharacteristicOfflineWrting.ServeCharacteristicOfflineWriting, hoWriting);
            logger.Debug("Setup all transport handlers end");
        }
        private void destoryTransportsHandler()
        {
            logger.Debug("Destory all transport handlers start.");
            if(handlerMapping.Count > 0)
            {
                // Each handler is detached from onSend and destroyed before the map is cleared, so
                // its transport events no longer reach this socket.
                foreach(var handler in handlerMapping.Values)
                {
                    handler.Send -= onSend;
                    handler.Destory();
                }
                handlerMapping.Clear();
            }
            logger.Debug("Destory all transport handlers end.");
        }
        private ConnVO getConnVO(string action, string direction, int result, DeviceInfo deviceInfo = null, string status = null, string message = "")
        {
            ConnVO connVO = new ConnVO();
            connVO.ServiceType = ServiceConn.ServeConn;
            connVO.Origin = Constants.Origin.OriginServer;
            connVO.Action = action;
            connVO.Device = deviceInfo;
            connVO.Direction = direction;
            connVO.Result = result;
            return connVO;
        }
        /// <summary>
        /// Follows the same flow as HandleConnection.OnMessage but without switching: a connect
        /// request while a device is connected goes straight to DeviceManager.Connect. Parse errors
        /// are logged and get no reply.
        /// </summary>
        private void doConnectService(string data)
        {
            logger.InfoFormat("Request raw data : {0}",data);
            try
            {
                var connVO = ParseUtils.ParseJSON<ConnVO>(data);
                var responser = getConnVO(connVO.Action, Direction.DirectionResponse, ResultValue.ResultOK);
                if (ServiceConn.ActionConnConnect.Equals(connVO.Action))
                {
                    if (connVO.Device != null && connVO.Device.Address != 0)
                    {
                        deviceManager.Connect(connVO.Device);
                    }
                    else
                    {
                        responser.Result = ResultValue.ResultFailed;
                        responser.Message = "Device information is unavailable,ensure bluetooth address is available.";
                    }
                }
                else if (ServiceConn.ActionConnDisconnect.Equals(connVO.Action))
                {
                    deviceManager.Disconnect();
                }
                Send(ParseUtils.ToJsonString<ConnVO>(responser));
            }
            catch (Exception e)
            {
                logger.ErrorFormat("An error occured while convert request data to json.=>{0}", e);
            }
        }
        /// <summary>
        /// The three push helpers differ only in ConnStatus and Message, and all of them report
        /// ResultOK.
        /// </summary>
        private void pushConnectionOk(DeviceInfo device)
        {
            var connVO = getConnVO(ServiceConn.ActionConnStatus, Direction.DirectionPush, ResultValue.ResultOK, device);
            connVO.ConnStatus = ServiceConn.ActionConnStatusValConnected;
            connVO.Message = "connected";
            Send(ParseUtils.ToJsonString<ConnVO>(connVO));
        }

        private void pushDisconnectionOk(DeviceInfo device)
        {
            var connVO = getConnVO(ServiceConn.ActionConnStatus, Direction.DirectionPush, ResultValue.ResultOK, device);
            connVO.ConnStatus = ServiceConn.ActionConnStatusValDisconnected;
            connVO.Message = "Disconnected";
            Send(ParseUtils.ToJsonString<ConnVO>(connVO));
        }

        private void pushConnectionDisable(DeviceInfo device)
        {
            var connVO = getConnVO(ServiceConn.ActionConnStatus, Direction.DirectionPush, ResultValue.ResultOK, device);
            connVO.ConnStatus = ServiceConn.ActionConnStatusValDisable;
            connVO.Message = "Device disable,please check the bluetooth enumeration is avalaiable.";
            Send(ParseUtils.ToJsonString<ConnVO>(connVO));
        }

        public override void OnOpen()
        {
            logger.DebugFormat("Connection on open");
        }
        public override void OnMessage(string data)
        {
            try
            {
                // The text is parsed twice: first as a BaseVO to read ServiceType, then by the
                // chosen handler as its own type.
                var vo = ParseUtils.ParseJSON<BaseVO>(data);
                if(ServiceConn.ServeConn.Equals(vo.ServiceType))
                {
                    doConnectService(data);
                }
                else
                {
                    // A null ServiceType fails the Equals check above and then makes ContainsKey
                    // throw ArgumentNullException, which the catch logs.
                    if (handlerMapping.ContainsKey(vo.ServiceType))
                    {
                        var serviceHandler = handlerMapping[vo.ServiceType];
                        // Handlers that reject requests throw NotSupportedException or
                        // NotImplementedException here, and the catch logs only the message.
                        serviceHandler.OnMessage(data);
                    }
                    else
                    {
                        logger.DebugFormat("No matched handler for service type : {0}",vo.ServiceType);
                    }
                }
            }
            catch (Exception e)
            {
                logger.ErrorFormat("An error occured while request convert to json object，err={0}", e.Message);
            }
        }

        public override void OnClose(CloseReason reason)
        {
            // Handlers are destroyed first, so no characteristic data is pushed while the device
            // disconnects.
            destoryTransportsHandler();
            // StatusChanged is unsubscribed first, so this closed dispatcher receives no later
            // device status events.
            clearDeviceStatusEvents();
            deviceManager.Disconnect();
            logger.DebugFormat("Connection on close,reason:{0}", reason);
        }


        public override void OnError()
        {
            logger.Debug("Websocket on Error");
        }



        /// <summary>
        /// Every handler's Send points here, so characteristic pushes leave on this dispatcher's
        /// socket.
        /// </summary>
        private void onSend(string jsonString)
        {
            Send(jsonString);
        }

        /// <summary>
        /// Example: after Connected, a notify value flows Transport.DataChanged, then
        /// HandleNotify.OnDataValueChanged, then onSend, then Send. On DisConnected the handlers
        /// are destroyed before the status push; Disable only pushes and leaves any handlers in
        /// place.
        /// </summary>
        private void deviceConnState(DeviceManager manager, DeviceInfo device, ConnStatus status)
        {
            logger.DebugFormat("Device connection status change to {0}",status);
            if (status == ConnStatus.Connected)
            {
                setupTransportHandlers();
                pushConnectionOk(device);
            }
            else if (status == ConnStatus.DisConnected)
            {
                destoryTransportsHandler();
                pushDisconnectionOk(device);
            }
            else if (status == ConnStatus.Disable)
            {
                pushConnectionDisable(device);
            }
        }




    }
}
