/*
 * Pushes each value received on the real-time writing characteristic to the client as a WritingVO
 * with the bytes in WritingData. Client requests throw NotSupportedException. Unlike
 * HandleOfflineWriting, exceptions from building or sending the push are not caught here.
 */
using log4net;
using ElsaNor;
using Dratatra.websock.vo;
using System;
using System.Collections.Generic;
using static Dratatra.websock.vo.Constants;

namespace Dratatra.websock
{
    class HandleWriting : BaseCharacteristicHandler
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(HandleWriting));

        public HandleWriting() : base(RoProfile.CharacteristicWritingRealtimeGuid)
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
            writingVO.ServiceType = ServiceCharacteristicWriting.ServeCharacteristicWriting;
            writingVO.Action = ServiceCharacteristicWriting.ActionCharacteristicWriting;
            writingVO.Result = Constants.ResultValue.ResultOK;
            writingVO.WritingData = data;
            return writingVO;
        }

        public override void OnDataValueChanged(Transport transport, byte[] data)
        {
            // A List<byte> makes the bytes serialize as a JSON number array instead of a Base64
            // string.
            var writingData = new List<byte>(data);
            Send(ParseUtils.ToJsonString<WritingVO>(getWritingVO(writingData)));
        }
    }
}
