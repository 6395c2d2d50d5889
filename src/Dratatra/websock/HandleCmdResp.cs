/*
 * Pushes each value received on the command-response characteristic to the client as a CmdVO, with
 * direction push and the bytes in RespData. Client requests to this handler throw
 * NotSupportedException.
 */
using log4net;
using ElsaNor;
using Dratatra.websock.vo;
using System;
using System.Collections.Generic;
using static Dratatra.websock.vo.Constants;

namespace Dratatra.websock
{
    class HandleCmdResp : BaseCharacteristicHandler
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(HandleCmdResp));

        public HandleCmdResp() : base(RoProfile.CharacteristicCmdRespGuid)
        {

        }
        public override void OnMessage(string data)
        {
            throw new NotSupportedException("[HandleCmdResp] Command Response Characteristic do not suppport reqeust");
        }

        private CmdVO getCmdVO(List<byte> data)
        {
            CmdVO cmdVO = new CmdVO();
            cmdVO.Origin = Constants.Origin.OriginServer;
            cmdVO.Direction = Constants.Direction.DirectionPush;
            cmdVO.ServiceType = ServiceCharacteristicCmdResp.ServeCharacteristicCmdResp;
            cmdVO.Action = ServiceCharacteristicCmdResp.ActionCharacteristicCmdResp;
            cmdVO.Result = Constants.ResultValue.ResultOK;
            cmdVO.RespData = data;
            cmdVO.Message = "A Command Result";
            return cmdVO;
        }

        public override void OnDataValueChanged(Transport transport, byte[] data)
        {
            // Copied into a List<byte> because RespData has that type. Newtonsoft.Json writes a
            // List<byte> as a JSON array of numbers, where a byte[] would become a Base64 string.
            var respData = new List<byte>(data);
            var cmdVO = getCmdVO(respData);
            var cmdJson = ParseUtils.ToJsonString<CmdVO>(cmdVO);
            Send(cmdJson);
        }
    }
}
