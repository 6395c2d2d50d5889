/*
 * Pushes each value received on the offline-writing characteristic to the client as a WritingVO
 * with the bytes in WritingData. Requests from the client throw NotSupportedException. Unlike
 * HandleWriting, errors while building or sending the push are caught and logged here, so they do
 * not propagate to whatever raised DataChanged.
 */
using log4net;
using ElsaNor;
using Dratatra.websock.vo;
using System;
using System.Collections.Generic;
using static Dratatra.websock.vo.Constants;

namespace Dratatra.websock
{
    class HandleOfflineWriting : BaseCharacteristicHandler
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(HandleOfflineWriting));
        public HandleOfflineWriting() : base(RoProfile.CharacteristicWritingOfflineGuid)
        {

        }
        public override void OnMessage(string data)
        {
            throw new NotSupportedException("[HandleWriting] Writing Characteristic do not suppport reqeust");
        }

        private WritingVO getWritingVO(List<byte> data)
        {
            WritingVO writingVO = new WritingVO();
            writingVO.Origin = Constants.Origin.OriginServer;
            writingVO.Direction = Constants.Direction.DirectionPush;
            writingVO.ServiceType = ServiceCharacteristicOfflineWrting.ServeCharacteristicOfflineWriting;
            writingVO.Action = ServiceCharacteristicOfflineWrting.ActionCharacteristicOfflineWriting;
            writingVO.Result = Constants.ResultValue.ResultOK;
            writingVO.WritingData = data;
            // Message is left unset here, while the other push builders fill it in.
            return writingVO;
        }

        public override void OnDataValueChanged(Transport transport, byte[] data)
        {
            try
            {
                // Copied to a List<byte> so the JSON carries a number array rather than Base64
                // text.
                var writingData = new List<byte>(data);
                Send(ParseUtils.ToJsonString<WritingVO>(getWritingVO(writingData)));
            }
            catch(Exception e)
            {
                logger.ErrorFormat("[Transport] An error occured while Sending data.=>{0}", e);
            }

        }
    }
}
