/*
 * Notify push: Data holds the bytes as a JSON number array.
 */
using System.Collections.Generic;

namespace Dratatra.websock.vo
{
    class NotifyVO : BaseVO
    {
        public List<byte> Data;
    }
}
