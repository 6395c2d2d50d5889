/*
 * String and number values that make up the JSON protocol. Origin and Direction mark who sent a
 * message and whether it is a request, response or push. Each Service class gives one service's
 * ServiceType key and Action values, and ResultValue holds the Result codes. ServiceType and
 * Action are compared with string Equals, so they are case-sensitive and must match the client's
 * text exactly.
 */
namespace Dratatra.websock.vo
{
    public class Constants
    {
        public static class Origin
        {
            public static readonly string OriginServer = "server";
            public static readonly string OriginClient = "client";

        }

        public static class Direction
        {
            /// <summary>
            /// Of the shown handlers, only HandleCmdReq checks for request; the others act on any
            /// direction.
            /// </summary>
            public static readonly string DirectionRequest = "request";
            public static readonly string DirectionResponse = "response";
            public static readonly string DirectionPush = "push";
        }

        public static class ServiceScan
        {
            public static readonly string ServeScan = "scan";
            public static readonly string ActionScanStart = "start";
            public static readonly string ActionScanStop = "stop";
            public static readonly string ActionScanFounded = "founded";
        }
        public static class ServiceConn
        {
            /// <summary>
            /// ServiceDispatcher handles this ServiceType itself instead of looking it up in its
            /// handler map.
            /// </summary>
            public static readonly string ServeConn = "conn";
            public static readonly string ActionConnConnect = "connect";
            public static readonly string ActionConnDisconnect = "disconnect";
            public static readonly string ActionConnStatus = "connstatus";
            /// <summary>
            /// These three values go in ConnVO.ConnStatus, with Action set to connstatus.
            /// </summary>
            public static readonly string ActionConnStatusValConnected = "connected";
            public static readonly string ActionConnStatusValDisconnected = "disconnected";
            public static readonly string ActionConnStatusValDisable = "disable";
        }
        /// <summary>
        /// The ServiceType values of this and the next four classes are the keys of
        /// ServiceDispatcher's handler map.
        /// </summary>
        public static class ServiceCharacteristicNotify
        {
            public static readonly string ServeCharacteristicNotify = "notify";
            public static readonly string ActionCharacteristicNoify = "notify";
        }

        public static class ServiceCharacteristicCmdReq
        {
            public static readonly string ServeCharacteristicCmdReq = "cmdReq";
            public static readonly string ActionCharacteristicCmdReq = "cmdReq";
        }

        public static class ServiceCharacteristicCmdResp
        {
            public static readonly string ServeCharacteristicCmdResp = "cmdResp";
            public static readonly string ActionCharacteristicCmdResp = "cmdResp";
        }

        public static class ServiceCharacteristicWriting
        {
            public static readonly string ServeCharacteristicWriting = "writing";
            public static readonly string ActionCharacteristicWriting = "writing";
        }

        public static class ServiceCharacteristicOfflineWrting
        {
            public static readonly string ServeCharacteristicOfflineWriting = "offlineWriging";
            public static readonly string ActionCharacteristicOfflineWriting = "offlineWriting";
        }

        /// <summary>
        /// Replies are ResultOK unless a check fails, in which case ResultFailed is used.
        /// </summary>
        public static class ResultValue
        {
            public static readonly int ResultOK = 0;
            public static readonly int ResultFailed = -1;
            /// <summary>
            /// Defined but not set by any code.
            /// </summary>
            public static readonly int ResultRefuseForDeviceNotConnnected = 1 ;
        }
        public static class ServiceWebSocketStatus
        {
            public static readonly string ServeWebSockStatus = "wsstatus";
            public static readonly string ActionStatus = "wssstatus";
            public static readonly string StatusReady = "ready";
            public static readonly string StatusUnavailable = "unavailable";
        }
    }
}
