/*
 * Serves a socket connection used for device scanning. While the socket is open, the handler
 * subscribes to the BLEScanner's Founded and StatusChanged events, and OnMessage starts or stops
 * the scan on request. Each request gets a response ScanVO that echoes its action with ResultOK.
 * Each device found is pushed as a founded ScanVO carrying the device info. Closing the socket
 * stops the scanner and removes both subscriptions; an error only stops the scan.
 */
using log4net;
using ElsaNor;
using Dratatra.websock.server;
using Dratatra.websock.vo;
using SuperSocket.SocketBase;
using System;
using static Dratatra.websock.vo.Constants;

namespace Dratatra.websock
{
    class HandleScan : SocketHandler
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(HandleScan));
        private BLEScanner scanner = BLEScanner.Scanner();

        public override void OnMessage(string data)
        {
            Console.WriteLine(data);
            try
            {
                var scanVO = Newtonsoft.Json.JsonConvert.DeserializeObject<ScanVO>(data);
                if (Constants.ServiceScan.ActionScanStart.Equals(scanVO.Action))
                {
                    scanner.StartScan();
                }
                else if (Constants.ServiceScan.ActionScanStop.Equals(scanVO.Action))
                {
                    scanner.StopScan();
                }
                // Any other action still gets an OK response, without the scanner being touched.
                var sv = getScanVO(Constants.Direction.DirectionResponse, scanVO.Action);
                sv.Result = Constants.ResultValue.ResultOK;
                string responseStr = Newtonsoft.Json.JsonConvert.SerializeObject(sv);
                Send(responseStr);
            }
            catch (Exception e)
            {
                logger.ErrorFormat("Request data error while convert to json format. -> {0}", e);
            }
        }

        public override void OnError()
        {
            logger.Debug("WebSocket error occured");
            scanner.StopScan();
        }

        public override void OnClose(CloseReason reason)
        {
            logger.DebugFormat("WebSocket Closed,Reason:{0}", reason);
            scanner.StopScan();

            // Pairs with the subscriptions in OnOpen. Without this, the scanner would keep
            // invoking deviceFounded on this closed handler.
            scanner.Founded -= deviceFounded;
            scanner.StatusChanged -= scannerStatusChanged;
        }

        public override void OnOpen()
        {
            // Subscribed here rather than in a constructor, so found devices are pushed only while
            // a socket is open.
            scanner.Founded += deviceFounded;
            scanner.StatusChanged += scannerStatusChanged;

            logger.Debug("WebSocket Opened.");
        }

        public ScanVO getScanVO(string direction, string action)
        {
            ScanVO scanVO = new ScanVO();
            scanVO.Origin = Constants.Origin.OriginServer;
            scanVO.ServiceType = Constants.ServiceScan.ServeScan;
            scanVO.Action = action;
            scanVO.Direction = direction;
            return scanVO;
        }

        private void deviceFounded(BLEScanner scanner, DeviceInfo deviceInfo)
        {
            var pushResult = getScanVO(Constants.Direction.DirectionPush, Constants.ServiceScan.ActionScanFounded);
            pushResult.Result = Constants.ResultValue.ResultOK;
            pushResult.Device = deviceInfo;
            Send(ParseUtils.ToJsonString<ScanVO>(pushResult));
        }

        /// <summary>
        /// Scanner status changes are only logged and are never sent to the client.
        /// </summary>
        private void scannerStatusChanged(ScannerStatus status)
        {
            if (status == ScannerStatus.Started)
            {
                logger.Debug("Scanner Started");
            }
            else if (status == ScannerStatus.Stoped)
            {
                logger.Debug("Scanner Stoped");
            }
        }
    }
}
