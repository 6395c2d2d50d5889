/*
 * Handles connect and disconnect requests from a client and pushes device status changes back to
 * it. OnMessage parses a ConnVO, starts the action through the shared DeviceManager and replies
 * with a response ConnVO. deviceConnState, subscribed in init, sends a push for every status
 * change. Connecting while another device is connected takes two steps: the new device is stored
 * and the current one is disconnected, and the next DisConnected status then connects the stored
 * device. Destory unsubscribes and disconnects.
 */
using log4net;
using ElsaNor;
using Dratatra.websock.vo;
using System;
using static Dratatra.websock.vo.Constants;

namespace Dratatra.websock
{
    public class HandleConnection
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(HandleConnection));
        private DeviceManager deviceManager = DeviceManager.Manager();
        /// <summary>
        /// The owner must assign this before any message or status event arrives, because it is
        /// invoked without a null check.
        /// </summary>
        public OnSend Send;
        private DeviceInfo switchDevice;

        /// <summary>
        /// True while a switch is pending. The next DisConnected status then connects switchDevice
        /// instead of only being reported.
        /// </summary>
        private bool isSwitch = false;

        public HandleConnection()
        {
            init();
        }

        public void init()
        {
            deviceManager.StatusChanged += deviceConnState;
        }
        public void OnMessage(string data)
        {
            try {
                var connVO = ParseUtils.ParseJSON<ConnVO>(data);
                // The reply is built before the action runs and starts as ResultOK. Only the
                // missing-device case below changes it, so its Result does not depend on what
                // Connect or Disconnect do.
                var responser = getConnVO(connVO.Action, Direction.DirectionResponse, ResultValue.ResultOK);
                if (ServiceConn.ActionConnConnect.Equals(connVO.Action))
                {
                    // An address of 0 counts as no address, so the request fails without touching
                    // the device.
                    if (connVO.Device != null && connVO.Device.Address != 0)
                    {
                        if (deviceManager.IsConnected())
                        {
                            // Example: device A is connected and the client asks for B. B is
                            // stored and A is disconnected; when DisConnected arrives,
                            // deviceConnState pushes that status and then connects B.
                            isSwitch = true;
                            switchDevice = connVO.Device;

                            doDisconnect();
                        }
                        else
                        {
                            doConnect(connVO.Device);
                        }
                    }
                    else
                    {
                        responser.Result = ResultValue.ResultFailed;
                        responser.Message = "Device information is unavailable,ensure bluetooth address is available.";
                    }
                }
                else if (ServiceConn.ActionConnDisconnect.Equals(connVO.Action))
                {
                    doDisconnect();
                }
                // Sent for every request that parses, including unknown actions, which get an OK
                // reply with nothing done.
                Send(ParseUtils.ToJsonString<ConnVO>(responser));
            }
            catch (Exception e)
            {
                logger.ErrorFormat("An error occured while convert request data to json.=>{0}", e);
            }
        }
        public void Destory()
        {
            deviceManager.StatusChanged -= deviceConnState;
            doDisconnect();
        }
        private void doConnect(DeviceInfo deviceInfo)
        {
            deviceManager.Connect(deviceInfo);
        }
        private void doDisconnect()
        {
            deviceManager.Disconnect();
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

        private void deviceConnState(DeviceManager manager, DeviceInfo device, ConnStatus status)
        {
            // A status outside the three values below is still pushed, with ConnStatus and Message
            // left unset.
            var pushStatus = getConnVO(ServiceConn.ActionConnStatus, Direction.DirectionPush, ResultValue.ResultOK, device);
            if (status == ConnStatus.Connected)
            {
                pushStatus.ConnStatus = ServiceConn.ActionConnStatusValConnected;
                pushStatus.Message = "connected";
            }
            else if (status == ConnStatus.DisConnected)
            {
                pushStatus.ConnStatus = ServiceConn.ActionConnStatusValDisconnected;
                pushStatus.Message = "Disconnected";
            }
            else if (status == ConnStatus.Disable)
            {
                pushStatus.ConnStatus = ServiceConn.ActionConnStatusValDisable;
                pushStatus.Message = "Device disable,please check the bluetooth enumeration is avalaiable.";
            }
            logger.DebugFormat("Device Status changed=>{0}", pushStatus);
            Send(ParseUtils.ToJsonString<ConnVO>(pushStatus));

            // The disconnect status is pushed before the switch starts, so the client sees the old
            // device go down before the new connection is requested. isSwitch and switchDevice are
            // cleared so a later disconnect does not reconnect.
            if (status == ConnStatus.DisConnected && isSwitch)
            {
                logger.DebugFormat("Switch Connection to {0},{1}", switchDevice.Name, switchDevice.Address);
                isSwitch = false;
                doConnect(switchDevice);
                switchDevice = null;
            }
        }


    }
}
