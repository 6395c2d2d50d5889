/*
 * Push used by both the real-time and the offline writing handlers; WritingData holds the bytes.
 */
using System.Collections.Generic;

namespace Dratatra.websock.vo
{
    class WritingVO : BaseVO
    {
        public List<byte> WritingData;
    }
}
