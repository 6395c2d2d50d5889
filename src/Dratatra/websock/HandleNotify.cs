/*
 * Turns each value received on the notify characteristic into a NotifyVO push carrying the bytes,
 * serializes it to JSON and passes it to Send. Requests from the client to this handler throw
 * NotImplementedException.
 */
using log4net;
using ElsaNor;
using Dratatra.websock.vo;
using System;
using System.Collections.Generic;
using static Dratatra.websock.vo.Constants;

namespace Dratatra.websock
{
    public class HandleNotify : BaseCharacteristicHandler
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(HandleNotify));
        public HandleNotify() : base(RoProfile.CharacteristicNotifyGuid)
        {

        }
        private NotifyVO getNotifyVO(List<byte> data)
        {
            NotifyVO notifyVO = new NotifyVO();
            notifyVO.Origin = Constants.Origin.OriginServer;
            notifyVO.ServiceType = ServiceCharacteristicNotify.ServeCharacteristicNotify;
            notifyVO.Direction = Constants.Direction.DirectionPush;
            notifyVO.Result = Constants.ResultValue.ResultOK;
            notifyVO.Action = ServiceCharacteristicNotify.ActionCharacteristicNoify;
            notifyVO.Data = data;
            notifyVO.Message = "push a notify";
            return notifyVO;
        }
        public override void OnMessage(string data)
        {
            throw new NotImplementedException("[HandleNotify] Notify Characteristic do not support request");
        }
        public override void OnDataValueChanged(Transport transport, byte[] data)
        {
            // A List<byte> makes Newtonsoft.Json write the bytes as a JSON array of numbers rather
            // than a Base64 string.
            List<byte> notifyData = new List<byte>(data);
            var notifyVO = getNotifyVO(notifyData);
            var notifyVOJson = ParseUtils.ToJsonString<NotifyVO>(notifyVO);
            // Invoked without a null check, so the owner must subscribe to Send before the
            // transport raises data.
            Send(notifyVOJson);
        }
    }
}
