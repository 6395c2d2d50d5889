/*
 * Forwards command requests from the socket client to the command-request characteristic.
 * OnMessage parses the JSON into a CmdVO and, for a request with a non-empty ReqData, writes those
 * bytes to the transport. Parse and write errors are logged, not thrown, and data coming back from
 * this characteristic is ignored.
 */
using log4net;
using ElsaNor;
using Dratatra.websock.vo;
using System;
using static Dratatra.websock.vo.Constants;

namespace Dratatra.websock
{
    class HandleCmdReq : BaseCharacteristicHandler
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(HandleCmdReq));
        public HandleCmdReq() : base(RoProfile.CharacteristicCmdReqGuid)
        {

        }
        private CmdVO getCmdVO(byte[] data,string direction)
        {
            CmdVO cmdVO = new CmdVO();
            cmdVO.Origin = Constants.Origin.OriginServer;
            cmdVO.ServiceType = ServiceCharacteristicCmdReq.ServeCharacteristicCmdReq;
            cmdVO.Direction = direction;
            cmdVO.Result = Constants.ResultValue.ResultOK;
            cmdVO.Action = ServiceCharacteristicCmdReq.ActionCharacteristicCmdReq;
            cmdVO.Message = "command characteristic";
            return cmdVO;
        }
        public override void OnMessage(string data)
        {
            try {
                writeCmd(data);
            }
            catch(Exception e)
            {
                logger.ErrorFormat("cmd json convert error.{0}", e);
            }
        }
        private void writeCmd(string reqJson)
        {
                CmdVO cmdVO = ParseUtils.ParseJSON<CmdVO>(reqJson);
                // Messages with any other direction, or with a null or empty ReqData, are dropped
                // and get no reply.
                if (Constants.Direction.DirectionRequest.Equals(cmdVO.Direction))
                {
                    if (cmdVO.ReqData != null && cmdVO.ReqData.Length > 0)
                    {
                        transport.WriteData(cmdVO.ReqData);
                    }
                }
        }
        /// <summary>
        /// Left empty, so values from this characteristic are never pushed to the client.
        /// </summary>
        public override void OnDataValueChanged(Transport transport, byte[] data)
        {
        }
    }
}
