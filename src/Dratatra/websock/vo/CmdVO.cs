/*
 * ReqData is read from JSON as Base64 text, and RespData is written as a number array.
 */
using System.Collections.Generic;

namespace Dratatra.websock.vo
{
    class CmdVO : BaseVO
    {
        public byte[] ReqData;
        public List<byte> RespData;

    }
}
